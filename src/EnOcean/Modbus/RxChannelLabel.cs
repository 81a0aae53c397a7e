/*
 * A receive-channel label whose index register is its channel number, laid out from RxLabelsStart
 * with the shared label channel length.
 */
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway.EnOcean.Modbus
{
    public class RxChannelLabel : Label
    {
        public RxChannelLabel(IModbusMaster modbusMaster, int channelNumber)
            : base(modbusMaster, channelNumber, GatewayMap.RxLabelsStart, GatewayMap.LabelsChannelLength)
        { }

        protected override ushort CalculateIndex()
        {
            return (ushort)ChannelNumber;
        }
    }
}
