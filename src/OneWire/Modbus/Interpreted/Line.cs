namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    public enum Line : ushort
    {
        /// <summary>
        /// Both is 0, so a default value addresses both lines.
        /// </summary>
        Both = 0,
        Line1 = 1,
        Line2 = 2,
    }
}
