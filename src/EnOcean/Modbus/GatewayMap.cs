/*
 * Register addresses and sizes for a 20000-register gateway memory laid out as fixed per-channel
 * blocks. Each block length equals channel count times per-channel length (40 * 10 = 400), so Rx
 * channel 3's ten value registers span 30 to 39.
 */
namespace Nortaza.Gateway.EnOcean.Modbus
{
    /// <summary>
    /// Addresses setting up this memory layout.
    /// </summary>
    internal static class GatewayMap
    {
        public const int MemorySize = 20000;

        public const ushort RxValuesStart = 0;
        public const ushort RxValuesLength = 400; // 40 * 10
        public const ushort RxIDStart = 400;
        public const ushort RxIDLength = 400;
        /// <summary>
        /// The telegram log block 900 to 999 contains the Rx log, Rx channel iterator and Tx log
        /// sub-ranges declared below it.
        /// </summary>
        public const ushort TelegramLogStart = 900;
        public const ushort TelegramLogLength = 100;
        public const ushort TelegramLogRxStart = 900;
        public const ushort TelegramLogRxLength = 40;
        public const ushort RxChannelsIteratorStart = 949;
        public const ushort RxChannelsIteratorLength = 11;
        public const ushort TelegramLogTxStart = 960;
        public const ushort TelegramLogTxLength = 24;

        /// <summary>
        /// The new-device block 1012 to 1021 lies inside the 70 service registers 1000 to 1069.
        /// </summary>
        public const ushort ServiceRegistersStart = 1000;
        public const ushort ServiceRegistersLength = 70;
        public const ushort NewDeviceStart = 1012;
        public const ushort NewDeviceLength = 10;

        public const ushort RxRawDataStart = 2000;
        public const ushort RxRawDataLength = 400;
        public const ushort RxPressacDataStart = 3000;
        public const ushort RxPressacDataLength = 400;

        /// <summary>
        /// Sixty Tx channels at 20 registers each give 1200 registers, ending at 6200.
        /// </summary>
        public const ushort TxIDStart = 5000;
        public const ushort TxIDLength = 1200; // 60 * 20

        public const ushort RxLabelsStart = 10000;
        public const ushort RxLabelsLength = 4000; // 40 * 100

        /// <summary>
        /// Tx labels end at 14000 + 6000 = 20000, exactly MemorySize.
        /// </summary>
        public const ushort TxLabelsStart = 14000;
        public const ushort TxLabelsLength = 6000; // 60 * 100

        public const int RxChannelsNumber = 40;
        public const int TxChannelsNumber = 60;

        public const ushort RxValuesChannelLength = 10;
        public const ushort RxIDChannelLength = 10;
        public const ushort RxRawChannelLength = 10;
        public const ushort RxPressacChannelLength = 10;
        public const ushort TxIDChannelLength = 20;
        public const ushort LabelsChannelLength = 100;
        /// <summary>
        /// Each 100-register label slot uses only 42 registers; the character count is two fewer,
        /// 40.
        /// </summary>
        public const ushort LabelsChannelUsedLength = 42;
        public const ushort LabelsChannelUsedCharacters = (LabelsChannelUsedLength - 2);
    }
}
