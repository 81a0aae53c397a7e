/*
 * Binds one channel to its register blocks in a raw gateway (id and values, error counter, label)
 * and exposes them as typed properties. The Label and RomCode setters encode into those blocks and
 * raise DataRefreshed with ConfigData. RefreshData reads the blocks back into cached fields and
 * raises no events. BeginUpdate and EndUpdate bracket a batch of changes so that only one config
 * event fires, at the end. ChannelNumber has to be set before RawGateway, because binding looks up
 * the blocks by that number.
 */
using System;
using System.Xml.Serialization;

using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    [Serializable]
    public class Channel : ICloneable<Channel>
    {
		#region Fields

		private IRawOneWireModbusGateway _rawGateway;

		private static readonly RomCode nullID = RomCode.Max;
		/// <summary>
		/// Set between BeginUpdate and EndUpdate; while it is true, OnDataRefreshed drops every
		/// event.
		/// </summary>
		private bool dataRefreshedLocked;

		/// <summary>
		/// Standalone blocks for a channel that has no gateway; the RawGateway setter replaces all
		/// three with the gateway's own instances.
		/// </summary>
		private ChannelValues chId = GatewayDataBuilder.Default.CreateChannelData<ChannelValues>(0);
		private ErrorCounter chErrCounter = GatewayDataBuilder.Default.CreateChannelData<ErrorCounter>(0);
		private ChannelLabel chLab = GatewayDataBuilder.Default.CreateChannelData<ChannelLabel>(0);

		private OneWireValues oneWireValues = ValuesBuilder.Instance.CreateNullValues();
		private RomCode _romCode = nullID;
		private string _label;
		private int _channelNumber = -1;
		private bool _isEmpty;

		#endregion Fields

		#region Constructors

		public Channel()
		{
			EvalIsEmpty();
		}

		public Channel(IRawOneWireModbusGateway rawData, int channelNumber)
		{
			// Must come before RawGateway, because its setter indexes the gateway lists with
			// ChannelNumber, which would otherwise still be -1.
			ChannelNumber = channelNumber;
			RawGateway = rawData;
			EvalIsEmpty();
		}

		#endregion Constructors

		#region Events

		public event DataRefreshedEventHandler DataRefreshed;

		#endregion Events

		#region Properties

		[XmlIgnore]
		public ushort[] Values { get; set; } = new ushort[5];

		[XmlAttribute("ch")]
		public int ChannelNumber
		{
			get { return _channelNumber; }
			set { _channelNumber = value; }
		}

		[XmlIgnore]
		public ErrorCode Status { get; set; } = ErrorCode.FreePosition;

		[XmlElement("lbl")]
		public string Label
		{
			get { return _label; }
			set
			{
				// The stored label has its diacritics removed, so reading Label back can differ
				// from the value that was assigned.
				string label = ConvUtils.RemoveDiacritism(value);
				ushort[] nums = ConvUtils.StrToUInt16Array(label);
				chLab.Characters = nums;
				_label = label;
				OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			}
		}

		[XmlElement("id")]
		public string RomCodeSer
		{
			get { return RomCode.ToString(); }
			set { RomCode = RomCode.Parse(value); }
		}

		[XmlIgnore]
		public RomCode RomCode
		{
			get { return _romCode; }
			set
			{
				// The registers are written first so that a DataRefreshed handler reading them
				// sees the new code.
				chId.RomCode = value.ToRegisters();
				_romCode = value;
				OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			}
		}

		[XmlIgnore]
		public IValues ValuesI { get { return oneWireValues; } }

		[XmlIgnore]
		public int ErrorCounter { get; set; }

		[XmlIgnore]
		public bool IsEmpty { get { return _isEmpty; } }

		[XmlIgnore]
		internal IRawOneWireModbusGateway RawGateway
		{
			get { return _rawGateway; }
			set
			{
				_rawGateway = value;
				// From here on the channel shares these objects with the gateway, so the setters
				// write straight into the gateway's registers.
				chId = value.ListChannelValues[ChannelNumber];
				chErrCounter = value.ListErrorCounter[ChannelNumber];
				chLab = value.ListChannelLabel[ChannelNumber];
			}
		}

		#endregion Properties

		#region Methods

		public void BeginUpdate()
		{
			// Calls cannot nest: a second BeginUpdate before EndUpdate throws.
			if (dataRefreshedLocked)
			{
				throw new InvalidOperationException("The EndUpdate wasn't called after the previous BeginUpdate call.");
			}

			dataRefreshedLocked = true;
		}

		public Channel Clone()
		{
			var ch = new Channel { ChannelNumber = this.ChannelNumber };
			ch.GetConfigFrom(this);
			// Replaces the value that GetConfigFrom just computed with the source's own flag.
			ch._isEmpty = IsEmpty;
			return ch;
		}

		public bool ConfigEquals(Channel other)
		{
			// Compares only the id and label blocks; the error counter is ignored.
			return chId.Equals(other.chId) && chLab.Equals(other.chLab);
		}

		public void EndUpdate()
		{
			dataRefreshedLocked = false;
			// Raises one config event even when nothing changed or BeginUpdate was never called.
			OnDataRefreshed(DataRefreshedEventArgs.Config);
		}

		public void GetConfigFrom(Channel source)
		{
			chId.FromRegisters(source.chId.ToRegisters());
			chLab.FromRegisters(source.chLab.ToRegisters());
			// RefreshData rebuilds the label, rom code, value interpreter and IsEmpty from the
			// copied registers before subscribers are notified.
			RefreshData(this, new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
		}

		public void SaveConfigFrom(Channel source)
		{
			// Needs a bound raw gateway: it writes the source's id and label blocks to the device
			// at this channel's number, then copies them into the local registers.
			var writer = new GatewayDataWriter(_rawGateway.ModbusMaster);
			writer.WriteDataOneChannel(source.chId, ChannelNumber, true);
			writer.WriteDataOneChannel(source.chLab, ChannelNumber, true);
			GetConfigFrom(source);
		}

		/// <summary>
		/// Assigns fields rather than properties, so refreshing from the registers never writes
		/// back to them or raises DataRefreshed.
		/// </summary>
		internal void RefreshData(object sender, DataRefreshedEventArgs e)
		{
			switch (e.EventType)
			{
				case DataRefreshedType.ConfigData:
					{
						_label = ConvUtils.LabelToStr(chLab);

						_romCode = Interpreted.RomCode.CreateFromRegisters(chId.RomCode);
						// A new interpreter is picked from the rom code's family, because a config
						// change can switch the device type.
						oneWireValues = ValuesBuilder.Instance.CreateValues(_romCode.Family);

						oneWireValues.UpdateData(chId.Values);

						EvalIsEmpty();
					}
					break;

				case DataRefreshedType.VolatileData:
					{
						Values = chId.Values;
						oneWireValues.UpdateData(chId.Values);

						Status = ConvUtils.NumToEnum<ErrorCode>(chId.Status);

						ErrorCounter = chErrCounter.Value;
					}
					break;
			}
		}

		internal void RefreshDataBackward(object sender, DataRefreshedEventArgs e)
		{
			if (e.EventType == DataRefreshedType.ConfigData)
			{
				// Self-assignment reruns the setters, which pushes values loaded into the fields
				// back into the bound registers.
				Label = Label;
				RomCode = RomCode;

				EvalIsEmpty();
			}
		}

		protected virtual void OnDataRefreshed(DataRefreshedEventArgs e)
		{
			if (!dataRefreshedLocked)
			{
				DataRefreshed?.Invoke(this, e);
			}
		}

		private void EvalIsEmpty()
		{
			// A channel counts as empty only when both its id block and its label block are empty.
			_isEmpty = chId.IsEmpty && chLab.IsEmpty;
		}
		#endregion Methods
	}
}
