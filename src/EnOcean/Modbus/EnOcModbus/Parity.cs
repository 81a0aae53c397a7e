/*
 * Serial parity setting: None 0, Odd 1, Even 2, plus ConvConsts negatives.
 */
namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    public enum Parity
    {
        UnexpectedValue = ConvConsts.EnumUnexpected,
        Undefined = ConvConsts.EnumUndefined,
        None = 0,
        Odd = 1,
        Even = 2,
    }
}
