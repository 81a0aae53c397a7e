/*
 * Base for a channel label stored as an index register, a length register and then character
 * registers. The Index and Length setters each send one register and Characters sends the
 * character block, while FromRegisters fills the cache without sending anything. Equality and
 * emptiness are worked out from ToRegisters with the index register set aside.
 */
using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;
using System.Linq;

namespace Nortaza.Gateway.EnOcean.Modbus
{
    public abstract class Label : ChannelData
    {
        private ushort _length;
        private ushort _index;
        private ushort[] _characters = new ushort[] {};


        public Label(IModbusMaster modbusMaster, int channelNumber, ushort start, ushort length)
            : base(modbusMaster, channelNumber, start, length)
        {
            // This runs after the base constructor, so an override of CalculateIndex can read
            // ChannelNumber; the index is only cached here and is not sent.
            _index = CalculateIndex();
        }
        
        protected abstract ushort CalculateIndex();

        public ushort Index
        {
            get { return _index; }
            private set
            {
                ModbusMaster.Send06(StartAddress, value);
                _index = value;
            }
        }

        public ushort Length
        {
            get { return _length; }
            private set
            {
                ModbusMaster.Send06((ushort)(StartAddress + 1), value);
                _length = value;
            }
        }

        public ushort[] Characters
        {
            get { return _characters; }
            set
            {
                // Longer arrays are cut down to LabelsChannelUsedCharacters; shorter ones are not
                // padded.
                if (value.Length > GatewayMap.LabelsChannelUsedCharacters)
                {
                    System.Array.Resize(ref value, GatewayMap.LabelsChannelUsedCharacters);
                }

                // An empty array is sent as one zero register because a Modbus block write needs
                // at least one register; only the cached length changes, and no length register is
                // written.
                ModbusMaster.Send16((ushort)(StartAddress + 2), value.Length == 0 ? new ushort[1] : value);
                _characters = value;
                _length = (ushort)value.Length;
            }
        }

        public override bool Equals(GatewayData other)
        {
            var thisRegs = this.ToRegisters();
            // The index differs per channel, so it is zeroed on both copies and labels compare by
            // length and characters only.
            thisRegs[0] = 0;
            var regs = other.ToRegisters();
            regs[0] = 0;

            return thisRegs.SequenceEqual(regs);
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

                // Register 0 holds Index, so the sum equals Index exactly when every other
                // register is zero.
                return sum == Index;
            }
        }

        public override void FromRegisters(ushort[] regs)
        {
            base.FromRegisters(regs);
            _index = regs[0];
            _length = regs[1];
            // Characters take every register after the first two.
            _characters = regs.GetRange(2, NumberOfRegs - 2);
        }

        public override ushort[] ToRegisters()
        {
            var regs = base.ToRegisters();
            regs[0] = this.Index;
            regs[1] = this.Length;
            this.Characters.CopyTo(regs, 2);

            return regs;
        }
    }
}
