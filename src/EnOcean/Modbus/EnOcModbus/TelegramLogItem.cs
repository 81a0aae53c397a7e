namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    using System;

    /// <summary>Item of TelegramLog.</summary>
    [Serializable]
    public sealed class TelegramLogItem
    {
        /// <summary>
        /// Shared by every instance. It is used only to give each item a distinct number in
        /// ToString and has no link to LogIndex.
        /// </summary>
        private static int objCounter;
        /// <summary>
        /// This field is serialized with the item. Deserializing does not run the constructor, so a
        /// restored item keeps its stored number and does not advance the counter.
        /// </summary>
        private readonly int objIndex;

        /// <summary>Initializes a new instance of the <see cref="TelegramLogItem"/> class.</summary>
        public TelegramLogItem()
        {
            // Numbering starts at 0 and rises by one with each item created in the process.
            this.objIndex = objCounter++;
        }

        /// <summary>Gets or sets log index.</summary>
        public int LogIndex { get; set; }

        /// <summary>Gets or sets channel index.</summary>
        public int Channel { get; set; }

        /// <summary>Gets or sets telegram direction.</summary>
        public MessageDirection Direction { get; set; }

        /// <summary>Gets or sets time.</summary>
        public DateTime LogTime { get; set; }

        /// <summary>Gets or sets sender id.</summary>
        public EnOceanID SenderID { get; set; }

        /// <summary>Gets or sets destination id.</summary>
        public EnOceanID DestinationID { get; set; }

        /// <summary>Gets or sets EEP.</summary>
        public Eep Eep { get; set; }

        /// <summary>Gets or sets values.</summary>
        public ushort[] Values { get; set; }

        /// <summary>Gets or sets learn button (true if pressed).</summary>
        public ushort? LearnButton { get; set; }

        /// <summary>Gets or sets signal strength.</summary>
        public ushort? Signal { get; set; }

        /// <summary>Gets or sets count of retransmissions.</summary>
        public ushort? Counter { get; set; }

        /// <summary>Gets or sets elapsed time.</summary>
        public ushort? Elapsed { get; set; }

        /// <summary>Gets or sets status.</summary>
        public ErrorCode? Status { get; set; }

        /// <summary>Gets or sets raw sender id.</summary>
        public EnOceanID RawSenderID { get; set; }

        /// <summary>Gets or sets raw RORG.</summary>
        public byte? RawRorg { get; set; }

        /// <summary>Gets or sets raw payload.</summary>
        public byte[] RawData { get; set; }

        /// <summary>Gets or sets raw status.</summary>
        public ErrorCode? RawStatus { get; set; }

        /// <summary>Gets or sets count.</summary>
        public ushort QCount { get; set; }

        /// <summary>Gets or sets stopwatch (time since the last message).</summary>
        public TimeSpan QStopwatch { get; set; }

        /// <summary>Gets or sets size of the queue (Count - ReadIndex).</summary>
        public ushort QIsFull { get; set; }

        /// <summary>Gets or sets index to Values.</summary>
        public ushort QLogIndex { get; set; }

        /// <summary>String representation.</summary>
        /// <returns>String representation.</returns>
        public override string ToString() => $"{this.GetType().Name}{this.objIndex}";
    }
}
