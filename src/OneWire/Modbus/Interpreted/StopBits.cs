/*
 * Stop-bit count as ushort, with 0 meaning not set.
 */
namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    public enum StopBits : ushort
    {
        NotSet = 0,
        One = 1,
        Two = 2,
    }
}
