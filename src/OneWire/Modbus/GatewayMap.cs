/*
 * Register layout for a 14000-register one-wire gateway memory with 40 channels; each block length
 * is 40 times its per-channel length, for example ROM codes 40 * 5 = 200.
 */
namespace Nortaza.Gateway.OneWire.Modbus
{
    /// <summary>
    /// Addresses setting up this memory layout.
    /// </summary>
    internal static class GatewayMap
    {
        public const int MemorySize = 14000;
        public const ushort ValuesStart = 0;
        public const ushort ValuesLength = 400;
        public const ushort ServiceRegistersStart = 1000;
        public const ushort ServiceRegistersLength = 70;
        /// <summary>
        /// Both new-device blocks, 1010 to 1015 and 1020 to 1025, sit inside the service registers
        /// 1000 to 1069.
        /// </summary>
        public const ushort NewDeviceLine1Start = 1010;
        public const ushort NewDeviceLine2Start = 1020;
        public const ushort NewDeviceLength = 6;
        public const ushort FoundRomCodesStart = 1100;
        public const ushort FoundRomCodesLength = 200;
        public const ushort ErrorCountersStart = 5000;
        public const ushort ErrorCountersLength = 40;
        /// <summary>
        /// Labels end at 10000 + 4000 = 14000, which equals MemorySize.
        /// </summary>
        public const ushort LabelsStart = 10000;
        public const ushort LabelsLength = 4000;

        public const int ChannelsNumber = 40;
        public const ushort ValuesChannelLength = 10;
        /// <summary>
        /// ValuesCount is 5, while each channel's value slot spans 10 registers.
        /// </summary>
        public const ushort ValuesCount = 5;
        public const ushort FoundRomCodesChannelLength = 5;
        public const ushort ErrorCountersChannelLength = 1;
        public const ushort LabelsChannelLength = 100;
        public const ushort LabelsChannelUsedLength = 42;
        public const ushort LabelsChannelUsedCharacters = (LabelsChannelUsedLength - 2);
    }
}
