using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
	/// <summary>
	/// Contains the data relevant for one EnOcean receiving channel in the gateway.
	/// </summary>
	[Serializable]
	[SuppressMessage("ReSharper", "UnusedMember.Global")]
	public class RxChannel : ICloneable<RxChannel>
	{
		/// <summary>
		/// Standalone register blocks used while detached. Setting RawGateway replaces them with
		/// the gateway's per-channel objects.
		/// </summary>
		internal RxChannelValues chVal = GatewayDataBuilder.Default.CreateChannelData<RxChannelValues>();
		internal RxChannelID chId = GatewayDataBuilder.Default.CreateChannelData<RxChannelID>();
		internal RxChannelRawData chRaw = GatewayDataBuilder.Default.CreateChannelData<RxChannelRawData>();
		internal RxChannelLabel chLab = GatewayDataBuilder.Default.CreateChannelData<RxChannelLabel>();

		/// <summary>
		/// All-ones and all-zero both mean "no sender"; a new channel starts with all-ones.
		/// </summary>
		private static readonly EnOceanID nullID1 = new EnOceanID(0xFF, 0xFF, 0xFF, 0xFF);
		private static readonly EnOceanID nullID2 = new EnOceanID(0x00, 0x00, 0x00, 0x00);
		private EnOceanID _senderId = nullID1;
		private Eep _eep = new Eep();
		private Manufacturer _manufacturer = ConvUtils.InitEnum<Manufacturer>();
		private string _label;
		private ValuesFactory valuesFactory = ValuesFactory.CreateInstanceRx();
		private bool _isEmpty;
		private IRawEnOceanModbusGateway _rawGateway;
		private bool dataRefreshedLocked;
		private int _channelNumber = -1;

		[XmlAttribute(AttributeName = "ch")]
		public int ChannelNumber
		{
			get { return _channelNumber; }
			set { _channelNumber = value; }
		}

		/// <summary>
		/// Diacritics are stripped before storing, so the getter returns the stripped text rather
		/// than the assigned one.
		/// </summary>
		[XmlElement(ElementName = "lbl")]
		public string Label
		{
			get { return _label; }
			set
			{
				var v = ConvUtils.RemoveDiacritism(value);
				var arr = ConvUtils.StrToUInt16Array(v);

				chLab.Characters = arr;
				_label = v;
				OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			}
		}

		/// <summary>
		/// Gets or sets the sender id, <see cref="EnOceanID"/>
		/// </summary>
		[XmlElement(ElementName = "id")]
		public EnOceanID SenderID
		{
			get { return _senderId; }
			set
			{
				// The register block is written before the backing field. A null value throws
				// here, leaving both unchanged.
				chId.SenderID = value.ToRegisters();
				_senderId = value;
				OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			}
		}

		/// <summary>
		/// Gets or sets the EEP, Equipment Event Profile, <see cref="Data.Eep"/>
		/// </summary>
		[XmlElement(ElementName = "eep")]
		public Eep Eep
		{
			get { return _eep; }

			set
			{
				chId.Eep = value.ToRegisters();
				_eep = value;
				OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			}
		}

		/// <summary>
		/// Gets or sets the manufacturer of the EnOcean device, <see cref="Manufacturer"/>
		/// </summary>
		[XmlElement(ElementName = "man")]
		public Manufacturer Manufacturer
		{
			get { return _manufacturer; }

			set
			{
				// The enum is cast straight to the register, so Undefined is stored as 0xFFFF.
				chId.Manufacturer = (ushort)value;
				_manufacturer = value;
				OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			}
		}

		/// <summary>
		/// Gets the <see cref="Values"/> interpreted from the <see cref="RxChannelValues"/> and <see cref="Data.Eep"/> object.
		/// </summary>
		[XmlIgnore]
		public Values<Value> ValuesI { get; set; }

		/// <summary>
		/// Gets or sets the received signal strength. Unit is RSSI [dBm].
		/// </summary>
		[XmlIgnore]
		public ushort Signal { get; set; }

		[XmlIgnore]
		public ushort Counter { get; set; }

		[XmlIgnore]
		public ushort Elapsed { get; set; }

		/// <summary>
		/// A Radio Organisation, the R-ORG contains information regarding the packet type and the data structure.
		/// </summary>
		[XmlIgnore]
		public byte RawRorg { get; set; }

		[XmlIgnore]
		public ushort[] Values {
			get;
			set;
		} = new ushort[6];

		[XmlIgnore]
		public ErrorCode Status {
			get;
			set;
		} = ConvUtils.InitEnum<ErrorCode>();

		[XmlIgnore]
		public EnOceanID RawSenderID {
			get;
			set;
		} = new EnOceanID();

		[XmlIgnore]
		public byte[] RawData {
			get;
			set;
		} = new byte[4];

		[XmlIgnore]
		public ErrorCode RawStatus {
			get;
			set;
		} = ConvUtils.InitEnum<ErrorCode>();

		/// <summary>
		/// Accesses the property <see cref="_isEmpty"/>.
		/// </summary>
		[XmlIgnore]
		public bool IsEmpty {get { return _isEmpty; }}

		/// <summary>
		/// Accesses the modbus connection. Do not use this property, only for internal use!
		/// </summary>
		[XmlIgnore]
		internal IRawEnOceanModbusGateway RawGateway
		{
			// ChannelNumber must already be set, because it indexes the gateway lists. With the
			// default -1 the lookup fails. Anything written to the previous blocks is left behind.
			get { return _rawGateway; }
			set
			{
				_rawGateway = value;

				chVal = value.RxChannelListValues[ChannelNumber];
				chId = value.RxChannelListID[ChannelNumber];
				chRaw = value.RxChannelListRawData[ChannelNumber];
				chLab = value.RxChannelListLabel[ChannelNumber];
			}
		}

		public event DataRefreshedEventHandler DataRefreshed;

		/// <summary>
		/// Default constructor, does not initialize internal modbus connection.
		/// </summary>
		public RxChannel()
		{
			// Detached channel: values are interpreted with an empty Eep and emptiness is judged
			// from default blocks.
			ValuesI = valuesFactory.CreateValues(new Eep(_eep), chVal.Values);
			_isEmpty = chId.IsEmpty && chLab.IsEmpty;
		}

		/// <summary>
		/// Initializes an instance of the channel by a modbus connection and  and channel number.
		/// </summary>
		/// <param name="rawData"> Modbus connection to the gateway.</param>
		/// <param name="channelNumber"> Identifies the position of the channel in the gateway's internal memory.</param>
		public RxChannel(IRawEnOceanModbusGateway rawData, int channelNumber)
		{
			// Must precede RawGateway, whose setter indexes by ChannelNumber.
			ChannelNumber = channelNumber;
			RawGateway = rawData;

			ValuesI = valuesFactory.CreateValues(new Eep(_eep), chVal.Values);
			_isEmpty = chId.IsEmpty && chLab.IsEmpty;
		}

		/// <summary>
		/// Suppresses DataRefreshed until EndUpdate. Events raised meanwhile are dropped, not
		/// queued, and a second BeginUpdate throws.
		/// </summary>
		public void BeginUpdate()
		{
			if (dataRefreshedLocked)
				throw new InvalidOperationException("The EndUpdate wasn't called after the previous BeginUpdate call.");
			dataRefreshedLocked = true;
		}

		/// <summary>
		/// Copies only the ID and label blocks. The clone is detached from any gateway and holds no
		/// volatile data.
		/// </summary>
		public RxChannel Clone()
		{
			RxChannel clone = new RxChannel()
			{
				ChannelNumber = this.ChannelNumber,
			};

			clone.GetConfigFrom(this);
			clone._isEmpty = this.IsEmpty;
			return clone;
		}

		/// <summary>
		/// Compares only the ID and label blocks; label text and volatile values are not compared
		/// separately.
		/// </summary>
		public bool ConfigEquals(RxChannel other)
		{
			return chId.Equals(other.chId) && chLab.Equals(other.chLab);
		}

		/// <summary>
		/// Always raises one Config event, even without a preceding BeginUpdate.
		/// </summary>
		public void EndUpdate()
		{
			dataRefreshedLocked = false;
			OnDataRefreshed(DataRefreshedEventArgs.Config);
		}

		/// <summary>
		/// Registers are copied first so that RefreshData rebuilds the cached properties from the
		/// new values. Then exactly one event is raised.
		/// </summary>
		public void GetConfigFrom(RxChannel source)
		{
			this.chId.FromRegisters(source.chId.ToRegisters());
			this.chLab.FromRegisters(source.chLab.ToRegisters());
			this.RefreshData(this, new DataRefreshedEventArgs(DataRefreshedType.ConfigData));

			OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
		}

		/// <summary>
		/// Saves the channel configuration from source to the gateway.
		/// </summary>
		/// <param name="source"></param>
		public void SaveConfigFrom(RxChannel source)
		{
			// Requires a gateway. The write goes to this channel's number, not the source's. If
			// the write throws, local state stays as it was.
			GatewayDataWriter writer = new GatewayDataWriter(_rawGateway.ModbusMaster);

			writer.WriteDataOneChannel(source.chId, this.ChannelNumber, true);
			writer.WriteDataOneChannel(source.chLab, this.ChannelNumber, true);

			GetConfigFrom(source);
		}

		/// <summary>
		/// Register-to-property direction. Backing fields are assigned directly, so no
		/// DataRefreshed is raised from here. ValuesI is rebuilt because it depends on both Eep and
		/// values.
		/// </summary>
		internal void RefreshData(object sender, DataRefreshedEventArgs e)
		{
			switch (e.EventType)
			{
				case DataRefreshedType.ConfigData:
					_label = ConvUtils.LabelToStr(chLab);
					_senderId = new EnOceanID(chId.SenderID);
					_eep = new Eep(chId.Eep);
					ValuesI = valuesFactory.CreateValues(new Eep(_eep), chVal.Values);
					_manufacturer = ConvUtils.NumToEnum<Manufacturer>(chId.Manufacturer);
					EvalIsEmpty();
					break;
				case DataRefreshedType.VolatileData:
					Values = chVal.Values;
					ValuesI = valuesFactory.CreateValues(new Eep(_eep), chVal.Values);
					Signal = chVal.Signal; // RSSI [dBm]
					Counter = chVal.Counter; 
					Elapsed = chVal.Elapsed; // [s]
					Status = ConvUtils.NumToEnum<ErrorCode>(chVal.Status);
					RawSenderID = new EnOceanID(chRaw.SenderID);
					RawRorg = (byte)chRaw.Rorg; // Radio Organization
					RawData = ConvUtils.CastUInt16ToUInt8Array(chRaw.Data);
					RawStatus = ConvUtils.NumToEnum<ErrorCode>(chRaw.Status);
					break;
				default:
					// ignore request
					break;
			}
		}

		/// <summary>
		/// Property-to-register direction. Self-assignment runs each setter, which writes its
		/// registers and raises a ConfigData event unless BeginUpdate is active.
		/// </summary>
		internal void RefreshDataBackward(object sender, DataRefreshedEventArgs e)
		{
			switch (e.EventType)
			{
				case DataRefreshedType.ConfigData:
					Label = Label; // label
					SenderID = SenderID;
					Eep = Eep;
					ValuesI = valuesFactory.CreateValues(new Eep(_eep), chVal.Values);
					Manufacturer = Manufacturer;
					EvalIsEmpty();
					break;
				default:
					// ignore request
					break;
			}
		}

		protected virtual void OnDataRefreshed(DataRefreshedEventArgs e)
		{
			if (!dataRefreshedLocked)
				DataRefreshed?.Invoke(this, e);
		}

		private void EvalIsEmpty()
		{
			_isEmpty = chId.IsEmpty && chLab.IsEmpty;
		}
	}

	/// <summary>
	/// Contains the data relevant for one EnOcean transferring channel in the gateway.
	/// </summary>
	[Serializable]
	public class TxChannel
	{
		private IRawEnOceanModbusGateway _rawGateway;
		private bool dataRefreshedLocked;
		private string _label;
		private bool _isEmpty;

		private readonly EnOceanID nullID = new EnOceanID(0x00, 0x00, 0x00, 0x00);
		internal TxChannelID chId = GatewayDataBuilder.Default.CreateChannelData<TxChannelID>();
		internal TxChannelLabel chLab = GatewayDataBuilder.Default.CreateChannelData<TxChannelLabel>();
		private EnOceanID _senderID = new EnOceanID();
		private EnOceanID _destinationID = new EnOceanID();
		private Eep _eep = new Eep();
		/// <summary>
		/// Seven values, matching V1..V7 of transmit descriptors.
		/// </summary>
		private ushort[] _values = new ushort[7];
		private OnOff _learnButton = ConvUtils.InitEnum<OnOff>();
		private ResponseOption _responseOption = ConvUtils.InitEnum<ResponseOption>();
		private ValuesFactory valuesFactory = ValuesFactory.CreateInstanceTx();
		private int _channelNumber = -1;

		[XmlAttribute(AttributeName = "ch")]
		public int ChannelNumber
		{
			get { return _channelNumber; }
			set { _channelNumber = value; }
		}

		/// <summary>
		/// Gets or sets the user defined label. Must not contain diacritism.
		/// </summary>
		[XmlElement(ElementName = "lbl")]
		public string Label
		{
			get { return _label; }
			set
			{
				var v = ConvUtils.RemoveDiacritism(value);
				var arr = ConvUtils.StrToUInt16Array(v);

				chLab.Characters = arr;
				_label = v;
				OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			}
		}

		/// <summary>
		/// Gets or sets the id of a transmitter module.
		/// </summary>
		[XmlElement(ElementName = "sid")]
		public EnOceanID SenderID
		{
			get { return _senderID; }
			set
			{
				// The stored ID may differ from the assigned one. CheckSenderID can substitute the
				// transceiver ID.
				value = CheckSenderID(value);
				chId.SenderID = value.ToRegisters();
				_senderID = value;
				OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			}
		}

		/// <summary>
		/// Gets or sets the id of a EnOcean receiver device.
		/// </summary>
		[XmlElement(ElementName = "did")]
		public EnOceanID DestinationID
		{
			get { return _destinationID; }

			set
			{
				chId.DestinationID = value.ToRegisters();
				_destinationID = value;
				OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			}
		}

		/// <summary>
		/// Gets or sets the EEP, Equipment Event Profile, <see cref="Data.Eep"/>
		/// </summary>
		[XmlElement(ElementName = "eep")]
		public Eep Eep
		{
			get { return _eep; }

			set
			{
				chId.Eep = value.ToRegisters();
				_eep = value;
				OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			}
		}

		/// <summary>
		/// The  international standardised bytes corresponding to the eep.
		/// </summary>
		[XmlArray(ElementName = "vls")]
		[XmlArrayItem(ElementName = "v")]
		public ushort[] Values
		{
			get { return _values; }
			set
			{
				chId.Values = value;
				_values = value;
				// Interpreted with the current Eep, so set Eep before Values; otherwise ValuesI
				// uses the old profile until the next refresh.
				ValuesI = valuesFactory.CreateValues(new Eep(Eep), value);
				OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			}
		}

		/// <summary>
		/// Gets the <see cref="Values"/> interpreted from the <see cref="Values"/> and <see cref="Data.Eep"/> object.
		/// </summary>
		[XmlIgnore]
		public Values<Value> ValuesI { get; set; }

		/// <summary>
		/// The value of the switch for learning of a new receiver.
		/// </summary>
		[XmlElement(ElementName = "lrn")]
		public OnOff LearnButton
		{
			get { return _learnButton; }

			set
			{
				chId.LearnButton = (ushort)value;
				_learnButton = value;
				OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			}
		}

		/// <summary>
		/// Gets or sets if the gateway should send a response (<see cref="ResponseOption.ResponseOnReceivedAlways"/>) or a conventional telegram (<see cref="ResponseOption.NotSet"/>, <see cref="ResponseOption.UteResponseOnce"/>).
		/// </summary>
		[XmlElement(ElementName = "snd")]
		public ResponseOption ResponseOption
		{
			get { return _responseOption; }

			set
			{
				chId.ResponseOption = (ushort)value;
				_responseOption = value;
				OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			}
		}

		/// <summary>
		/// Accesses the property <see cref="_isEmpty"/>.
		/// </summary>
		[XmlIgnore]
		public bool IsEmpty {get { return _isEmpty; }}

		/// <summary>
		/// Accesses the modbus connection. Do not use this property, only for internal use!
		/// </summary>
		[XmlIgnore]
		internal IRawEnOceanModbusGateway RawGateway
		{
			// Always returns null; internal code uses _rawGateway.
			get { return null; /* can not be read, protected from read operation */ }
			set
			{
				_rawGateway = value;
				// Same ordering rule as RxChannel: ChannelNumber must be set before this.
				chId = value.TxChannelListID[ChannelNumber];
				chLab = value.TxChannelListLabel[ChannelNumber];
				(value as RawEnOceanModbusGateway).LogRead += OnLogRead;
			}
		}

		public event DataRefreshedEventHandler DataRefreshed;

		/// <summary>
		/// Default constructor, does not initialize internal modbus connection.
		/// </summary>
		public TxChannel()
		{
			ValuesI = valuesFactory.CreateValues(new Eep(_eep), Values);
			_isEmpty = chId.IsEmpty && chLab.IsEmpty;
		}

		/// <summary>
		/// Initializes an instance of the channel by a modbus connection and  and channel number.
		/// </summary>
		/// <param name="rawData"> Modbus connection to the gateway.</param>
		/// <param name="channelNumber"> Identifies the position of the channel in the gateway's internal memory.</param>
		public TxChannel(IRawEnOceanModbusGateway rawData, int channelNumber)
		{
			ChannelNumber = channelNumber;
			RawGateway = rawData;
			ValuesI = valuesFactory.CreateValues(new Eep(_eep), Values);
			_isEmpty = chId.IsEmpty && chLab.IsEmpty;
		}

		public void BeginUpdate()
		{
			if (dataRefreshedLocked)
				throw new InvalidOperationException("The EndUpdate wasn't called after the previous BeginUpdate call.");
			dataRefreshedLocked = true;
		}

		public TxChannel Clone()
		{
			TxChannel clone = new TxChannel()
			{
				ChannelNumber = this._channelNumber,
			};

			clone.GetConfigFrom(this);
			clone._isEmpty = this.IsEmpty;
			return clone;
		}

		public bool ConfigEquals(TxChannel other)
		{
			return chId.Equals(other.chId) && chLab.Equals(other.chLab);
		}

		public void EndUpdate()
		{
			dataRefreshedLocked = false;
			OnDataRefreshed(DataRefreshedEventArgs.Config);
		}

		public void GetConfigFrom(TxChannel source)
		{
			this.chId.FromRegisters(source.chId.ToRegisters());
			this.chLab.FromRegisters(source.chLab.ToRegisters());
			this.RefreshData(this, new DataRefreshedEventArgs(DataRefreshedType.ConfigData));

			OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
		}

		/// <summary>
		/// Saves the channel configuration from source to the gateway.
		/// </summary>
		/// <param name="source"></param>
		public void SaveConfigFrom(TxChannel source)
		{
			GatewayDataWriter writer = new GatewayDataWriter(_rawGateway.ModbusMaster);
			writer.WriteDataOneChannel(source.chId, this.ChannelNumber, true);
			writer.WriteDataOneChannel(source.chLab, this.ChannelNumber, true);
			GetConfigFrom(source);
		}

		internal void RefreshData(object sender, DataRefreshedEventArgs e)
		{
			switch (e.EventType)
			{
				case DataRefreshedType.ConfigData:
					_label = ConvUtils.LabelToStr(chLab);
					_senderID = new EnOceanID(chId.SenderID);
					_destinationID = new EnOceanID(chId.DestinationID);
					_eep = new Eep(chId.Eep);
					_values = chId.Values;
					ValuesI = valuesFactory.CreateValues(new Eep(_eep), chId.Values);
					_learnButton = ConvUtils.NumToEnum<OnOff>(chId.LearnButton);
					_responseOption = ConvUtils.NumToEnum<ResponseOption>(chId.ResponseOption);
					EvalIsEmpty();
					break;
				default:
					// ignore request
					break;
			}
		}

		internal void RefreshDataBackward(object sender, DataRefreshedEventArgs e)
		{
			switch (e.EventType)
			{
				case DataRefreshedType.ConfigData:
					Label = Label; // label
					SenderID = SenderID;
					DestinationID = DestinationID;
					Eep = Eep;
					Values = Values;
					LearnButton = LearnButton;
					ResponseOption = ResponseOption;
					EvalIsEmpty();
					break;
				default:
					// ignore request
					break;
			}
		}

		protected virtual void OnDataRefreshed(DataRefreshedEventArgs e)
		{
			if (!dataRefreshedLocked)
				DataRefreshed?.Invoke(this, e);
		}

		/// <summary>
		/// A base ID or all-zero is kept as given. Any other ID is replaced by the transceiver ID
		/// when attached, unless that reads all-zero. While detached, the ID is kept as given.
		/// </summary>
		private EnOceanID CheckSenderID(EnOceanID id)
		{
			var res = id;

			// check for reserved id range 0xFF800001 - 0xFF8007FF
			if (!ConvUtils.IsBaseID(res))
				if (!res.Equals(EnOceanID.Min))
					if (_rawGateway != null)
					{
						var tID = EnOceanID.CreateFromRegisters(_rawGateway.ServiceRegisters.TransceiverID);
						res = !tID.Equals(EnOceanID.Min) ? tID : res;
					}

			return res;
		}

		/// <summary>
		/// Reacts only when the queued telegram belongs to this channel's number.
		/// </summary>
		private void OnLogRead(object sender, LogReadEventArgs e)
		{
			var te = _rawGateway.TxTelegramQueue;

			if (ChannelNumber == te.Channel)
				switch (_responseOption)
				{
					case ResponseOption.NotSet:
					case ResponseOption.ResponseOnReceivedAlways:
						// read only this value
						break;
					// One-shot option. It is reset in the register without the setter, so only a
					// VolatileData event announces it. The telegram's sender, destination and EEP
					// are then adopted.
					case ResponseOption.UteResponseOnce:
						// force to write back new sender and destination
						_responseOption = ResponseOption.NotSet;
						chId._responseOption = (ushort)_responseOption;
						OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.VolatileData));

						SynchronizeFromLog(te);
						OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
						break;
					// Unrecognised options are reset to NotSet without adopting anything from the
					// telegram.
					default:
						_responseOption = ResponseOption.NotSet;
						chId._responseOption = (ushort)_responseOption;
						OnDataRefreshed(new DataRefreshedEventArgs(DataRefreshedType.VolatileData));
						break;
				}
		}

		/// <summary>
		/// Only sender, destination and EEP are taken over; label, values and learn state stay as
		/// they were.
		/// </summary>
		private void SynchronizeFromLog(TxTelegramQueue txTelegramQueue)
		{
			chId.SenderID = txTelegramQueue.SenderID;
			chId.DestinationID = txTelegramQueue.DestinationID;
			chId.Eep = txTelegramQueue.Eep;
			RefreshData(this, new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
		}

		private void EvalIsEmpty()
		{
			_isEmpty = chId.IsEmpty && chLab.IsEmpty;
		}
	}
}
