/*
 * Base for per-channel register blocks whose start address is offset by the channel number.
 */
using Nortaza.Gateway.IO;


namespace Nortaza.Gateway.EnOcean.Modbus
{
    public abstract class ChannelData : GatewayData
    {
        /// <summary>
        /// This constructor leaves StartAddress and NumberOfRegs at 0, because both are getter-only
        /// and only the other constructor sets them.
        /// </summary>
        public ChannelData(IModbusMaster modbusMaster, int channelNumber)
            : base(modbusMaster)
        {
            ChannelNumber = channelNumber;
        }

        public ChannelData(IModbusMaster modbusMaster, int channelNumber, ushort start, ushort length)
            : base(modbusMaster)
        {
            // Channels are laid out back to back, so start 100, length 4 and channel 2 give
            // address 108.
            StartAddress = (ushort)(start + length * channelNumber);
            NumberOfRegs = length;
            ChannelNumber = channelNumber;
        }

        public int ChannelNumber { get; internal set; }

        public override ushort StartAddress { get; }
        public override ushort NumberOfRegs { get; }
    }
}
