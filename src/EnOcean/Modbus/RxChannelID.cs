/*
 * Holds one receive channel's identifier block: four sender ID registers, three Eep registers, a
 * manufacturer register and two registers always written as zero. The block's address is the
 * channel number times the channel length past RxIDStart. Each property setter sends only its own
 * registers to the master and then updates the cache, while FromRegisters and ToRegisters move the
 * whole block without any device write.
 */
using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;

namespace Nortaza.Gateway.EnOcean.Modbus
{
    public class RxChannelID : ChannelData
    {
        private ushort _manufacturer;

        /// <summary>
        /// Uses NullModbusMaster so the object can be built and filled without a device.
        /// </summary>
        public RxChannelID(int channelNumber)
            : this(NullModbusMaster.Instance(), channelNumber)
        { }

        public RxChannelID(IModbusMaster modbusMaster, int channelNumber)
            : base(modbusMaster, channelNumber)
        {
            // For example, channel 3 starts three channel lengths past RxIDStart.
            StartAddress = (ushort)(GatewayMap.RxIDStart + GatewayMap.RxIDChannelLength * ChannelNumber);
            NumberOfRegs = GatewayMap.RxIDChannelLength;
        }

        /// <summary>
        /// The default sender ID is four 0xFF registers, which is why IsEmpty also accepts a sum of
        /// 1020.
        /// </summary>
        private ushort[] _senderID = new ushort[] { 0xFF, 0xFF, 0xFF, 0xFF };
        public ushort[] SenderID
        {
            get { return _senderID; }
            set
            {
                // The check runs before Send16, so if it throws, nothing is sent and the cache is
                // unchanged.
                value.CheckLengthThrow(4, "ID");
                Send16(StartAddress, value);
                _senderID = value;
            }
        }

        private ushort[] _eep = new ushort[] { 0, 0, 0 };
        public ushort[] Eep
        {
            get { return _eep; }
            set
            {
                value.CheckLengthThrow(3, "Eep");
                Send16((ushort)(StartAddress + 4), value);
                _eep = value;
            }
        }

        public ushort Manufacturer
        {
            get { return _manufacturer; }
            set
            {
                Send06((ushort)(StartAddress + 7), value);
                _manufacturer = value;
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

                // A newly built object sums to 4 × 255 = 1020 with every other register zero, and
                // an all-zero block sums to 0; either one counts as empty.
                return sum == 0 || sum == 1020;
            }
        }

        public override ushort StartAddress { get; }
        public override ushort NumberOfRegs { get; }

        public override void FromRegisters(ushort[] regs)
        {
            base.FromRegisters(regs);
            _senderID = regs.GetRange(0, 4);
            _eep = regs.GetRange(4, 3);
            _manufacturer = regs[7];
        }

        public override ushort[] ToRegisters()
        {
            var regs = base.ToRegisters();

            SenderID.CopyTo(regs, 0);
            Eep.CopyTo(regs, 4);
            regs[7] = Manufacturer;
            // Registers 8 and 9 belong to no property and are always written as zero.
            regs[8] = 0;
            regs[9] = 0;

            return regs;
        }

        private void Send06(ushort addr, ushort data)
        {
            ModbusMaster.Send06(addr, data);
        }

        private void Send16(ushort addr, ushort[] data)
        {
            ModbusMaster.Send16(addr, data);
        }
    }
}
