/*
 * Command result codes: Start values share the 0x1100 range, 0xFFFF means OK, and 0xEEE1 to 0xEEE4
 * are error results.
 */
namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    public enum CommandResult : ushort
    {
        NotSet = 0,
        StartOK = 0x1100,
        StartChecksumFailed = 0x1101,
        StartSamePrograms = 0x1102,
        StartReprogrammed = 0x1103,

        CommandOk = 0xFFFF,
        ChannelOutOfRange = 0xEEE1,
        UndefinedCommand = 0xEEE2,
        ErrorReadingRomCode = 0xEEE3,
        CrcErrorReadingRomCode = 0xEEE4,
    }
}
