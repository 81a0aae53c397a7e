/*
 * Places a transmit channel's label in the gateway label block by putting its index after every
 * receive channel.
 */
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway.EnOcean.Modbus
{

    /// <seealso cref="Nortaza.Gateway.EnOcean.Modbus.Label" />
    public class TxChannelLabel : Label
    {

        public TxChannelLabel(IModbusMaster modbusMaster, int channelNumber)
        : base (modbusMaster, channelNumber, GatewayMap.TxLabelsStart, GatewayMap.LabelsChannelLength)
        {
        }

        protected override ushort CalculateIndex()
        {
            // With RxChannelsNumber receive channels, transmit channel 0 gets index
            // RxChannelsNumber and channel 1 the next one.
            return (ushort)(ChannelNumber + GatewayMap.RxChannelsNumber);
        }
    }

}
