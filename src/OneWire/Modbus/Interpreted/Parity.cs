/*
 * Serial parity as ushort: None 0, Odd 1, Even 2.
 */
namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    public enum Parity : ushort
    {
        None = 0,
        Odd = 1,
        Even = 2,
    }
}
