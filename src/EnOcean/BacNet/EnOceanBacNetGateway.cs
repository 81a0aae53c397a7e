/*
 * Models an EnOcean-to-BACnet gateway as serializable data: device identity, bus settings with
 * default constants, and a table of 40 receive channels. A gateway class keeps this data in sync
 * with the device through an HID reader and writer built from the same device. Loading reads
 * identity, new-device data, settings and then channels, and checks for cancellation between
 * steps. Save methods write to the device first, copy into the in-memory Data only after that
 * succeeds, and then raise a refresh event. Telegrams the reader receives are raised again with
 * the gateway as sender.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Xml.Serialization;
using Nortaza.Gateway.EnOcean.Modbus;
using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway.EnOcean.BacNet
{
	[Serializable]
	public class GatewayID {
		/// <summary>
		/// The Version properties are marked XmlIgnore, so only these string forms, converted by
		/// ConvUtils, reach the XML.
		/// </summary>
		[XmlElement(ElementName = "swVersion")]
		public string SWVersionSer {
			get { return ConvUtils.VersionToStr(SWVersion); }
			set { SWVersion = ConvUtils.VersionFromStr(value); }
		}

		[XmlElement(ElementName = "hwVersion")]
		public string HWVersionSer {
			get { return ConvUtils.VersionToStr(HWVersion); }
			set { HWVersion = ConvUtils.VersionFromStr(value); }
		}

		[XmlIgnore]
		public Version SWVersion { get; set; } = Consts.InitVersion;

		[XmlIgnore]
		public Version HWVersion { get; set; } = Consts.InitVersion;

		[XmlElement(ElementName = "id")]
		public string DeviceID { get; set; } = Consts.InitString;
	}

	[Serializable]
	public class GatewaySettings
	{
		/// <summary>
		/// Differs from a plain new instance: MstpAddress is 1 instead of InitMstpAddr (0),
		/// OffsetId is 1000 and MaxMaster is 1, while MaxInfoFrames, Timeout and NumOfRetries stay
		/// 0.
		/// </summary>
		public static GatewaySettings GetDefaults()
		{
			return new GatewaySettings {
				BaudRate = BaudRate.BR9600,
				COVMode = COV.Off,
				MstpAddress = 1,
				OffsetId = 1000,
				MaxMaster = 1,
				Repeater = Repeater.Off
			};
		}

		[XmlElement(ElementName = "baudRate")]
		public BaudRate BaudRate { get; set; } = Consts.InitBaudRate;

		[XmlElement(ElementName = "covMode")]
		public COV COVMode { get; set; } = Consts.InitCOV;

		[XmlElement(ElementName = "mstpAddr")]
		public int MstpAddress { get; set; } = Consts.InitMstpAddr;

		[XmlElement(ElementName = "offsetId")]
		public uint OffsetId { get; set; }

		[XmlElement(ElementName = "maxMaster")]
		public int MaxMaster { get; set; }

		[XmlElement(ElementName = "maxInfoFrames")]
		public int MaxInfoFrames { get; set; }

		[XmlElement(ElementName = "timeout")]
		public int Timeout { get; set; }

		[XmlElement(ElementName = "numOfRetries")]
		public int NumOfRetries { get; set; }

		[XmlElement(ElementName = "location")]
		public string Location { get; set; } = Consts.InitString;

		[XmlElement(ElementName = "description")]
		public string Description { get; set; } = Consts.InitString;

		[XmlElement(ElementName = "repeater")]
		public Repeater Repeater { get; set; } = Consts.InitRepeater;

		/// <summary>
		/// The copy goes through GetConfigFrom, so a property that is added to the class but not
		/// copied there is lost in clones and in gateway config copies.
		/// </summary>
		public GatewaySettings Clone()
		{
			var clone = new GatewaySettings();
			clone.GetConfigFrom(this);
			return clone;
		}

		/// <summary>
		/// Overwrites every settings property in place; data must not be null.
		/// </summary>
		public void GetConfigFrom(GatewaySettings data)
		{
			BaudRate = data.BaudRate;
			COVMode = data.COVMode;
			MstpAddress = data.MstpAddress;
			OffsetId = data.OffsetId;
			MaxMaster = data.MaxMaster;
			MaxInfoFrames = data.MaxInfoFrames;
			Timeout = data.Timeout;
			NumOfRetries = data.NumOfRetries;
			Location = data.Location;
			Description = data.Description;
			Repeater = data.Repeater;
		}
	}

	/// <summary>
	/// ChannelOffset and RxChannelMax together give the valid receive channel numbers 1 through 40.
	/// </summary>
	public static class Consts {
		public static readonly BaudRate InitBaudRate = BaudRate.BR9600;
		public static readonly int InitChannelNumber = -1;
		public static readonly COV InitCOV = COV.Off;
		public static readonly Eep InitEep = Eep.Min;
		public static readonly ErrorCode InitStatus = ErrorCode.FreePosition;
		public static readonly EnOceanID InitSenderID = EnOceanID.Max;
		public static readonly Manufacturer InitManufacturer = Manufacturer.Unknown;
		public static readonly int InitMstpAddr = 0;
		public static readonly Repeater InitRepeater = Repeater.Off;
		public static readonly string InitString = string.Empty;
		public static readonly Version InitVersion = new Version();
		public static readonly int ChannelOffset = 1;
		public static readonly int RxChannelMax = 40;
	}

	[Serializable]
	public class EnOceanBacNetGatewayData
	{
		[XmlElement(ElementName = "gatewayID")]
		public GatewayID GatewayID { get; set; } = new GatewayID();

		[XmlIgnore]
		public NewDevice NewDevice { get; set; } = new NewDevice();

		[XmlElement(ElementName = "gatewaySettings")]
		public GatewaySettings GatewaySettings { get; set; } = new GatewaySettings();

		[XmlArray(ElementName = "RxChannels")]
		[XmlArrayItem(ElementName = "RxCh")]
		public RxChannel[] RxChannelsSer {
			// The getter returns a new array each time. The setter replaces the whole collection,
			// so after deserialization the count follows the XML and not the 40 built by the
			// constructor.
			get { var channels = new RxChannel[RxChannels.Count]; RxChannels.CopyTo(channels, 0); return channels; }
			set { RxChannels = new Collection<RxChannel>(new List<RxChannel>(value)); }
		}

		[XmlIgnore]
		public Collection<RxChannel> RxChannels { get; set; } = new Collection<RxChannel>();

		public EnOceanBacNetGatewayData()
		{
			// Builds channels numbered 1 to 40, so RxChannels[i] holds channel i + 1. Every lookup
			// by chNum - ChannelOffset depends on this layout.
			for (int p = Consts.ChannelOffset; p <= Consts.RxChannelMax; p++)
			{
				var rxCh = new RxChannel {ChannelNumber = p};
				RxChannels.Add(rxCh);
			}
		}
	}

	class EnOceanBacNetGateway : Gateway, IEnOceanBacNetGateway
	{
		private readonly IDevice device;
		private readonly GatewayDataReader reader;
		private readonly GatewayDataWriter writer;

		public EnOceanBacNetGatewayData Data { get; } = new EnOceanBacNetGatewayData();

		public EnOceanBacNetGateway(IDevice device) : base()
		{
			this.device = device;
			this.reader = GatewayDataReader.GetHidReader(device);
			// The handler changes only the sender and passes the reader's event args through
			// unchanged.
			this.reader.RxTelegramReceived += (s, e) => RxTelegramReceived?.Invoke(this, e);
			this.writer = GatewayDataWriter.GetHidWriter(device);
		}

		/// <summary>
		/// Replaces the Data built by the property initializer; the reader and writer are already
		/// set up by the chained constructor.
		/// </summary>
		public EnOceanBacNetGateway(IDevice device, EnOceanBacNetGatewayData configData) : this(device)
		{
			this.Data = configData;
		}

		public event EventHandler<RadioEventArgs> RxTelegramReceived;

		/// <summary>
		/// For example, chNum 5 maps to RxChannels[4]. The number is not checked here, so 0 or a
		/// value above 40 makes the Collection indexer throw ArgumentOutOfRangeException.
		/// </summary>
		public void ClearRxChannel(byte chNum)
		{
			RxChannel channel = Data.RxChannels[chNum - Consts.ChannelOffset];
			RxChannel emptyChannel = new RxChannel { ChannelNumber = chNum };

			// The device is cleared before the local channel. If Delete throws, the in-memory
			// channel keeps its old config and no event is raised.
			writer.Delete(emptyChannel);
			channel.GetConfigFrom(emptyChannel);
			OnDataRefreshed(DataRefreshedEventArgs.Config);
		}

		public override void GetConfigFrom(IGateway gateway)
		{
			Utility.CheckTypeThrow(gateway, typeof(IEnOceanBacNetGateway), nameof(gateway));

			EnOceanBacNetGatewayData otherData = ((IEnOceanBacNetGateway)gateway).Data;

			Data.GatewaySettings.GetConfigFrom(otherData.GatewaySettings);

			// Channels are paired by position. The result of MoveNext is not checked, so the other
			// gateway must hold at least as many channels as this one.
			var otherChannels = otherData.RxChannels.GetEnumerator();
			foreach (var channel in Data.RxChannels)
			{
				otherChannels.MoveNext();
				channel.GetConfigFrom(otherChannels.Current);
			}

			OnDataRefreshed(DataRefreshedEventArgs.Config);
		}

		public override void RefreshVolatileData()
		{
			// CancellationToken.None is passed, so a volatile refresh cannot be cancelled once it
			// has started.
			reader.RefreshWithBreakOnEvent(Data, CancellationToken.None);
			OnDataRefreshed(DataRefreshedEventArgs.Volatile);
		}

		public void SaveGatewaySettings(GatewaySettings gatewaySettings)
		{
			// If the write throws, Data keeps the previous settings and no refresh event is
			// raised.
			writer.Write(gatewaySettings); // throws AlarmException
			Data.GatewaySettings.GetConfigFrom(gatewaySettings);

			OnDataRefreshed(DataRefreshedEventArgs.Config);
		}

		public void SaveRxChannel(RxChannel channel)
		{
			SaveRxChannel(channel, channel.ChannelNumber);
		}

		/// <summary>
		/// chNum overrides the channel's own number, and a clone is written so the caller's object
		/// stays unchanged. For example, saving a channel numbered 3 with chNum 7 writes a copy
		/// numbered 7 and stores it in RxChannels[6].
		/// </summary>
		public void SaveRxChannel(RxChannel channel, int chNum)
		{
			Utility.CheckChannelNumberThrow(chNum, Consts.ChannelOffset, Consts.RxChannelMax);

			RxChannel rxChannel = Data.RxChannels[chNum - Consts.ChannelOffset];
			RxChannel newChannel = channel.Clone();
			newChannel.ChannelNumber = chNum;

			// exception can be thrown
			writer.Write(newChannel);
			rxChannel.GetConfigFrom(newChannel);
			OnDataRefreshed(DataRefreshedEventArgs.Config);
		}

		/// <summary>
		/// A cancellation returns early without raising the event, which can leave Data only partly
		/// refreshed.
		/// </summary>
		protected override void LoadConfigImplementation(CancellationToken cancellationToken)
		{
			if (cancellationToken.IsCancellationRequested) return;
			reader.Refresh(Data.GatewayID); // AlarmException could be thrown

			if (cancellationToken.IsCancellationRequested) return;
			reader.Refresh(Data.NewDevice); // AlarmException could be thrown

			if (cancellationToken.IsCancellationRequested) return;
			reader.Refresh(Data.GatewaySettings); // -"-

			if (cancellationToken.IsCancellationRequested) return;
			// CancellationToken.None is passed, so the channel read runs to the end once it has
			// started.
			reader.Refresh(Data.RxChannels, CancellationToken.None); // -"-

			OnDataRefreshed(DataRefreshedEventArgs.Config);
		}

		/// <summary>
		/// Writes only what Data already holds, so no refresh event is raised.
		/// </summary>
		protected override void SaveConfigImplementation(CancellationToken cancellationToken)
		{
			if (cancellationToken.IsCancellationRequested) return;
			writer.Write(Data.GatewaySettings); // throws AlarmException

			if (cancellationToken.IsCancellationRequested) return;
			writer.Write(Data.RxChannels, cancellationToken); // throws AlarmException
		}

		/// <summary>
		/// Writes the other gateway's settings in full but only the channels that differ. The
		/// difference is computed while Data still holds the old config. GetConfigFrom runs only
		/// when neither cancellation check returns early, so a cancelled save leaves Data
		/// unchanged.
		/// </summary>
		protected override void SaveConfigImplementationFast(IGateway gateway, CancellationToken cancellationToken)
		{
			Utility.CheckTypeThrow(gateway, typeof(IEnOceanBacNetGateway), nameof(gateway));

			EnOceanBacNetGatewayData otherData = ((IEnOceanBacNetGateway) gateway).Data;

			var diffRxChannels = Utility.GetDifferentConfig(otherData.RxChannels, Data.RxChannels);

			if (cancellationToken.IsCancellationRequested) return;
			writer.Write(otherData.GatewaySettings); // throws AlarmException

			if (cancellationToken.IsCancellationRequested) return;
			writer.Write(diffRxChannels, cancellationToken); // throws AlarmException

			GetConfigFrom(gateway);
		}
	}
}
