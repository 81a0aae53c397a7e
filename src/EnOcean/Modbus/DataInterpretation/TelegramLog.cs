/*
 * Serializable record of one logged EnOcean telegram: direction, time, addresses, EEP, decoded
 * register values and raw radio data. Parts that a telegram may lack are held in nullable fields.
 * Each instance takes a number from a static counter shared by all instances, and ToString uses
 * it.
 */
using System;
using System.Xml.Serialization;

namespace Nortaza.Gateway.EnOcean.Modbus.DataInterpretation
{
	[Serializable]
	public sealed class TelegramLogItem
	{
		static int objCounter = 0;
		private readonly int objIndex;

		public TelegramLogItem()
		{
			// Numbers instances in creation order within the process, giving names such as
			// TelegramLogItem0 and TelegramLogItem1. The index is a private field, so XML
			// serialization does not store it.
			objIndex = objCounter++;
		}

		public int LogIndex { get; set; }

		public int Channel { get; set; }

		public MessageDirection Direction { get; set; }

		public DateTime LogTime { get; set; }

		public EnOceanID SenderID { get; set; }

		public EnOceanID DestinationID { get; set; }

		public Eep Eep { get; set; }

		public ushort[] Values { get; set; }

		public ushort? LearnButton { get; set; }

		public ushort? Signal { get; set; }

		public ushort? Counter { get; set; }

		public ushort? Elapsed { get; set; }

		public ErrorCode? Status { get; set; }

		public EnOceanID RawSenderID { get; set; }

		public byte? RawRorg { get; set; }

		public byte[] RawData { get; set; }

		public ErrorCode? RawStatus { get; set; }

		public ushort QCount { get; set; }

		public TimeSpan QStopwatch { get; set; }

		public ushort QIsFull { get; set; }

		public ushort QLogIndex { get; set; }

		public override string ToString()
		{
			return GetType().Name + objIndex;
		}
	}
}
