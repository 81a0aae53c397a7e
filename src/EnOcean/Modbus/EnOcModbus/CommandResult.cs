namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    /// <summary>
    /// General modbus command send back to master. This enum is common for EnOcean modules
    /// (EnOcModbus) and EnOcClouds. EnOcClouds will send the same values when acting as
    /// a local modbus.
    /// </summary>
    public enum CommandResult
    {
        UnexpectedValue = ConvConsts.EnumUnexpected,
        Undefined = ConvConsts.EnumUndefined,
        NoResult = 0,
        /// <summary>
        /// Start results occupy 0x1100 to 0x1103. Every code here fits an unsigned 16-bit value,
        /// but the negative sentinels do not.
        /// </summary>
        StartOK = 0x1100,
        StartChecksumFailed = 0x1101,
        StartSamePrograms = 0x1102,
        StartReprogrammed = 0x1103,
        CommandOK = 0xFFFF,
        UndefinedPosition = 0xEEE1,
        UndefinedCommand = 0xEEE2,
    }
}
