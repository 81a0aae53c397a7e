/*
 * One channel's entry in the found ROM codes area. Registers 0 to 3 hold the ROM code and register
 * 4 holds its index.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using Nortaza.Gateway.IO;
using Nortaza.Gateway.OneWire.Modbus.Interpreted;
using Nortaza.Gateway.Utils;
using System;
using System.Linq;

namespace Nortaza.Gateway.OneWire.Modbus
{
    public class FoundRomCodeData : ChannelData
    {
        /// <summary>
        /// Always bound to the null master, so the object only carries decoded registers; the
        /// builder discards the master it is given for this type.
        /// </summary>
        public FoundRomCodeData(int channelNumber) : base(NullModbusMaster.Instance(), channelNumber, GatewayMap.FoundRomCodesStart, GatewayMap.FoundRomCodesChannelLength) { }

        public ushort[] RomCode { get; private set; } = Interpreted.RomCode.Min.ToRegisters();
        public ushort Index { get; private set; }
        /// <summary>
        /// Sums the registers as ints, so it is true only when every register, base ones included,
        /// is zero.
        /// </summary>
        public bool IsEmpty => ToRegisters().Sum(r => r) == 0;

        public override void FromRegisters(ushort[] regs)
        {
            base.FromRegisters(regs);
            RomCode = regs.GetRange(0, 4);
            Index = regs[4];
        }

        public override ushort[] ToRegisters()
        {
            ushort[] regs = base.ToRegisters();
            RomCode.CopyTo(regs, 0);
            regs[4] = Index;
            return regs;
        }
    }
}
