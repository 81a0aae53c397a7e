/*
 * Maps the gateway's raw Modbus service registers onto an XML-serializable object model.
 * InterpretedEnOceanModbusGateway wraps a RawEnOceanModbusGateway and exposes its configuration,
 * ports, transceiver, new-device data and Rx/Tx channel lists. Register reads arrive as
 * DataRefreshed events; the gateway copies them into its cached properties and passes them down to
 * Port, NewDevice, Transceiver and each channel. Property setters work the other way: they write
 * the register first and then raise a config refresh. After XML deserialization, OnDeserialized
 * pushes the loaded values back into the registers, and log reads turn the Rx and Tx telegram
 * queues into TelegramLogItem entries for an optional ITelegramLog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
	#region EnOceanModbusGateway

	[XmlRoot("EnOceanModbusGateway")]
	[Serializable]
	public sealed class InterpretedEnOceanModbusGateway : ModbusGateway, IInterpretedEnOceanModbusGateway
	{
		#region Fields and private properties

		/// <summary>
		/// Holds all register access; the interpreted objects built here read and write through it
		/// or through its ServiceRegisters.
		/// </summary>
		private readonly RawEnOceanModbusGateway _rawEnOceanModbusGateway;
		/// <summary>
		/// The raw gateway's ServiceRegisters, shared with the Port and NewDevice instances built
		/// here, so a write through one of them is seen by the others on their next refresh.
		/// </summary>
		private readonly ServiceRegisters rd;

		/// <summary>
		/// Updated from the command result register only on VolatileData refreshes.
		/// </summary>
		[XmlIgnore]
		public CommandResult CommandResult { get; set; } = ConvUtils.InitEnum<CommandResult>();

		/// <summary>
		/// The last queue log index seen and the number of detected wraps; both persist across
		/// OnLogRead calls so that LogIndex keeps growing past 65535.
		/// </summary>
		private ushort qLogIndexLast;
		private int overflowCounter;
		/// <summary>
		/// Cached copies of register values: setters write both the register and the cache, and
		/// OnDataRefreshed reloads the cache from the register.
		/// </summary>
		private ushort _command;
		private ushort _learnMode;
		private Repeater _repeater = ConvUtils.InitEnum<Repeater>();
		private OnOff _crcSwitch = ConvUtils.InitEnum<OnOff>();
		List<RxChannel> _rxChannels;
		List<TxChannel> _txChannels;
		List<Device> _devices;
		Port _rS485;
		Port _rS232;
		ITelegramLog<TelegramLogItem> _log;

		#endregion Fields and private properties

		#region Constructor

		/// <summary>
		/// Serves XML deserialization: binds to a NullModbusMaster and builds the ports,
		/// transceiver and NewDevice, but leaves the channel lists for the serializer to set, after
		/// which the SerEnd setter runs OnDeserialized.
		/// </summary>
		public InterpretedEnOceanModbusGateway() : base(NullModbusMaster.Instance())
		{
			this._rawEnOceanModbusGateway = new RawEnOceanModbusGateway(this.ModbusMaster);
			this._rawEnOceanModbusGateway.DataRefreshed += this.OnDataRefreshed;
			this._rawEnOceanModbusGateway.LogRead += this.OnLogRead;
			this.rd = this._rawEnOceanModbusGateway.ServiceRegisters;
			this.Transceiver = new Transceiver(this._rawEnOceanModbusGateway);
			this._rS485 = new Port(this.rd, PortType.Rs485);
			this._rS232 = new Port(this.rd, PortType.Rs232);
			this.USB = Port.UsbInstance(this.rd);
			this.NewDevice = new NewDevice(this._rawEnOceanModbusGateway);
		}

		// Creates a new instance for the entire gateway data structure.
		public InterpretedEnOceanModbusGateway(IModbusMaster modbusMaster) : base(modbusMaster)
		{
			// Create the corresponding raw data structure for the specified hardware model.
			    this._rawEnOceanModbusGateway = new RawEnOceanModbusGateway(modbusMaster);
			this._rawEnOceanModbusGateway.DataRefreshed += this.OnDataRefreshed;
			this._rawEnOceanModbusGateway.LogRead += this.OnLogRead;
			this.rd = this._rawEnOceanModbusGateway.ServiceRegisters;

			// Unlike the parameterless form, this reads the versions from the registers and builds
			// one channel object per raw channel ID.
			this.CreateDataStructure(this._rawEnOceanModbusGateway);
		}
		#endregion Constructor

		[XmlIgnore]
		public IRawEnOceanModbusGateway RawEnOceanModbusGateway
		{
			get { return this._rawEnOceanModbusGateway; }
		}

		#region Gateway info and configuration

		[XmlIgnore]
		public Version SWVersion { get; set; }

		[XmlElement("swVersion")]
		public string SWVersionSer
		{
			// The XML element holds the string form of the version, and the setter parses it back
			// into SWVersion; HWVersionSer does the same for HWVersion.
			get { return ConvUtils.VersionToStr(this.SWVersion); }
			set { this.SWVersion = ConvUtils.VersionFromStr(value); }
		}

		[XmlIgnore]
		public Version HWVersion { get; set; }

		[XmlElement("hwVersion")]
		public string HWVersionSer
		{
			get { return ConvUtils.VersionToStr(this.HWVersion); }
			set { this.HWVersion = ConvUtils.VersionFromStr(value); }
		}

		public Transceiver Transceiver { get; set; }

		public Port RS485
		{
			get { return this._rS485; }
			set
			{
				// Writes the new settings to the RS485 registers first, then copies them into the
				// existing bound Port rather than replacing it, so _rS485 stays tied to rd; a
				// config refresh is raised last.
				this.rd.RS485BaudRate = (ushort)value.BaudRate;
				this.rd.RS485ModbusAddress = value.ModbusAddress;
				this.rd.RS485Parity = (ushort)value.Parity;
				this.rd.RS485StopBits = (ushort)value.StopBits;
				this.rd.RS485Delay = value.Delay;
				value.CopyConfigTo(this._rS485);
				this.OnDataRefreshed(DataRefreshedEventArgs.Config);
			}
		}

		public Port RS232
		{
			get { return this._rS232; }
			set
			{
				// Same sequence as RS485, using the RS232 registers and the existing _rS232
				// instance.
				this.rd.RS232BaudRate = (ushort)value.BaudRate;
				this.rd.RS232ModbusAddress = value.ModbusAddress;
				this.rd.RS232Parity = (ushort)value.Parity;
				this.rd.RS232StopBits = (ushort)value.StopBits;
				this.rd.RS232Delay = value.Delay;
				value.CopyConfigTo(this._rS232);
				this.OnDataRefreshed(DataRefreshedEventArgs.Config);
			}
		}

		[XmlIgnore]
		public Port USB { get; set; }

		[XmlIgnore]
		public ushort Command
		{
			get { return this._command; }
			// No refresh is raised here; the cache is reloaded from the register only on
			// VolatileData refreshes.
			set { this.rd.Command = value; this._command = value; }
		}

		[XmlElement("repeater")]
		public Repeater Repeater
		{
			get { return this._repeater; }
			set
			{
				// The register is written first, then the cache, and then a config refresh is
				// raised; LearnMode and CrcSwitch follow the same order.
				this.rd.Repeater = (ushort)value;
				this._repeater = value;
				this.OnDataRefreshed(DataRefreshedEventArgs.Config);
			}
		}


		[XmlElement("learnMode")]
		public ushort LearnMode
		{
			get { return this._learnMode; }
			set
			{
				this.rd.LearnMode = value;
				this._learnMode = value;
				this.OnDataRefreshed(DataRefreshedEventArgs.Config);
			}
		}

		[XmlElement("crcSwitch")]
		public OnOff CrcSwitch
		{
			get { return this._crcSwitch; }
			set
			{
				this.rd.CrcSwitch = (ushort)value;
				this._crcSwitch = value;
				this.OnDataRefreshed(DataRefreshedEventArgs.Config);
			}
		}
		#endregion /Gateway configuration

		[XmlIgnore]
		public NewDevice NewDevice { get; set; }

		[XmlArrayItem("RxCh")]
		public List<RxChannel> RxChannels
		{
			get { return this._rxChannels; }
			set { this._rxChannels = value; }
		}

		[XmlArrayItem("TxCh")]
		public List<TxChannel> TxChannels
		{
			get { return this._txChannels; }
			set
			{
				this._txChannels = value;
				// Rebuilds the device list from RxChannels together with the new Tx list.
				this.UpdateDeviceList();
			}
		}

		[XmlIgnore]
		public List<Device> Devices
		{
			// Returns a copy, so callers can't add or remove entries in the cached list, although
			// the Device objects themselves are shared.
			get { return new List<Device>(this._devices); }
		}

		[XmlIgnore]
		public ITelegramLog<TelegramLogItem> Log { get => this._log; set { this._log = value; } }

		// Marks the end of XML save area.
		[XmlElement("serEnd")]
		public string SerEnd
		{
			// Declared after the channel lists so its element comes last; reading it back runs
			// OnDeserialized once the earlier members are set. The incoming value is ignored.
			get { return "serEnd"; }
			set { this.OnDeserialized(); }
		}

		#region Misc Public methods

		public override void GetConfigFrom(IGateway gateway)
		{
			// Runs CheckSenderID on the source gateway's Tx channels, which may change their
			// SenderID, before the raw configuration is copied from that gateway.
			Utility.CheckTypeThrow(gateway, typeof(IInterpretedEnOceanModbusGateway), nameof(gateway));
			foreach (var txChannel in ((IInterpretedEnOceanModbusGateway)gateway).TxChannels) {
				this.CheckSenderID(txChannel);
			}
			this.RawEnOceanModbusGateway.GetConfigFrom(((IInterpretedEnOceanModbusGateway)gateway).RawEnOceanModbusGateway);
		}

		public override void RefreshVolatileData()
		{
			this._rawEnOceanModbusGateway.RefreshVolatileData();
		}

		public void OnDeserialized()
		{
			// Channels built by the serializer get the raw gateway first, so the backward refresh
			// can write their values into the registers. Event handlers are attached only after
			// that push, and the device list is rebuilt last.
			this._rxChannels.ForEach(ch => { ch.RawGateway = this.RawEnOceanModbusGateway; });
			this._txChannels.ForEach(ch => { ch.RawGateway = this.RawEnOceanModbusGateway; });
			this.OnDataRefreshedBackward(this, new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			this._rxChannels.ForEach(ch => { ch.DataRefreshed += this.OnDataRefreshed; });
			this._txChannels.ForEach(ch => { ch.DataRefreshed += this.OnDataRefreshed; });
			this.UpdateDeviceList();
		}

		#endregion /Misc public methods

		#region Protected methods

		#region Config load/save
		/// <summary>
		/// Load, save and fast save are all delegated to the raw gateway.
		/// </summary>
		protected override void LoadConfigImplementation(CancellationToken cancellationToken)
		{
			this._rawEnOceanModbusGateway.LoadConfig(cancellationToken);
		}

		protected override void SaveConfigImplementation(CancellationToken cancellationToken)
		{
			this._rawEnOceanModbusGateway.SaveConfig(cancellationToken);
		}

		protected override void SaveConfigImplementationFast(IGateway gateway, CancellationToken cancellationToken)
		{
			// Same sender-ID check as GetConfigFrom, applied to the source gateway before the fast
			// save copies from it.
			Utility.CheckTypeThrow(gateway, typeof(IInterpretedEnOceanModbusGateway), nameof(gateway));
			foreach (var txChannel in ((IInterpretedEnOceanModbusGateway)gateway).TxChannels) {
				this.CheckSenderID(txChannel);
			}
			this._rawEnOceanModbusGateway.SaveConfigFromFast(((IInterpretedEnOceanModbusGateway)gateway).RawEnOceanModbusGateway, cancellationToken);
		}
		#endregion /Config load/save

		/// <summary>
		/// Writes 0x0900 plus the index to register 0x03f2, waits 100 ms, then reads one register
		/// at 0x03f3 as the result code; index 5 sends 0x0905. The affected Rx channel is then
		/// re-read, and a config refresh is raised.
		/// </summary>
		public CommandResult SaveNew(byte index)
		{
			// Accepts indexes 0 through 39.
			const int kMaxActiveChannels = 40;
			if (index < 0 || index >= kMaxActiveChannels)
			{
				throw new ArgumentException(string.Format("Channel must be a number between 0 and {0}.", kMaxActiveChannels), nameof(index));
			}
			ushort command = (ushort)(0x0900 + index);

			this._modbusMaster.Send06(0x03f2, command);
			Thread.Sleep(100);
			ushort result = this._modbusMaster.Send03(0x03f3, 1)[0];

			this._rawEnOceanModbusGateway.DataReader.UpdateDataOneChannel(this._rawEnOceanModbusGateway.RxChannelListID[index]);
			this.OnDataRefreshed(this, new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			return ConvUtils.NumToEnum<CommandResult>(result);
		}

		public CommandResult SaveNew(byte index, Eep eep)
		{
			const int kMaxActiveChannels = 40;
			if (index < 0 || index >= kMaxActiveChannels)
			{
				throw new ArgumentException(string.Format("Channel must be a number between 0 and {0}.", kMaxActiveChannels), nameof(index));
			}
			ushort command = (ushort)(0x0900 + index);

			this._modbusMaster.Send06(0x03f2, command);
			Thread.Sleep(100);
			ushort result = this._modbusMaster.Send03(0x03f3, 1)[0];

			this._rawEnOceanModbusGateway.DataReader.UpdateDataOneChannel(this._rawEnOceanModbusGateway.RxChannelListID[index]);
			// The EEP is set after the re-read, so it overrides whatever the read produced for
			// that channel.
			this.RxChannels[index].Eep = eep;
			this.OnDataRefreshed(this, new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			return ConvUtils.NumToEnum<CommandResult>(result);
		}

		public CommandResult Remove(byte index)
		{
			const int kMaxActiveChannels = 39;
			if (index < 0 || index > kMaxActiveChannels)
			{
				throw new ArgumentException(string.Format("Channel must be a number between 0 and {0}.", kMaxActiveChannels), nameof(index));
			}
			// Same write, wait and read sequence as SaveNew, with command base 0x0f00; index 3
			// sends 0x0f03.
			ushort command = (ushort)(0x0f00 + index);

			this._modbusMaster.Send06(0x03f2, command);
			Thread.Sleep(100);
			ushort result = this._modbusMaster.Send03(0x03f3, 1)[0];

			this._rawEnOceanModbusGateway.DataReader.UpdateDataOneChannel(this._rawEnOceanModbusGateway.RxChannelListID[index]);
			this.OnDataRefreshed(this, new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			return ConvUtils.NumToEnum<CommandResult>(result);
		}

		public void SaveRxChannel(RxChannel channel)
		{
			// The channel's own number selects which existing RxChannel receives the copy; the
			// passed object itself is not stored.
			int chIndex = channel.ChannelNumber;
			const int kMaxActiveChannels = 39;
			if (chIndex < 0 || chIndex > kMaxActiveChannels)
			{
				throw new ArgumentException(string.Format("Channel must be a number between 0 and {0}.", kMaxActiveChannels), "index");
			}
			this._rxChannels[channel.ChannelNumber].SaveConfigFrom(channel);
		}

		// Channel number <-> Destination Index
		public void SaveRxChannel(RxChannel channel, int chNumber)
		{
			// Works on a clone, so the caller's channel keeps its original number.
			var clone = channel.Clone();
			clone.ChannelNumber = chNumber;
			this.SaveRxChannel(clone);
		}

		public void SaveTxChannel(TxChannel channel)
		{
			int chIndex = channel.ChannelNumber;
			const int kMaxActiveChannels = 59;
			if (chIndex < 0 || chIndex > kMaxActiveChannels)
			{
				throw new ArgumentException(string.Format("Channel must be a number between 0 and {0}.", kMaxActiveChannels), "index");
			}
			// May rewrite the SenderID of the passed channel before its settings are copied into
			// the stored channel.
			this.CheckSenderID(channel);

			this._txChannels[channel.ChannelNumber].SaveConfigFrom(channel);
		}

		public void SaveTxChannel(TxChannel channel, int chNumber)
		{
			// Cloned first, so both the renumbering and any SenderID change from CheckSenderID
			// affect only the clone.
			var clone = channel.Clone();
			clone.ChannelNumber = chNumber;
			this.SaveTxChannel(clone);
		}

		public void ClearRxChannel(byte index)
		{
			const int kMaxActiveChannels = 39;
			if (index < 0 || index > kMaxActiveChannels)
			{
				throw new ArgumentException(string.Format("Channel must be a number between 0 and {0}.", kMaxActiveChannels), nameof(index));
			}
			// Clearing saves a blank channel with sender ID FF-FF-FF-FF through the same path as
			// an ordinary save.
			var ch = new RxChannel {
				ChannelNumber = index,
				SenderID = EnOceanID.Parse("FF-FF-FF-FF"),
			};
			this.SaveRxChannel(ch);
		}

		public void ClearTxChannel(byte index)
		{
			const int kMaxActiveChannels = 59;
			if (index < 0 || index > kMaxActiveChannels)
			{
				throw new ArgumentException(string.Format("Channel must be a number between 0 and {0}.", kMaxActiveChannels), nameof(index));
			}
			// A blank Tx channel with the learn button off and no response option; its SenderID
			// still passes through CheckSenderID inside SaveTxChannel.
			var ch = new TxChannel {
				ChannelNumber = index,
				LearnButton = OnOff.Off,
				ResponseOption = ResponseOption.NotSet,
			};
			this.SaveTxChannel(ch);
		}
		#endregion /Protected methods

		#region Misc private methods

		/// <summary>
		/// Leaves base IDs and EnOceanID.Min unchanged. Any other sender ID is replaced with the
		/// transceiver ID when that ID is not Min; otherwise the same value is written back.
		/// </summary>
		private void CheckSenderID(TxChannel channel)
		{
			var senderID = channel.SenderID;
			if (!ConvUtils.IsBaseID(senderID) && !senderID.Equals(EnOceanID.Min))
			{
				var transceiverID = this.Transceiver.ID;
				if (transceiverID.Equals(EnOceanID.Min) == false)
				{
					senderID = transceiverID;
				}
				channel.SenderID = senderID;
			}
		}

		/// <summary>
		/// Versions are read straight from the registers. The channel counts follow the raw ID
		/// lists, and each channel is subscribed so that its own refreshes run OnDataRefreshed.
		/// </summary>
		private void CreateDataStructure(IRawEnOceanModbusGateway rawData)
		{
			this.SWVersion = ConvUtils.VersionFormRegs(this.rd.SWVersion);
			this.HWVersion = ConvUtils.VersionFormRegs(this.rd.HWVersion);

			this.Transceiver = new Transceiver(rawData);
			this._rS485 = new Port(this.rd, PortType.Rs485);
			this._rS232 = new Port(this.rd, PortType.Rs232);
			this.USB = Port.UsbInstance(this.rd);

			this.NewDevice = new NewDevice(rawData);

			this._rxChannels = new List<RxChannel>();
			this._txChannels = new List<TxChannel>();
			for (int i = 0; i < rawData.RxChannelListID.Count; i++)
			{
				this._rxChannels.Add(new RxChannel(rawData, i));
				this._rxChannels[i].DataRefreshed += this.OnDataRefreshed;
			}
			for (int i = 0; i < rawData.TxChannelListID.Count; i++)
			{
				this._txChannels.Add(new TxChannel(rawData, i));
				this._txChannels[i].DataRefreshed += this.OnDataRefreshed;
			}

			this.UpdateDeviceList();
		}

		private void OnLogRead(object sender, LogReadEventArgs e)
		{
			// A drop of more than 60000 from the last index counts as a 16-bit wrap. For example,
			// last 65530 and new 5 give a difference of 65525, so the counter becomes 1 and
			// LogIndex is 65536 + 5 = 65541. The Rx and Tx entries share the counter and the last
			// value.
			int GetLogIndex(ushort qLogIndex)
			{
				if (this.qLogIndexLast - qLogIndex > 60000) {
					this.overflowCounter++;
				}
				this.qLogIndexLast = qLogIndex;
				return this.overflowCounter * 65536 + qLogIndex;
            }
			// Reset on each call; it is set to true below only while either queue reports more
			// than one item.
			e.ReadAgain = false;
			var qRx = this._rawEnOceanModbusGateway.RxTelegramQueue;
			// A channel value of 0xff skips the Rx entry.
			if (qRx.Channel != 0xff) {
				// The queue stopwatch is scaled by 10 into milliseconds, so a register value of 25
				// becomes 250 ms. The raw telegram fields are filled only for Rx.
				var logItem = new TelegramLogItem
				{
					LogIndex = GetLogIndex(qRx.QLogIndex),
					Channel = qRx.Channel,
					Direction = MessageDirection.Rx,
					LogTime = e.RxLogTime,
					SenderID = new EnOceanID(qRx.SenderID),
					DestinationID = null,
					Eep = new Eep(qRx.Eep),
					Values = qRx.Values,

					LearnButton = null,

					Signal = qRx.Signal,
					Counter = qRx.Counter,
					Elapsed = qRx.Elapsed,
					Status = ConvUtils.NumToEnum<ErrorCode>(qRx.Status),
					RawSenderID = new EnOceanID(qRx.RawSenderID),
					RawRorg = (byte)qRx.RawRorg,
					RawData = ConvUtils.CastUInt16ToUInt8Array(qRx.RawData),
					RawStatus = ConvUtils.NumToEnum<ErrorCode>(qRx.RawStatus),

					QCount = qRx.QCount,
					QStopwatch = TimeSpan.FromMilliseconds(qRx.QStopwatch * 10),
					QIsFull = qRx.QIsFull,
					QLogIndex = qRx.QLogIndex,
				};
				this.WriteToLog(logItem);
			}
			var qTx = this._rawEnOceanModbusGateway.TxTelegramQueue;
			// The Tx entry is skipped the same way on 0xff.
			if (qTx.Channel != 0xff) {
				// Tx entries carry a destination ID and a learn button, while the receive-only
				// fields stay null.
				var logItem = new TelegramLogItem
				{
					LogIndex = GetLogIndex(qTx.QLogIndex),
					Channel = qTx.Channel,
					Direction = MessageDirection.Tx,
					LogTime = e.TxLogTime,
					SenderID = new EnOceanID(qTx.SenderID),
					DestinationID = new EnOceanID(qTx.DestinationID),
					Eep = new Eep(qTx.Eep),
					Values = qTx.Values,

					LearnButton = qTx.LearnButton,

					Signal = null,
					Counter = null,
					Elapsed = null,
					Status = null,
					RawSenderID = null,
					RawRorg = null,
					RawData = null,
					RawStatus = null,

					QCount = qTx.QCount,
					QStopwatch = TimeSpan.FromMilliseconds(qTx.QStopwatch * 10),
					QIsFull = qTx.QIsFull,
					QLogIndex = qTx.QLogIndex,
				};
				this.WriteToLog(logItem);
			}
			// Lets the event's raiser know that items remain queued.
			if (qRx.QCount > 1 || qTx.QCount > 1) {
				e.ReadAgain = true;
			}
		}

		private void WriteToLog(TelegramLogItem telegramLogItem)
		{
				// With no log attached, items are dropped; otherwise each item is written as a
				// one-element collection.
				if (this._log == null) { return; }
				var items = new Collection<TelegramLogItem>();
				items.Add(telegramLogItem);
				this._log.Write(items);
		}

		/// <summary>
		/// Handles refreshes from the raw gateway and from every channel. It first updates the
		/// gateway's own cached values from rd, then passes the event to each child object, and on
		/// config changes it rebuilds the device list.
		/// </summary>
		private void OnDataRefreshed(object sender, DataRefreshedEventArgs e)
		{
			try {
				// update gateway item
				switch (e.EventType) {
					case DataRefreshedType.ConfigData:
						this.SWVersion = ConvUtils.VersionFormRegs(this.rd.SWVersion);
						this.HWVersion = ConvUtils.VersionFormRegs(this.rd.HWVersion);
						this._repeater = ConvUtils.NumToEnum<Repeater>(this.rd.Repeater);
						this._learnMode = this.rd.LearnMode;
						this._crcSwitch = ConvUtils.NumToEnum<OnOff>(this.rd.CrcSwitch);
						break;
					case DataRefreshedType.VolatileData:
						// VolatileData carries the command register and its result, not
						// configuration.
						this._command = this.rd.Command;
						this.CommandResult = ConvUtils.NumToEnum<CommandResult>(this.rd.CommandResult);
						break;
				}
				// propagate down
				this.Transceiver.OnDataRefreshed(sender, e);
				this._rS485.OnDataRefreshed(sender, e);
				this._rS232.OnDataRefreshed(sender, e);
				this.USB.OnDataRefreshed(sender, e);
				this.NewDevice.OnDataRefreshed(sender, e);
				this._rxChannels.ForEach(ch => { ch.RefreshData(sender, e); });
				this._txChannels.ForEach(ch => { ch.RefreshData(sender, e); });

				// finally
				if (e.EventType == DataRefreshedType.ConfigData) {
					// Runs after the channels refresh, so the list is built from their updated
					// state.
					this.UpdateDeviceList();
				}
				this.OnDataRefreshed(e); // this must be last here, since this will invoke the event that writes down the telegram queue!
			} catch (Exception) {
				throw;
			}
		}

		/// <summary>
		/// The reverse of OnDataRefreshed: pushes the versions, then the transceiver and channel
		/// values, into the registers. Only ConfigData is handled, and ports, NewDevice and the
		/// cached repeater, learn mode and CRC values are not pushed here.
		/// </summary>
		private void OnDataRefreshedBackward(object sender, DataRefreshedEventArgs e)
		{
			if (e.EventType == DataRefreshedType.ConfigData)
			{
				this.rd.SWVersion = ConvUtils.VersionToRegs(this.SWVersion);
				this.rd.HWVersion = ConvUtils.VersionToRegs(this.HWVersion);

				this.Transceiver.OnDataRefreshedBackward(sender, e);
				this._rxChannels.ForEach(ch => { ch.RefreshDataBackward(sender, e); });
				this._txChannels.ForEach(ch => { ch.RefreshDataBackward(sender, e); });
			}
		}

		private void UpdateDeviceList()
		{
			// Rebuilt in full from both channel lists on every call.
			this._devices = ConvUtils.GetDeviceList(this.RxChannels, this.TxChannels);
		}

		#endregion /Misc private methods
	}
	#endregion EnOceanModbusGateway

	#region Device
	/// <summary>
	/// Groups Rx and Tx channels under one ID. The lists are copied both on read and on internal
	/// write, so edits to a returned list never reach the stored lists.
	/// </summary>
	public class Device
	{
		/// <summary>
		/// Set only through the index constructor; the parameterless one leaves it at 0.
		/// </summary>
		public int Index { get; }
		public EnOceanID ID { get; set; } = new EnOceanID();
		private List<RxChannel>	_rxChannels = new List<RxChannel>();
		public List<RxChannel> RxChannels
		{
			get { return new List<RxChannel>(this._rxChannels); }
			internal set { this._rxChannels = value.ToList(); }
		}
		private List<TxChannel> _txChannels = new List<TxChannel>();
		public List<TxChannel> TxChannels
		{
			get { return new List<TxChannel>(this._txChannels); }
			internal set { this._txChannels = value.ToList(); }
		}

		public Device() {}
		public Device(int index)
		{
			this.Index = index;
		}
	}
	#endregion /Device

	#region NewDevice

	[Serializable]
	public class NewDevice
	{
		/// <summary>
		/// Default registers for an unbound instance; the raw-data constructor replaces them with
		/// the gateway's shared registers.
		/// </summary>
		readonly ServiceRegisters rd = GatewayDataBuilder.Default.CreateGatewayData<ServiceRegisters>();

		public EnOceanID SenderID { get; set; } = new EnOceanID();

		public ushort Rorg { get; set; }
		public ushort Func { get; set; }
		public ushort Type { get; set; }
		public Eep Eep { get; set; } = new Eep();

		public bool IsFuncTypeKnown
		{
                        // Reads the registers directly rather than the cached Func and Type, so it
                        // reflects the latest register values even before a VolatileData refresh.
                        // It is false if either value equals 9999.
                        get { return this.rd.NewDevice.Eep[1] != 9999 && this.rd.NewDevice.Eep[2] != 9999; }
		}

		public Manufacturer Manufacturer { get; set; } = ConvUtils.InitEnum<Manufacturer>();

		public bool IsManufacturerKnown
		{
                        // Also reads the register directly, comparing it with the NotAvailable
                        // member's numeric value.
                        get { return !(this.rd.NewDevice.ManufacturerID == (ushort)Manufacturer.NotAvailable); }
		}

		public ushort SignalStrength { get; set; }
		public ushort TelegramCounter { get; set; }

		// Constructors
		public NewDevice() {}
		public NewDevice(IRawEnOceanModbusGateway rawData)
		{
			this.rd = rawData.ServiceRegisters;
		}

		/// <summary>
		/// Equals and GetHashCode keep the reference equality inherited from object; Port and
		/// PortCounters do the same.
		/// </summary>
		public override bool Equals(Object obj)
		{
			return base.Equals(obj);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			// Signal strength is stored as a positive number and shown negated, so 70 prints as
			// -70 dBm.
			return $"ID = {this.SenderID}; EEP = {this.Eep}; ManufacturerID = {this.Manufacturer}; Signal = {-this.SignalStrength} dBm; Counter = {this.TelegramCounter}";
		}

		#region Misc methods

		internal void OnDataRefreshed(object sender, DataRefreshedEventArgs e)
		{
			// Only VolatileData updates these properties; ConfigData events are ignored.
			if (e.EventType == DataRefreshedType.VolatileData) {
				this.SenderID = new EnOceanID(this.rd.NewDevice.ID);
				this.Rorg = this.rd.NewDevice.Eep[0];
				this.Func = this.rd.NewDevice.Eep[1];
				this.Type = this.rd.NewDevice.Eep[2];
				this.Eep = new Eep(this.rd.NewDevice.Eep);
				this.Manufacturer = ConvUtils.NumToEnum<Manufacturer>(this.rd.NewDevice.ManufacturerID);
				this.SignalStrength = this.rd.NewDevice.SignalStrength;
				this.TelegramCounter = this.rd.NewDevice.TelegramCounter;
			}
		}
		#endregion /Misc methods
	}
	#endregion NewDevice

	#region Port

	[Serializable]
	public class Port : ICloneable<Port>
	{
		/// <summary>
		/// Default registers for an unbound instance, such as one made by Clone or DefaultInstance.
		/// </summary>
		readonly IRawPortsProvider rd = GatewayDataBuilder.Default.CreateGatewayData<ServiceRegisters>();

		[XmlAttribute("portType")]
		public PortType PortType { get; set; } = ConvUtils.InitEnum<PortType>();

		[XmlAttribute("modbusAddress")]
		public ushort ModbusAddress { get; set; }

		[XmlAttribute("baudRate")]
		public BaudRate BaudRate { get; set; } = ConvUtils.InitEnum<BaudRate>();

		[XmlAttribute("stopBits")]
		public StopBits StopBits { get; set; } = ConvUtils.InitEnum<StopBits>();

		[XmlAttribute("parity")]
		public Parity Parity { get; set; } = ConvUtils.InitEnum<Parity>();

		[XmlAttribute("delay")]
		public ushort Delay { get; set; }

		[XmlIgnore]
		public PortCounters PortCounters { get; set; } = new PortCounters();

		// Creates new empty instance.
		public Port() {}

		// Creates new instance bound to the provided data structure.
		public Port(IRawPortsProvider rawData, PortType portType)
		{
			// Binds to the given registers; UpdateConfig and UpdateVolatile choose the register
			// set by PortType.
			this.rd = rawData;
			this.PortType = portType;
		}

		public override bool Equals(Object obj)
		{
			return base.Equals(obj);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			// The BaudRate enum's numeric value is divided by 10, so a value of 1152 would print
			// 115.2; the counters follow after a carriage return.
			return ($"Address = {this.ModbusAddress}; BaudRate = {(int)this.BaudRate/10d} kBd; StopBits = {this.StopBits}; " +
					$"Parity = {this.Parity}; Delay = {this.Delay} ms;" + "\r" + $"{this.PortCounters}");
		}
		#region Misc methods

		public Port Clone()
		{
			// The clone is unbound and copies settings only, not PortCounters.
			Port newObj = new Port();
			this.CopyConfigTo(newObj);
			return newObj;
		}

		public static Port DefaultInstance(PortType portType)
		{
			// USB defaults to 115200 baud and every other type to 9600; all use address 1, one
			// stop bit, no parity and zero delay.
			if (portType == PortType.Usb) {
				Port port = new Port();
				port.PortType = PortType.Usb;
				port.ModbusAddress = 1;
				port.BaudRate = BaudRate.BR115200;
				port.StopBits = StopBits.One;
				port.Parity = Parity.None;
				port.Delay = 0;
				return port;
			}
			return new Port {
				PortType = portType,
				ModbusAddress = 1,
				BaudRate = BaudRate.BR9600,
				StopBits = StopBits.One,
				Parity = Parity.None,
				Delay = 0,
			};
		}

		public static Port UsbInstance(IRawPortsProvider rawData)
		{
			// Bound to the registers, but UpdateConfig has no USB case, so these values are never
			// overwritten; only the counters refresh.
			return new Port(rawData, PortType.Usb)
			{
				ModbusAddress = 1,
				BaudRate = BaudRate.BR115200,
				StopBits = StopBits.One,
				Parity = Parity.None,
				Delay = 0,
			};
		}

		public void CopyConfigTo(Port port)
		{
			// PortType is copied too, so copying between ports of different types changes which
			// registers the target reads on its next refresh.
			port.PortType = this.PortType;
			port.ModbusAddress = this.ModbusAddress;
			port.BaudRate = this.BaudRate;
			port.StopBits = this.StopBits;
			port.Parity = this.Parity;
			port.Delay = this.Delay;
		}

		internal void OnDataRefreshed(object sender, DataRefreshedEventArgs e)
		{
			switch (e.EventType) {
				// ConfigData reloads the settings and VolatileData reloads the counters; other
				// event types do nothing.
				case DataRefreshedType.ConfigData: this.UpdateConfig(); break;
				case DataRefreshedType.VolatileData: this.UpdateVolatile(); break;
			}
		}

		#endregion /Misc methods
		#region Helpers

		private void UpdateConfig()
		{
			switch (this.PortType) {
				case PortType.Rs485:
					this.ModbusAddress = this.rd.RS485ModbusAddress;
					this.BaudRate = ConvUtils.NumToEnum<BaudRate>(this.rd.RS485BaudRate);
					this.StopBits = ConvUtils.NumToEnum<StopBits>(this.rd.RS485StopBits);
					this.Parity = ConvUtils.NumToEnum<Parity>(this.rd.RS485Parity);
					this.Delay = this.rd.RS485Delay;
					break;
				case PortType.Rs232:
					this.ModbusAddress = this.rd.RS232ModbusAddress;
					this.BaudRate = ConvUtils.NumToEnum<BaudRate>(this.rd.RS232BaudRate);
					this.StopBits = ConvUtils.NumToEnum<StopBits>(this.rd.RS232StopBits);
					this.Parity = ConvUtils.NumToEnum<Parity>(this.rd.RS232Parity);
					this.Delay = this.rd.RS232Delay;
					break;
				// reg vals don't change on the USB port, they're hard-wired id USB mode is used
			}
		}

		private void UpdateVolatile()
		{
			// Updates the existing PortCounters object in place, so any other reference to it sees
			// the new values. A PortType with no case here leaves them unchanged.
			var pc = this.PortCounters;
			switch (this.PortType) {
				case PortType.Rs485:
					pc.Rx = this.rd.RS485Rx;
					pc.Tx = this.rd.RS485Tx;
					pc.Err = this.rd.RS485Err;
					break;
				case PortType.Rs232:
					pc.Rx = this.rd.RS232Rx;
					pc.Tx = this.rd.RS232Tx;
					pc.Err = this.rd.RS232Err;
					break;
				case PortType.Usb:
					pc.Rx = this.rd.USBRx;
					pc.Tx = this.rd.USBTx;
					pc.Err = this.rd.USBErr;
					break;
			}
		}

		#endregion /Helpers
	}

	#endregion /Port

	#region PortCounters

	[Serializable]
	public class PortCounters
	{
		[XmlAttribute]
		public ushort Rx { get; set; }

		[XmlAttribute]
		public ushort Tx { get; set; }

		[XmlAttribute]
		public ushort Err { get; set; }

		public override bool Equals(Object obj)
		{
			return base.Equals(obj);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return $"Rx = {this.Rx}; Tx = {this.Tx}; Err = {this.Err}";
		}

		#region Misc methods

		/// <summary>
		/// Reads three consecutive registers as Rx, Tx and Err; startIndex 4 reads regs[4], regs[5]
		/// and regs[6]. The array needs at least startIndex + 3 entries, or the indexing throws.
		/// </summary>
		internal void FromRegisters(ushort[] regs, int startIndex = 0)
		{
			int r = startIndex;
			this.Rx = regs[r++];
			this.Tx = regs[r++];
			this.Err = regs[r++];
		}
		#endregion /Misc methods
	}
	#endregion PortCounters
}
