using Nortaza.Gateway.IO;

namespace Nortaza.Gateway.EnOcean.Modbus
{

    /// <seealso cref="Nortaza.Gateway.EnOcean.Modbus.Label" />
    public class TxChannelLabel : Label
    {

        public TxChannelLabel(IModbusMaster modbusMaster, int channelNumber)
        : base (modbusMaster, channelNumber, 14000, 100)
        {
        }

        protected override ushort CalculateIndex()
        {
            return (ushort)(ChannelNumber + 40);
        }
    }

}
