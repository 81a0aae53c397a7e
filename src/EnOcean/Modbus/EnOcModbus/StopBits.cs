namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    public enum StopBits
    {
        UnexpectedValue = ConvConsts.EnumUnexpected,
        Undefined = ConvConsts.EnumUndefined,
        /// <summary>
        /// Each member's value equals its stop bit count. NotSet is 0.
        /// </summary>
        NotSet = 0,
        One = 1,
        Two = 2,
    }
}
