/*
 * Value types that a value instruction can declare, numbered 0 to 11 from Bool to String.
 */
namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    public enum DataType
    {
        Bool = 0,
        Int8 = 1,
        UInt8 = 2,
        Int16 = 3,
        UInt16 = 4,
        Int32 = 5,
        UInt32 = 6,
        Int64 = 7,
        UInt64 = 8,
        Double = 9,
        Enum = 10,
        String = 11,
    }
}
