/*
 * Two-state switch with Off 0 and On 1, plus the ConvConsts negatives.
 */
namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    public enum OnOff
    {
        UnexpectedValue = ConvConsts.EnumUnexpected,
        Undefined = ConvConsts.EnumUndefined,
        Off = 0,
        On = 1,
    }
}
