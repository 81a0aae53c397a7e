using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;

namespace Nortaza.Gateway.EnOcean.Modbus
{
    /// <summary>
    /// Indices 0-10 follow the RxChannelsIterator layout. The property summaries give addresses of
    /// 900 plus the index, for example QCount at 918 is regs[18].
    /// </summary>
    public class RxTelegramQueue : GatewayData
    {
        public ushort[] Values { get; private set; } = new ushort[6];
        public ushort[] SenderID { get; private set; } = new ushort[4];
        public ushort[] Eep { get; private set; } = new ushort[3];

        public ushort[] RawSenderID { get; private set; } = new ushort[4];
        public ushort[] RawData { get; private set; } = new ushort[4];

        private RxChannelRawData chRaw;

        public RxTelegramQueue()
            : base(NullModbusMaster.Instance())
        {
            StartAddress = GatewayMap.TelegramLogRxStart;
            NumberOfRegs = GatewayMap.TelegramLogRxLength;
        }


        /// <summary>
        /// 900 - Channel number of the data written in log entry
        /// </summary>
        public ushort Channel { get; private set; }
        /// <summary>
        /// 907 - Value of the SIGNAL counter. Incremented by WRITE LOG signal.
        /// </summary>
        public ushort Signal { get; private set; }
        /// <summary>
        /// 908 - Value of the global counter.
        /// </summary>
        public ushort Counter { get; private set; }
        /// <summary>
        /// 909 - Value of second counter. Starts after the last SIGNAL and stops on the next SIGNAL.
        /// </summary>
        public ushort Elapsed { get; private set; }
        /// <summary>
        /// 910 - Status of the data written in Log (always READ_OK).
        /// </summary>
        public ushort Status { get; private set; }

        /// <summary>
        /// 918 - Number of elements actually recorded in the queue.
        /// </summary>
        public ushort QCount { get; private set; }
        /// <summary>
        /// 919 - Waiting time before pushing to the queue accepted date.
        /// </summary>
        public ushort QStopwatch { get; private set; }
        /// <summary>
        /// 920 - True when the queue is full. If it is true, its value is not changed if a designated queue is press.
        /// </summary>
        public ushort QIsFull { get; private set; }
        /// <summary>
        /// 921 - Log index used by next WRITE LOG signal.
        /// </summary>
        public ushort QLogIndex { get; private set; }

        public ushort RawRorg { get; private set; }
        public ushort RawStatus { get; private set; }

        public override ushort StartAddress { get; }
        public override ushort NumberOfRegs { get; }


        public override void FromRegisters(ushort[] regs)
        {
            base.FromRegisters(regs);

            Channel = regs[0];
            Values = regs.GetRange(1, 6);
            Signal = regs[7];
            Counter = regs[8];
            Elapsed = regs[9];
            Status = regs[10];
            // SenderID fills 11-14, Eep 15-17, and the queue state 18-21.
            SenderID = regs.GetRange(11, 4);
            Eep = regs.GetRange(15, 3);
            QCount = regs[18];
            QStopwatch = regs[19];
            QIsFull = regs[20];
            QLogIndex = regs[21];

            // This must follow the Eep assignment, because the low byte of Eep[0] becomes the RORG
            // that IsCompressed passes to Utility.IsRawDataCompressed. For example, 0x01A5 gives
            // 0xA5. A new chRaw is built on every read, using the Channel just parsed.
            chRaw = new RxChannelRawData(Channel) { CompressionInfoProvider = new IdRorg((byte)this.Eep[0]) };
            // The raw block is the ten registers starting at index 30.
            chRaw.FromRegisters(regs.GetRange(30, 10));
            // These copies must come after chRaw has parsed its block.
            RawSenderID = chRaw.SenderID;
            RawRorg = chRaw.Rorg;
            RawData = chRaw.Data;
            RawStatus = chRaw.Status;
        }

        public override ushort[] ToRegisters()
        {
            var regs = base.ToRegisters();

            regs[0] = Channel;
            Values.CopyTo(regs, 1);
            regs[7] = Signal;
            regs[8] = Counter;
            regs[9] = Elapsed;
            regs[10] = Status;
            SenderID.CopyTo(regs, 11);
            Eep.CopyTo(regs, 15);
            regs[18] = QCount;
            regs[19] = QStopwatch;
            regs[20] = QIsFull;
            regs[21] = QLogIndex;

            // Before the first FromRegisters, chRaw is null and the raw area keeps whatever the
            // base array holds. The Raw properties themselves are never written back; only chRaw
            // is.
            chRaw?.ToRegisters().CopyTo(regs, 30);

            return regs;
        }
       

        private class IdRorg : ICompressionInfoProvider
        {
            readonly byte rorg;

            /// <summary>
            /// The RORG is fixed at construction, so later changes to Eep do not affect an existing
            /// provider.
            /// </summary>
            public IdRorg(byte rorg)
            {
                this.rorg = rorg;
            }

            public bool IsCompressed
            {
                get
                {
                    return Utility.IsRawDataCompressed(this.rorg);
                }
            }
        }
    }
}
