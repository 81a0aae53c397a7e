using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;

namespace Nortaza.Gateway.EnOcean.Modbus
{
    /// <summary>
    /// Same layout as a channel's receive block, shifted by one register for the leading Channel
    /// number, so eleven registers in all.
    /// </summary>
    public class RxChannelsIterator : GatewayData
    {
        public ushort[] Values { get; private set; } = new ushort[6];

        public RxChannelsIterator()
            : base(NullModbusMaster.Instance())
        {
            StartAddress = GatewayMap.RxChannelsIteratorStart;
            NumberOfRegs = GatewayMap.RxChannelsIteratorLength;
        }



        /// <summary>
        /// 949 - Channel number of the next data ready to read.
        /// </summary>
        public ushort Channel { get; private set; }
        /// <summary>
        /// 956 - Value of the SIGNAL counter. Incremented by WRITE LOG signal.
        /// </summary>
        public ushort Signal { get; private set; }
        /// <summary>
        /// 957 - Value of the global counter.
        /// </summary>
        public ushort Counter { get; private set; }
        /// <summary>
        /// 958 - Value of second counter. Starts after the last SIGNAL and stops on the next SIGNAL.
        /// </summary>
        public ushort Elapsed { get; private set; }
        /// <summary>
        /// 959 - Status of the data written in Log.
        /// </summary>
        public ushort Status { get; private set; }


        public override ushort StartAddress { get; }
        public override ushort NumberOfRegs { get; }


        public override void FromRegisters(ushort[] regs)
        {
            base.FromRegisters(regs);

            // Indices are the addresses in the property summaries minus 949: Signal at 956 is
            // index 7, and Status at 959 is index 10.
            Channel = regs[0];
            Values = regs.GetRange(1, 6);
            Signal = regs[7];
            Counter = regs[8];
            Elapsed = regs[9];
            Status = regs[10];
        }

        public override ushort[] ToRegisters()
        {
            var regs = base.ToRegisters();

            // Writes the same offsets FromRegisters reads, and CopyTo places the six values at
            // 1-6.
            regs[0] = this.Channel;
            this.Values.CopyTo(regs, 1);
            regs[7] = this.Signal;
            regs[8] = this.Counter;
            regs[9] = this.Elapsed;
            regs[10] = this.Status;

            return regs;
        }
    }
}
