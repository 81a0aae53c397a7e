/*
 * A per-channel label block in the labels register area whose index in that area is its channel
 * number, so channel 3 gives index 3.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway.OneWire.Modbus
{
    public class ChannelLabel : Label
    {
        public ChannelLabel(IModbusMaster modbusMaster, int channelNumber) : base(modbusMaster, channelNumber, GatewayMap.LabelsStart, GatewayMap.LabelsChannelLength) { }

        protected override ushort CalculateIndex()
        {
            return (ushort)ChannelNumber;
        }
    }
}
