/*
 * Direction of a message, with Rx coded 0 and Tx coded 1.
 */
namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    public enum MessageDirection
    {
        Rx = 0,
        Tx = 1,
    }
}
