/*
 * Mirrors one channel's block in the values area: offsets 0–3 hold the ROM code, 4–8 five value
 * registers and 9 a status register. FromRegisters fills the cached fields from registers read
 * elsewhere, and ToRegisters lays them back out. Of all the members, only the RomCode setter talks
 * to the device.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using Nortaza.Gateway.IO;
using Nortaza.Gateway.OneWire.Modbus.Interpreted;
using Nortaza.Gateway.Utils;
using System.Linq;

namespace Nortaza.Gateway.OneWire.Modbus
{
    public class ChannelValues : ChannelData
    {
        private ushort[] _romCode = Interpreted.RomCode.Max.ToRegisters();

        public ChannelValues(IModbusMaster modbusMaster, int channelNumber) :
            base(modbusMaster, channelNumber, GatewayMap.ValuesStart, GatewayMap.ValuesChannelLength)
        {
        }

        public ushort[] RomCode
        {
            get { return _romCode; }
            set
            {
                // The device write comes before the cache update, so a failed send leaves the
                // previous ROM code cached.
                Nortaza.Gateway.EnOcean.Modbus.Utility.CheckLengthThrow(value, 4, "RomCode");
                ModbusMaster.Send16(StartAddress, value);
                _romCode = value;
            }
        }

        public ushort[] Values { get; private set; } = new ushort[5];
        public ushort Status { get; private set; }

        public override bool Equals(GatewayData other)
        {
            // Equality looks at the ROM code registers only; EqualsAll below also compares values
            // and status.
            var valuesThis = ArrayExtensions.GetRange(ToRegisters(), 0, 4); //Only first four regs
            var valsOther = ArrayExtensions.GetRange(other.ToRegisters(), 0, 4);
            return valuesThis.SequenceEqual(valsOther);
        }

        public bool EqualsAll(ChannelValues other)
        {
            var valuesThis = ToRegisters();
            var valsOther = other.ToRegisters();
            return valuesThis.SequenceEqual(valsOther);
        }

        public bool IsEmpty
        {
            get
            {
                var sum = ToRegisters().Sum(r => r);
                var romCodeSum = RomCode.Sum(r => r);
                // Each register is at most 65535, so the ROM code sum reaches 4 × 65535 = 262140
                // only when all four registers are 0xFFFF.
                return sum == 0 || romCodeSum == 4 * ushort.MaxValue;
            }
        }

        public override void FromRegisters(ushort[] regs)
        {
            // The lock stops two FromRegisters calls from interleaving; regs needs at least ten
            // entries because status is read from index 9.
            lock (this)
            {
                base.FromRegisters(regs);
                _romCode = ArrayExtensions.GetRange(regs, 0, 4);
                Values = ArrayExtensions.GetRange(regs, 4, 5);
                Status = regs[9];
            }
        }

        public override ushort[] ToRegisters()
        {
            var regs = base.ToRegisters();
            RomCode.CopyTo(regs, 0);
            Values.CopyTo(regs, 4);
            regs[9] = Status;
            return regs;
        }
    }
}
