/*
 * Holds one transmit channel's configuration block: sender ID at offsets 0–3, destination ID at
 * 4–7, Eep at 8–10, seven values at 11–17, learn button at 18 and response option at 19. Each
 * array setter first checks its array length, then sends its own registers with a block write,
 * while the two scalar setters use single-register writes; every setter updates the cache
 * afterwards. FromRegisters and ToRegisters copy the whole block without touching the device, and
 * IsEmpty treats an all-zero block as unused.
 */
using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;

namespace Nortaza.Gateway.EnOcean.Modbus
{
    public class TxChannelID : ChannelData
    {
        private ushort _learnButton;
        /// <summary>
        /// This field is internal, so code in the same assembly can change the cached value without
        /// the single-register write that ResponseOption's setter performs.
        /// </summary>
        internal ushort _responseOption;

        public TxChannelID(int channelNumber)
            : this(NullModbusMaster.Instance(), channelNumber)
        { }

        public TxChannelID(IModbusMaster modbusMaster, int channelNumber)
            : base(modbusMaster, channelNumber)
        {
            // Channel n starts n channel lengths past TxIDStart.
            StartAddress = (ushort)(GatewayMap.TxIDStart + GatewayMap.TxIDChannelLength * ChannelNumber);
            NumberOfRegs = GatewayMap.TxIDChannelLength;
        }


        private ushort[] _senderID = new ushort[] {0, 0, 0, 0 };
        public ushort[] SenderID
        {
            get { return _senderID; }
            set
            {
                // The check runs before Send16, so if it throws, nothing is sent and the cache is
                // unchanged.
                value.CheckLengthThrow(4, "SenderID");
                ModbusMaster.Send16(StartAddress, value);
                _senderID = value;
            }
        }

        private ushort[] _destinationID = new ushort[] { 0, 0, 0, 0 };
        public ushort[] DestinationID
        {
            get { return _destinationID; }
            set
            {
                value.CheckLengthThrow(4, "DestinationID");
                ModbusMaster.Send16((ushort)(StartAddress + 4), value);
                _destinationID = value;
            }
        }

        private ushort[] _eep = new ushort[] {0, 0, 0 };
        public ushort[] Eep
        {
            get { return _eep; }
            set
            {
                value.CheckLengthThrow(3, "Eep");
                ModbusMaster.Send16((ushort)(StartAddress + 8), value);
                _eep = value;
            }
        }

        private ushort[] _values = new ushort[] { 0, 0, 0, 0, 0, 0, 0 };
        public ushort[] Values
        {
            get { return _values; }
            set
            {
                value.CheckLengthThrow(7, "Values");
                // Values take offsets 11 to 17, directly after the three Eep registers.
                ModbusMaster.Send16((ushort)(StartAddress + 11), value);
                _values = value;
            }
        }

        public ushort LearnButton
        {
            get { return _learnButton; }
            set
            {
                ModbusMaster.Send06((ushort)(StartAddress + 18), value);
                _learnButton = value;
            }
        }

        public ushort ResponseOption
        {
            get { return _responseOption; }
            set
            {
                ModbusMaster.Send06((ushort)(StartAddress + 19), value);
                _responseOption = value;
            }
        }

        public bool IsEmpty
        {
            get
            {
                int sum = 0;
                foreach (var item in this.ToRegisters())
                {
                    sum += item;
                }

                // Unlike RxChannelID, only a zero sum counts as empty, which matches the all-zero
                // defaults here.
                return sum == 0;
            }
        }

        public override ushort StartAddress { get; }
        public override ushort NumberOfRegs { get; }

        public override void FromRegisters(ushort[] regs)
        {
            base.FromRegisters(regs);
            // Fields are assigned directly, so loading from registers sends nothing back to the
            // device.
            _senderID = regs.GetRange(0, 4);
            _destinationID = regs.GetRange(4, 4);
            _eep = regs.GetRange(8, 3);
            _values = regs.GetRange(11, 7);
            _learnButton = regs[18];
            _responseOption = regs[19];
        }

        public override ushort[] ToRegisters()
        {
            var regs = base.ToRegisters();

            SenderID.CopyTo(regs, 0);
            DestinationID.CopyTo(regs, 4);
            Eep.CopyTo(regs, 8);
            Values.CopyTo(regs, 11);
            regs[18] = LearnButton;
            regs[19] = ResponseOption;

            return regs;
        }
    }
}
