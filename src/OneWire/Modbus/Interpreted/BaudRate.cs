/*
 * Baud rates as ushort codes of the rate divided by 100, so 19200 is 192; 0 means not set.
 */
namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    public enum BaudRate : ushort
    {
        NotSet = 0,
        BR1200 = 12,
        BR1800 = 18,
        BR2400 = 24,
        BR4800 = 48,
        BR7200 = 72,
        BR9600 = 96,
        BR14400 = 144,
        BR19200 = 192,
        BR28800 = 288,
        BR38400 = 384,
        BR56000 = 560,
        BR57600 = 576,
        BR76800 = 768,
        BR115200 = 1152,
        BR128000 = 1280,
        BR230400 = 2304,
    }
}
