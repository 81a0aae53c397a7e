/*
 * Mirrors one row of the gateway's found-rom-code table. Volatile refreshes copy the row's rom
 * code and index into properties, and ToChannel turns the row into an unbound Channel.
 */
using System;
using System.Xml.Serialization;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
	[Serializable]
	public class FoundRomCode
	{
		#region Fields

		private IRawOneWireModbusGateway _rawGateway;

		private FoundRomCodeData chFound = GatewayDataBuilder.Default.CreateChannelData<FoundRomCodeData>(0);

		private static readonly RomCode nullID = RomCode.Min;
		private int _index;
		private bool _isEmpty;

		#endregion Fields

		#region Constructors

		public FoundRomCode()
		{
			EvalIsEmpty();
		}

		public FoundRomCode(IRawOneWireModbusGateway rawData, int row)
		{
			Row = row;
			_rawGateway = rawData;
			// Binds to this row's register block; without a gateway, the standalone block from the
			// field initializer is kept.
			chFound = _rawGateway.ListFoundRomCode[row];
			EvalIsEmpty();
		}

		#endregion Constructors

		#region Properties

		[XmlAttribute("row")]
		public int Row { get; set; }

		[XmlElement("id")]
		public RomCode RomCode { get; set; } = nullID;

		[XmlElement("ind")]
		public int Index
		{
			get { return _index; }
			set { _index = value; }
		}

		[XmlIgnore]
		public bool IsEmpty { get { return _isEmpty; } }

		#endregion Properties

		#region Methods

		public Channel ToChannel()
		{
			var ch = new Channel();
			// Row becomes the channel number, so rows 20 to 39 map to channels with the same
			// numbers.
			ch.ChannelNumber = Row;
			ch.RomCode = RomCode;
			return ch;
		}

		internal void RefreshData(object sender, DataRefreshedEventArgs e)
		{
			// Only volatile data updates a row; config events leave it unchanged.
			switch (e.EventType)
			{
				case DataRefreshedType.VolatileData:
					{
						RomCode = Interpreted.RomCode.CreateFromRegisters(chFound.RomCode);
						Index = chFound.Index;
						EvalIsEmpty();
					}
					break;
			}
		}

		private void EvalIsEmpty()
		{
			_isEmpty = chFound.IsEmpty;
		}

		#endregion Methods
	}
}
