/*
 * Stop-bit settings whose positive values equal the bit count; zero and below mark unset or
 * unexpected input.
 */
namespace Nortaza.Gateway.EnOcean.Modbus.DataInterpretation
{
    public enum StopBits
    {
        UnexpectedValue = -2,
        Undefined = -1,
        NotSet = 0,
        One = 1,
        Two = 2
    }
}
