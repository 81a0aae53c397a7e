/*
 * Status codes as ushort: 0 is Ok, 1 to 5 are failures, and 0xFF marks a free position.
 */
namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    public enum ErrorCode : ushort
    {
        Ok = 0,
        LineInHigh = 1,
        ShortCircuit = 2,
        UnsupportedDevice = 3,
        CrcError = 4,
        Timeout = 5,

        FreePosition = 0xFF,
    }
}
