namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    using System;
    using System.Xml.Serialization;

    /// <summary>Represents a transceiver.</summary>
    [Serializable]
    public class Transceiver
    {
        /// <summary>
        /// Parameterless construction, used by XML deserialization, still gets a register source
        /// from the default builder; the other constructor replaces it.
        /// </summary>
        private readonly ServiceRegisters rd = GatewayDataBuilder.Default.CreateGatewayData<ServiceRegisters>();

        /// <summary>Gets or sets transceiver ID.</summary>
        [XmlElement("id")]
        public EnOceanID ID { get; set; } = new EnOceanID();

        /// <summary>Gets or sets application version.</summary>
        [XmlElement("app")]
        public ushort App { get; set; }

        /// <summary>Gets or sets API version.</summary>
        [XmlElement("api")]
        public ushort Api { get; set; }

        /// <summary>Initializes a new instance of the <see cref="Transceiver"/> class.</summary>
        public Transceiver()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="Transceiver"/> class.</summary>
        /// <param name="rawData">Interface to the gateway.</param>
        public Transceiver(IRawEnOceanModbusGateway rawData)
        {
            // rawData is dereferenced here, so it must not be null.
            this.rd = rawData.ServiceRegisters;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"ID = {this.ID}; App = {this.App}; Api = {this.Api}";
        }

        internal void OnDataRefreshed(object sender, DataRefreshedEventArgs e)
        {
            // Only configuration refreshes touch the transceiver fields; any other event type
            // leaves them unchanged.
            if (e.EventType != DataRefreshedType.ConfigData)
            {
                return;
            }

            this.ID = new EnOceanID(this.rd.TransceiverID);
            this.App = this.rd.TransceiverApp;
            this.Api = this.rd.TransceiverApi;
        }

        internal void OnDataRefreshedBackward(object sender, DataRefreshedEventArgs e)
        {
            if (e.EventType != DataRefreshedType.ConfigData)
            {
                return;
            }

            // This is the reverse direction: the current properties are pushed into the service
            // registers, so whatever ID, App and Api hold at this moment is written back.
            this.rd.TransceiverID = this.ID.ToRegisters();
            this.rd.TransceiverApp = this.App;
            this.rd.TransceiverApi = this.Api;
        }
    }
}
