/*
 * Message status codes: Ok is 0, 1 to 7 are waiting or failure states, 255 marks a free position,
 * and the two negative members come from ConvConsts.
 */
namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    public enum ErrorCode
    {
        UnexpectedValue = ConvConsts.EnumUnexpected,
        Undefined = ConvConsts.EnumUndefined,
        Ok = 0,
        WaitingForTheFirstMessage = 1,
        MessageLengthError = 2,
        UnsupportedDeviceError = 3,
        CRCError = 4,
        MessageHeaderError = 5,
        ResponseError = 6,
        TimeoutError = 7,
        FreePosition = 255,
    }
}
