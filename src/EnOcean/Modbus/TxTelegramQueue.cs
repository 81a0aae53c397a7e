using System;
using System.Collections.Generic;
using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;

namespace Nortaza.Gateway.EnOcean.Modbus
{

    /// <seealso cref="Nortaza.Gateway.EnOcean.Modbus.GatewayData" />
    public class TxTelegramQueue : GatewayData
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="TxTelegramQueue"/> class.
        /// </summary>
        public TxTelegramQueue() : base(NullModbusMaster.Instance())
        {
            // It is built on NullModbusMaster and its setters are plain properties, so nothing is
            // written to a device. Values come only through FromRegisters.
            StartAddress = GatewayMap.TelegramLogTxStart;
            NumberOfRegs = GatewayMap.TelegramLogTxLength;
        }

        /// <summary>
        /// Gets or sets the Channel.
        /// </summary>
        /// <value>
        /// The Channel.
        /// </value>
        public ushort Channel { get; private set; }

        /// <summary>
        /// Gets or sets the sender identifier.
        /// </summary>
        /// <value>
        /// The sender identifier.
        /// </value>
        public ushort[] SenderID { get; set; } = new ushort[4];

        /// <summary>
        /// Gets or sets the destination identifier.
        /// </summary>
        /// <value>
        /// The destination identifier.
        /// </value>
        public ushort[] DestinationID { get; set; } = new ushort[4];

        /// <summary>
        /// Gets or sets the eep.
        /// </summary>
        /// <value>
        /// The eep.
        /// </value>
        public ushort[] Eep { get; set; } = new ushort[3];

        /// <summary>
        /// Gets or sets the full 7 bytes of the data/values.
        /// </summary>
        /// <value>
        /// The full 7 bytes of the data/values.
        /// </value>
        public ushort[] Values { get; set; } = new ushort[7];

        /// <summary>
        /// Gets or sets the value of the learn button.
        /// </summary>
        /// <value>
        /// The value of the learn button.
        /// </value>
        public ushort LearnButton { get; set; }

        /// <summary>
        /// Gets the number of telegrams queued.
        /// </summary>
        /// <value>
        /// The number of telegrams.
        /// </value>
        public ushort QCount { get; private set; }

        /// <summary>
        /// Gets the elapsed time since the last log.
        /// </summary>
        /// <value>
        /// The elapsed time since the last log.
        /// </value>
        public ushort QStopwatch { get; private set; }

        /// <summary>
        /// Gets a value indicating wheter or not there is a buffer overflow (>1000).
        /// </summary>
        /// <value>
        /// 0:Normal Over flow 1:Over flow
        /// </value>
        public ushort QIsFull { get; private set; }

        /// <summary>
        /// read the log index.
        /// </summary>
        /// <value>
        /// The log index.
        /// </value>
        public ushort QLogIndex { get; private set; }

        /// <summary>
        /// Gets the starting address.
        /// </summary>
        /// <value>
        /// The starting address.
        /// </value>
        public override ushort StartAddress { get; }

        /// <summary>
        /// Gets the number of registers to be read/written.
        /// </summary>
        /// <value>
        /// The number of regs.
        /// </value>
        public override ushort NumberOfRegs { get; }

        /// <summary>
        /// Froms the registers.
        /// </summary>
        /// <param name="regs">The regs.</param>
        public override void FromRegisters(ushort[] regs)
        {
            // Register 0 holds the channel, so the fields sit one register later than in
            // TxChannelID. Registers 20-23 hold the queue state, and there is no response option.
            base.FromRegisters(regs);
            Channel = regs[0];
            // The public setters accept arrays of any length. ToRegisters expects the sizes given
            // above: 4, 4, 3 and 7.
            SenderID = regs.GetRange(1, 4);
            DestinationID = regs.GetRange(5, 4);
            Eep = regs.GetRange(9, 3);
            Values = regs.GetRange(12, 7);
            LearnButton = regs[19];
            QCount = regs[20];
            QStopwatch = regs[21];
            QIsFull = regs[22];
            QLogIndex = regs[23];
        }

        /// <summary>
        /// Converts the show object to a 16-bit unsigned integer register array as it is found on the EnOcean Modbus Gateway.
        /// </summary>
        /// <returns>
        /// An array of registers
        /// </returns>
        public override ushort[] ToRegisters()
        {
            var res = base.ToRegisters();
            // Channel and the Q* values have private setters, so they change only through
            // FromRegisters.
            res[0] = Channel;
            SenderID.CopyTo(res, 1);
            DestinationID.CopyTo(res, 5);
            Eep.CopyTo(res, 9);
            Values.CopyTo(res, 12);
            res[19] = LearnButton;
            res[20] = QCount;
            res[21] = QStopwatch;
            res[22] = QIsFull;
            res[23] = QLogIndex;
            return res;
        }
    }

}
