using System;
using System.Collections.Generic;
using System.Linq;
using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;

namespace Nortaza.Gateway.EnOcean.Modbus
{

    /// <seealso cref="Nortaza.Gateway.EnOcean.Modbus.ChannelData" />
    public class RxChannelRawData : ChannelData
    {

        /// <summary>
        /// Default compression provider: reads register 4 of the matching RxChannelID block, its
        /// first EEP register, from the device with function 03 on every IsCompressed access.
        /// </summary>
        private class RxChannelIDRorg : ChannelData, ICompressionInfoProvider
        {
            public RxChannelIDRorg(IModbusMaster modbusMaster, int channel) : base(modbusMaster, channel)
            {
                StartAddress = (ushort)(GatewayMap.RxIDStart + GatewayMap.RxIDChannelLength * ChannelNumber + 4);
                NumberOfRegs = 1;
            }

            public bool IsCompressed
            {
                get
                {
                    // Only the low byte of the register is tested.
                    return Utility.IsRawDataCompressed((byte)ModbusMaster.Send03(StartAddress, NumberOfRegs)[0]);
                }
            }

            public override ushort StartAddress { get; }
            public override ushort NumberOfRegs { get; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RxChannelRawData"/> class.
        /// </summary>
        /// <param name="channelNumber">The channel number.</param>
        public RxChannelRawData(int channelNumber) : this(NullModbusMaster.Instance(), channelNumber)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RxChannelRawData"/> class.
        /// </summary>
        /// <param name="modbusMaster">The modbus master.</param>
        /// <param name="channelNumber">The channel number.</param>
        public RxChannelRawData(IModbusMaster modbusMaster, int channelNumber) : base(modbusMaster, channelNumber)
        {
            StartAddress = (ushort)(GatewayMap.RxRawDataStart + GatewayMap.RxRawChannelLength * ChannelNumber);
            NumberOfRegs = GatewayMap.RxRawChannelLength;

            // The gateway replaces this provider with one using its cached RxChannelID, avoiding a
            // device read on every conversion.
            CompressionInfoProvider = new RxChannelIDRorg(modbusMaster, channelNumber);
        }

        internal ICompressionInfoProvider CompressionInfoProvider { get; set; } = new NullCompressionInfoProvider();
        
        /// <summary>Gets a <see cref="T:System.Boolean" /> value indicating whether the raw data is compressed.</summary>
        /// <value>
        ///   <c>true</c> if [is compressed]; otherwise, <c>false</c>.
        /// </value>
        public bool IsCompressed { get; private set; }

        /// <summary>
        /// Gets a <see cref="T:System.UInt16" /> value indicating the type of the telegram.
        /// </summary>
        /// <value>
        /// The type of the telegram.
        /// </value>
        public ushort Rorg { get; private set; } 

        /// <summary>Get a <see cref="T:System.UInt16"/> array that represents the sender's identifier.</summary>
        /// <value>
        /// The sender identifier.
        /// </value>
        public ushort[] SenderID { get; private set; } = new ushort[4];

        /// <summary>
        /// Get a <see cref="T:System.UInt16"/> array that represents the raw data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public ushort[] Data { get; private set; } = new ushort[4];

        /// <summary>
        /// Get a value indicating whether or not the channel has active data assigned to it.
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

        /// <summary>Converts the show object to a 16-bit unsigned integer register array as it is found on the EnOcean Modbus Gateway.</summary>
        /// <returns>An array of registers.</returns>
        public override ushort[] ToRegisters()
        {
            // The flag is re-evaluated on every conversion, so the layout follows the EEP at the
            // time of this call, not the one used when the data was read.
            IsCompressed = CompressionInfoProvider.IsCompressed;
            return IsCompressed ? ToRegistersCompressed() : ToRegistersNormal();
        }

        /// <summary>Sets the values of all properties from an array of 16-bit unsigned registers of the EnOcean Modbus Gateway.</summary>
        /// <param name="regs">An array of 16-bit unsigned integer values from which to copy the values.</param>
        /// <exception cref="T:System.ArgumentException">Thrown when the number of input registers is not the expected one.</exception>
        public override void FromRegisters(ushort[] regs)
        {
            base.FromRegisters(regs);
            // The same registers are decoded in one of two layouts, chosen before parsing starts.
            IsCompressed = CompressionInfoProvider.IsCompressed;
            if (!IsCompressed)
                FromRegistersNormal(regs);
            else
                FromRegistersCompressed(regs);
        }

        /// <summary>
        /// Normal layout: 0-3 sender ID, 4 Rorg, 5-8 data, 9 status.
        /// </summary>
        private void FromRegistersNormal(ushort[] regs)
        {
            SenderID = regs.GetRange(0, 4);
            Rorg = regs[4];
            Data = regs.GetRange(5, 4);
            Status = regs[9];
        }

        /// <summary>
        /// Compressed layout: 0-1 sender ID, 2 Rorg, 3-8 data, 9 status; ID and data are expanded
        /// on read. Status sits at register 9 in both layouts.
        /// </summary>
        private void FromRegistersCompressed(ushort[] regs)
        {
            SenderID = Utility.DecompressRegisters(regs.GetRange(0, 2));
            Rorg = regs[2];
            Data = Utility.DecompressRegisters(regs.GetRange(3, 6));
            Status = regs[9];
        }

        private ushort[] ToRegistersNormal()
        {
            var res = base.ToRegisters();
            SenderID.CopyTo(res, 0);
            res[4] = Rorg;
            Data.CopyTo(res, 5);
            res[9] = Status;
            return res;
        }

        /// <summary>
        /// Offsets mirror FromRegistersCompressed; changing either layout requires changing the
        /// other to match.
        /// </summary>
        private ushort[] ToRegistersCompressed()
        {
            var res = base.ToRegisters();
            Utility.CompressRegisters(SenderID).CopyTo(res, 0);
            res[2] = Rorg;
            Utility.CompressRegisters(Data).CopyTo(res, 3);
            res[9] = Status;
            return res;
        }

    }

}
