/*
 * Line power mode: off 0, on 1, and codes 2 to 5 try power-off at growing intervals.
 */
namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    public enum LinesPower
    {
        PowerOff = 0,
        PowerOn = 1,
        TryPowerOffEveryMinute = 2,
        TryPowerOffEvery5Minutes = 3,
        TryPowerOffEvery10Minutes = 4,
        TryPowerOffEvery15Minutes = 5,
    }
}
