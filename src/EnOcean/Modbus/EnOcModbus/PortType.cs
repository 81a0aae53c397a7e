/*
 * Port kind: RS-485 is 0, RS-232 is 1, USB is 2, plus ConvConsts negatives.
 */
namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    public enum PortType
    {
        UnexpectedValue = ConvConsts.EnumUnexpected,
        Undefined = ConvConsts.EnumUndefined,
        Rs485 = 0,
        Rs232 = 1,
        Usb = 2,
    }
}
