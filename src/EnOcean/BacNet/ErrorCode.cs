/*
 * Message status codes: 0 means Ok, 1 to 7 are waiting or failure states, and 255 marks a free
 * position.
 */
namespace Nortaza.Gateway.EnOcean.BacNet
{
    public enum ErrorCode
    {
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
