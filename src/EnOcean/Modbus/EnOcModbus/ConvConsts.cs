/*
 * Shared negative codes that enums use for undefined and unexpected values.
 */
namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    public static class ConvConsts
    {
        public const int EnumUndefined = -1;
        public const int EnumUnexpected = -2;
    }
}
