/*
 * Serial baud rate codes numbered from 1, so BR9600 is 1 and BR115200 is 6.
 */
namespace Nortaza.Gateway.EnOcean.BacNet
{
    public enum BaudRate
    {
        BR9600 = 1,
        BR19200 = 2,
        BR38400 = 3,
        BR57600 = 4,
        BR76800 = 5,
        BR115200 = 6,
    }
}
