namespace Nortaza.Gateway.EnOcean.Modbus
{
    /// <summary>
    /// Implementations report whether their register region is stored compressed.
    /// </summary>
    internal interface ICompressionInfoProvider
    {
        /// <summary>
        /// Indicates whether the region is compressed or not.
        /// </summary>
        bool IsCompressed { get; }
    }
}
