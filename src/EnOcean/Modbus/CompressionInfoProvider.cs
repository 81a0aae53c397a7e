/*
 * Supplies a compression info source that always reports data as uncompressed.
 */
namespace Nortaza.Gateway.EnOcean.Modbus
{
    internal class NullCompressionInfoProvider : ICompressionInfoProvider
    {
        public bool IsCompressed
        {
            get { return false; }
        }
    }
}
