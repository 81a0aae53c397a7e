using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;

namespace Nortaza.Gateway.EnOcean.Modbus
{

    /// <seealso cref="Nortaza.Gateway.EnOcean.Modbus.ChannelData" />
    public class RxChannelValues : ChannelData
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="RxChannelValues"/> class.
        /// </summary>
        /// <param name="channelNumber">The channel number.</param>
        public RxChannelValues(int channelNumber) : base(NullModbusMaster.Instance(), channelNumber)
        {
            // Each channel owns a block of RxValuesChannelLength registers after RxValuesStart, so
            // channel n starts n blocks in. The ushort cast wraps silently if the sum passes
            // 65535. This body runs after the base constructor, which has already been given
            // channelNumber.
            StartAddress = (ushort)(GatewayMap.RxValuesStart + GatewayMap.RxValuesChannelLength * ChannelNumber);
            NumberOfRegs = GatewayMap.RxValuesChannelLength;
        }

        /// <summary>
        /// Gets the Values.
        /// </summary>
        /// <value>
        /// The Values.
        /// </value>
        public ushort[] Values { get; private set; } = new ushort[6];

        /// <summary>
        /// Gets ‘Signal received by Gateway’. Is the signal strenth of the sender.
        /// </summary>
        /// <value>
        /// The signal.
        /// </value>
        public ushort Signal { get; private set; }

        /// <summary>
        /// Gets ‘Counter of the sender telegram’.
        /// </summary>
        /// <value>
        /// The counter.
        /// </value>
        public ushort Counter { get; private set; }

        /// <summary>
        /// Gets ‘Time elapsed since telegram reception in 10ms units’.
        /// </summary>
        /// <value>
        /// The elapsed time.
        /// </value>
        public ushort Elapsed { get; private set; }

        /// <summary>
        /// Gets a value indicating whether or not the channel has active data assigned to it.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public ushort Status { get; private set; }

        /// <summary>Gets the starting address.</summary>
        /// <value>The starting address.</value>
        public override ushort StartAddress { get; }

        /// <summary>Gets the number of registers to be read/written.</summary>
        /// <value>The number of registers.</value>
        public override ushort NumberOfRegs { get; }

        /// <summary>Sets the values of all properties from an array of 16-bit unsigned registers of the EnOcean Modbus Gateway.</summary>
        /// <param name="regs">An array of 16-bit unsigned integer values from which to copy the values.</param>
        /// <exception cref="T:System.ArgumentException">Thrown when the number of input registers is not the expected one.</exception>
        public override void FromRegisters(ushort[] regs)
        {
            // The base call runs before any property is assigned, so if it throws, the object
            // keeps its previous values.
            base.FromRegisters(regs);
            // Block layout: the six values at 0-5, then Signal, Counter, Elapsed and Status at
            // 6-9, which makes ten registers.
            Values = regs.GetRange(0, 6);
            Signal = regs[6];
            Counter = regs[7];
            // At the 10 ms unit given in its summary, 150 means 1.5 s, and the largest value,
            // 65535, is about 655 s.
            Elapsed = regs[8];
            Status = regs[9];
        }

        /// <summary>Converts the show object to a 16-bit unsigned integer register array as it is found on the EnOcean Modbus Gateway.</summary>
        /// <returns>An array of registers.</returns>
        public override ushort[] ToRegisters()
        {
            var res = base.ToRegisters();
            // Offsets mirror FromRegisters. The array from the base must hold at least ten
            // registers, or the CopyTo and index writes throw.
            Values.CopyTo(res, 0);
            res[6] = Signal;
            res[7] = Counter;
            res[8] = Elapsed;
            res[9] = Status;
            return res;
        }
    }
}
