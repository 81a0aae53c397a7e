/*
 * Holds the gateway transceiver's ID and its app and API numbers, serialized as id, app and api
 * elements, and keeps them in step with a ServiceRegisters block. OnDataRefreshed copies the
 * registers into the properties, and OnDataRefreshedBackward writes the properties back. Both act
 * only on GatewayRead events.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Nortaza.Gateway.EnOcean.Modbus.DataInterpretation
{
	[Serializable]
	public class Transceiver
	{
		[XmlElement("id")]
		public EnOceanID ID { get; set; } = new EnOceanID();

		[XmlElement("app")]
		public ushort App { get; set; }

		[XmlElement("api")]
		public ushort Api { get; set; }

		/// <summary>
		/// The field initializer runs for both constructors, so the builder is called even when the
		/// rawData constructor then swaps in the gateway's own registers.
		/// </summary>
		private readonly ServiceRegisters rd = GatewayDataBuilder.Default.CreateGatewayData<ServiceRegisters>();

		public Transceiver()
		{
		}

		public Transceiver(IRawEnOceanModbusGateway rawData)
		{
			this.rd = rawData.ServiceRegisters;
		}

		public override bool Equals(object obj)
		{
			// Equality stays by reference, so two transceivers with the same ID are still
			// different objects.
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return $"ID = {ID}; App = {App}; Api = {Api}";
		}

		internal void OnDataRefreshed(object sender, DataRefreshedEventArgs e)
		{
			switch (e.EventType)
			{
				case DataRefreshedType.GatewayRead:
					{
						// The register array is decoded as EnOceanID does: one byte per register,
						// ID0 first.
						this.ID = new EnOceanID(rd.TransceiverID);
						this.App = rd.TransceiverApp;
						this.Api = rd.TransceiverApi;
						break;
					}
				default:
					break;
			}
		}

		internal void OnDataRefreshedBackward(object sender, DataRefreshedEventArgs e)
		{
			switch (e.EventType)
			{
				case DataRefreshedType.GatewayRead:
					{
						rd.TransceiverID = this.ID.ToRegisters();
						rd.TransceiverApp = this.App;
						rd.TransceiverApi = this.Api;
						break;
					}
				default:
					break;
			}
		}
	}
}
