/*
 * Holds one channel's error count, decoded from and encoded into the first register of that
 * channel's block in the error counter area.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway.OneWire.Modbus
{
    public class ErrorCounter : ChannelData
    {
        #region Constructors

        public ErrorCounter(IModbusMaster modbusMaster, int channelNumber) : base(modbusMaster, channelNumber, GatewayMap.ErrorCountersStart, GatewayMap.ErrorCountersChannelLength) { }

        #endregion

        #region Public api

        public ushort Value { get; private set; }

        public void Reset()
        {
            // Writes zero straight to the channel's start address; the cached Value keeps its old
            // number until the next read.
            ModbusMaster.Send06(StartAddress, 0);
        }

        #endregion

        #region Methods

        public override void FromRegisters(ushort[] regs)
        {
            base.FromRegisters(regs);
            Value = regs[0];
        }

        public override ushort[] ToRegisters()
        {
            ushort[] regs = base.ToRegisters();
            regs[0] = Value;
            return regs;
        }

        #endregion
    }
}
