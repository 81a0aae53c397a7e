/*
 * Options for when a telegram is sent or answered; 0 means not set and the negative members come
 * from ConvConsts.
 */
namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    public enum ResponseOption
    {
        UnexpectedValue = ConvConsts.EnumUnexpected,
        Undefined = ConvConsts.EnumUndefined,
        NotSet = 0,
        SendNow = 1,
        ResponseOnReceivedOnce = 2,
        ResponseOnReceivedAlways = 3,
        UteResponseOnce = 4,
        /// <summary>
        /// Codes 101 to 111 step the delay by 50 ms: delay = 100 + (code - 101) * 50, so 105 gives
        /// 300 ms.
        /// </summary>
        SendThisNowAndNextAfter100ms = 101,
        SendThisNowAndNextAfter150ms = 102,
        SendThisNowAndNextAfter200ms = 103,
        SendThisNowAndNextAfter250ms = 104,
        SendThisNowAndNextAfter300ms = 105,
        SendThisNowAndNextAfter350ms = 106,
        SendThisNowAndNextAfter400ms = 107,
        SendThisNowAndNextAfter450ms = 108,
        SendThisNowAndNextAfter500ms = 109,
        SendThisNowAndNextAfter550ms = 110,
        SendThisNowAndNextAfter600ms = 111,
    }
}
