/*
 * Builds a typed model of a one-wire Modbus gateway over a raw register gateway: ports, line
 * power, versions, two new-device lines, channels and found rom codes. OnDataRefreshed handles
 * each raw DataRefreshed event. It updates cached values, forwards the event to every part and
 * then raises the gateway's own event. Setters write into the shared service registers first and
 * notify afterwards. When XML is loaded, the SerEnd element triggers OnDeserialized, which binds
 * the channels, pushes the loaded config back into the registers and only then subscribes to
 * channel events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
	[Serializable, XmlRoot("OneWireModbusGateway")]
	public sealed class InterpretedOneWireModbusGateway : ModbusGateway, IInterpretedOneWireModbusGateway
	{
		#region Fields

		private readonly RawOneWireModbusGateway _rawOneWireModbusGateway;

		/// <summary>
		/// Service registers shared with the ports and the new-device lines; the setters in this
		/// class write into them.
		/// </summary>
		private readonly ServiceRegisters rd;

		private Port _rS485;

		private Port _rS232;

		private LinesPower _linesPower;

		private List<Channel> _channels;

		private List<FoundRomCode> _foundRomCodes;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Serves XmlSerialization only.
		/// </summary>
		public InterpretedOneWireModbusGateway()
			: this(NullModbusMaster.Instance())
		{
			// Vytvorné datové prvky s údajmi null,
			// aby nedú null exception pri runtime, ale odobrat datové prvky a úplne v konötruktore.
			_channels.Clear();
		}

		public InterpretedOneWireModbusGateway(IModbusMaster modbusMaster)
			: base(modbusMaster)
		{
			_rawOneWireModbusGateway = new RawOneWireModbusGateway(modbusMaster);
			// Raw refreshes reach every part through this handler.
			_rawOneWireModbusGateway.DataRefreshed += OnDataRefreshed;

			// rd must be assigned before CreateDataStructure, which reads the versions from it and
			// hands it to the ports.
			this.rd = _rawOneWireModbusGateway.ServiceRegisters;
			CreateDataStructure(_rawOneWireModbusGateway);
		}

		#endregion Constructors

		#region Properties

		[XmlIgnore]
		public IRawOneWireModbusGateway RawOneWireModbusGateway
		{
			get { return _rawOneWireModbusGateway; }
		}

		[XmlIgnore]
		public Version SWVersion { get; set; }

		[XmlElement("swVersion")]
		public string SWVersionSer
		{
			get { return ConvUtils.VersionToStr(SWVersion); }
			set { SWVersion = ConvUtils.VersionFromStr(value); }
		}

		[XmlIgnore]
		public Version HWVersion { get; set; }

		[XmlElement("hwVersion")]
		public string HWVersionSer
		{
			get { return ConvUtils.VersionToStr(HWVersion); }
			set { HWVersion = ConvUtils.VersionFromStr(value); }
		}

		public Port RS485
		{
			get { return _rS485; }
			set
			{
				rd.RS485BaudRate = (UInt16)value.BaudRate;
				rd.RS485ModbusAddress = value.ModbusAddress;
				rd.RS485Parity = (UInt16)value.Parity;
				rd.RS485StopBits = (UInt16)value.StopBits;
				rd.RS485Delay = value.Delay;

				// The config is copied into the existing port object, so references taken from the
				// getter stay valid.
				value.CopyConfigTo(_rS485);
				OnDataRefreshed(DataRefreshedEventArgs.Config);
			}
		}

		public Port RS232
		{
			get { return _rS232; }
			set
			{
				rd.RS232BaudRate = (UInt16)value.BaudRate;
				rd.RS232ModbusAddress = value.ModbusAddress;
				rd.RS232Parity = (UInt16)value.Parity;
				rd.RS232StopBits = (UInt16)value.StopBits;
				rd.RS232Delay = value.Delay;

				value.CopyConfigTo(_rS232);
				OnDataRefreshed(DataRefreshedEventArgs.Config);
			}
		}

		[XmlIgnore]
		public Port USB { get; set; }

		[XmlElement("linesPower")]
		public LinesPower LinesPower
		{
			get { return _linesPower; }
			set
			{
				// Cast to its underlying number and stored in the register before the field is set
				// and the event is raised.
				rd.LinesPower = (UInt16)value;
				_linesPower = value;
				OnDataRefreshed(DataRefreshedEventArgs.Config);
			}
		}

		[XmlIgnore]
		public NewDevice NewDeviceLine1 { get; set; }

		[XmlIgnore]
		public NewDevice NewDeviceLine2 { get; set; }

		[XmlArrayItem("Ch")]
		public List<Channel> Channels {
			get { return _channels; }
			set { _channels = value; }
		}

		[XmlIgnore]
		public List<FoundRomCode> FoundRomCodes {
			get { return _foundRomCodes; }
			set { _foundRomCodes = value; }
		}

		[XmlElement("serEnd")]
		public string SerEnd
		{
			get { return "serEnd"; }
			// The value is ignored; assigning this element runs OnDeserialized. Because it is
			// declared after Channels, it is written after them, so when the XML is read back the
			// channel list is already filled.
			set { OnDeserialized(); }
		}

		#endregion Properties

		#region Methods

		///<inheritdoc />
		public override void GetConfigFrom(IGateway gateway)
		{
			EnOcean.Modbus.Utility.CheckTypeThrow(gateway, typeof(IInterpretedOneWireModbusGateway), "gateway");
			var external = (IInterpretedOneWireModbusGateway)gateway;
			// Only the raw gateway's config is copied here; this object's cached properties are
			// not set directly.
			RawOneWireModbusGateway.GetConfigFrom(external.RawOneWireModbusGateway);
		}

		public override void RefreshVolatileData()
		{
			_rawOneWireModbusGateway.RefreshVolatileData();
		}

		/// <summary>Runs on the end of deserialization.</summary>
		public void OnDeserialized()
		{
			// Channels read from XML hold standalone register blocks. Binding swaps in the
			// gateway's blocks by ChannelNumber, so the loaded label and rom code live only in the
			// channels' fields until the backward pass writes them.
			_channels.ForEach(ch => { ch.RawGateway = this.RawOneWireModbusGateway; });
			// Volá sa pred tým, ako sa zaregistruje (subscribe) event,
			// aby nebol useless behavior pri každom
			// nastavení explicitných atribútov nacitaných deserializáciou.
			OnDataRefreshedBackward(this, new DataRefreshedEventArgs(DataRefreshedType.ConfigData));
			_channels.ForEach(ch => { ch.DataRefreshed += OnDataRefreshed; });
		}

		#region Save and LoadConfig

		protected override void LoadConfigImplementation(CancellationToken cancellationToken)
		{
			_rawOneWireModbusGateway.LoadConfig(cancellationToken);
		}

		protected override void SaveConfigImplementation(CancellationToken cancellationToken)
		{
			_rawOneWireModbusGateway.SaveConfig(cancellationToken);
		}

		protected override void SaveConfigImplementationFast(IGateway gateway, CancellationToken cancellationToken)
		{
			EnOcean.Modbus.Utility.CheckTypeThrow(gateway, typeof(IInterpretedOneWireModbusGateway), "gateway");
			var external = (IInterpretedOneWireModbusGateway)gateway;
			_rawOneWireModbusGateway.SaveConfigFromFast(external.RawOneWireModbusGateway, cancellationToken);
		}

		#endregion Save and LoadConfig

		public void SaveChannel(Channel channel)
		{
			Utility.CheckChannelNumberThrow(channel.ChannelNumber);
			// The list entry at the channel's number writes the config to the device and copies it
			// locally; the channel passed in serves only as the source.
			_channels[channel.ChannelNumber].SaveConfigFrom(channel);
		}

		public void SaveChannel(Channel channel, int chNumber)
		{
			// Cloned so that the caller's channel keeps its own number.
			var saveChannel = channel.Clone();
			saveChannel.ChannelNumber = chNumber;
			SaveChannel(saveChannel);
		}

		public void ClearChannel(int chNumber)
		{
			Utility.CheckChannelNumberThrow(chNumber);
			// The registers of a freshly constructed channel are written over the target's id and
			// label.
			var ch = new Channel { ChannelNumber = chNumber };
			SaveChannel(ch);
		}

		#endregion Methods

		#region Private Methods

		private void CreateDataStructure(IRawOneWireModbusGateway rawData)
		{
			// The initial values are read straight from the registers of the raw gateway.
			SWVersion = ConvUtils.VersionFormRegs(rd.SWVersion);
			HWVersion = ConvUtils.VersionFormRegs(rd.HWVersion);

			_rS485 = new Port(rd, PortType.Rs485);
			_rS232 = new Port(rd, PortType.Rs232);
			USB = Port.UsbInstance(rd);

			NewDeviceLine1 = new NewDevice(rawData, Line.Line1);
			NewDeviceLine2 = new NewDevice(rawData, Line.Line2);

			_channels = new List<Channel>();

			// The channel count follows the raw gateway's channel list, and each list index is the
			// channel number.
			for (int i = 0; i < rawData.ListChannelValues.Count; i++)
			{
				_channels.Add(new Channel(rawData, i));
				_channels[i].DataRefreshed += OnDataRefreshed;
			}

			IEnumerable<FoundRomCode> foundRomCodes = NewDeviceLine1.FoundRomCodes.Concat(NewDeviceLine2.FoundRomCodes);
			_foundRomCodes = new List<FoundRomCode>(foundRomCodes);
		}

		private void OnDataRefreshed(object sender, DataRefreshedEventArgs e)
		{
			try
			{
				// Do počítaúích attribútov vložte hodnotu z reg.
				switch (e.EventType)
				{
					case DataRefreshedType.ConfigData:
						{
							SWVersion = ConvUtils.VersionFormRegs(rd.SWVersion);
							HWVersion = ConvUtils.VersionFormRegs(rd.HWVersion);
							// Assigned to the field rather than LinesPower, so refreshing from the
							// registers neither writes them back nor raises another event.
							_linesPower = ConvUtils.NumToEnum<LinesPower>(rd.LinesPower);
						}
						break;

					case DataRefreshedType.VolatileData:
						break;
				}

				// Refresh props podstrukt reg.
				_rS485.OnDataRefreshed(sender, e);
				_rS232.OnDataRefreshed(sender, e);
				USB.OnDataRefreshed(sender, e);
				NewDeviceLine1.OnDataRefreshed(sender, e);
				NewDeviceLine2.OnDataRefreshed(sender, e);

				// Refresh props kanálov reg.
				_channels.ForEach(ch => { ch.RefreshData(sender, e); });

				// Refresh props nájd. zar. reg.
				_foundRomCodes.ForEach(ch => { ch.RefreshData(sender, e); });

				// Raised last, after the ports, new-device lines, channels and found rom codes
				// have all been refreshed, so subscribers see the whole model updated.
				OnDataRefreshed(e);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>Invoke on the end of Deserialization to propagate data back to the OneWireGateway.</summary>
		/// <remarks>
		/// XmlSerializer nastavuje jednotlivé properties(explicitne aj prepoôítané)
		/// priamo cez setter, preto nie je event propagácia napúsaná do setterov,
		/// ale do Deserialization eventu.
		/// </remarks>
		private void OnDataRefreshedBackward(object sender, DataRefreshedEventArgs e)
		{
			if (e.EventType == DataRefreshedType.ConfigData)
			{
				// The versions are the only gateway-level values pushed back here; the port and
				// LinesPower setters already wrote their registers during deserialization.
				rd.SWVersion = ConvUtils.VersionToRegs(SWVersion);
				rd.HWVersion = ConvUtils.VersionToRegs(HWVersion);
				_channels.ForEach(ch => { ch.RefreshDataBackward(sender, e); });
			}
		}

		#endregion Private Methods
	}
}
