/*
 * Repeater level coded from 0, unlike the BacNet Repeater, which starts at 1.
 */
namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    public enum Repeater
    {
        UnexpectedValue = ConvConsts.EnumUnexpected,
        Undefined = ConvConsts.EnumUndefined,
        Off = 0,
        OnLevel1 = 1,
        OnLevel2 = 2,
    }
}
