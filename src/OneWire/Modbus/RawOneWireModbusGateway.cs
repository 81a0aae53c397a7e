/*
 * Keeps local copies of the register areas of a one-wire Modbus gateway and moves them to and from
 * the device. The constructor builds per-channel lists for values, found ROM codes, error counters
 * and labels, plus one service-register block. Channel values and labels are treated as
 * configuration: they are loaded, saved and copied between gateways. A volatile refresh re-reads
 * the service registers, found ROM codes, error counters and channel values. A completed load or
 * refresh ends with a DataRefreshed event of the matching kind.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using Nortaza.Gateway.IO;
using System.Collections.Generic;
using System.Threading;

namespace Nortaza.Gateway.OneWire.Modbus
{
    internal sealed class RawOneWireModbusGateway : ModbusGateway, IRawOneWireModbusGateway
    {
        private readonly GatewayDataReader dataReader;

        public static RawOneWireModbusGateway Default
        {
            // Each access returns a new gateway on the null master rather than a shared one.
            get { return new RawOneWireModbusGateway(NullModbusMaster.Instance()); }
        }

        public RawOneWireModbusGateway(IModbusMaster modbusMaster) : base(modbusMaster)
        {
            dataReader = new GatewayDataReader(modbusMaster);
            InitData();
        }

        public IReadOnlyList<ChannelValues> ListChannelValues { get; private set; }
        public ServiceRegisters ServiceRegisters { get; private set; }
        public IReadOnlyList<FoundRomCodeData> ListFoundRomCode { get; private set; }
        public IReadOnlyList<ErrorCounter> ListErrorCounter { get; private set; }
        public IReadOnlyList<ChannelLabel> ListChannelLabel { get; private set; }

        public GatewayDataReader DataReader
        {
            get { return dataReader; }
        }

        public override void GetConfigFrom(IGateway gateway)
        {
            Nortaza.Gateway.EnOcean.Modbus.Utility.CheckTypeThrow(gateway, typeof(IRawOneWireModbusGateway), "gateway");
            var gw = (IRawOneWireModbusGateway) gateway;
            // Only channel values and labels are copied, the same areas that are loaded and saved
            // as configuration.
            Nortaza.Gateway.EnOcean.Modbus.Utility.CopyRegistersAllChannels(gw.ListChannelValues, ListChannelValues);
            Nortaza.Gateway.EnOcean.Modbus.Utility.CopyRegistersAllChannels(gw.ListChannelLabel, ListChannelLabel);
            OnDataRefreshed(DataRefreshedEventArgs.Config);
        }

        public override void RefreshVolatileData()
        {
            DataReader.UpdateGatewayData(this.ServiceRegisters);
            DataReader.UpdateDataAllChannels(ListFoundRomCode);
            DataReader.UpdateDataAllChannels(ListErrorCounter);
            DataReader.UpdateDataAllChannels(ListChannelValues);
            OnDataRefreshed(DataRefreshedEventArgs.Volatile);
        }

        protected override void LoadConfigImplementation(CancellationToken cancellationToken)
        {
            // Cancellation is checked between reads, so a cancelled load can stop part-way and
            // then raises no DataRefreshed event.
            if (cancellationToken.IsCancellationRequested) return;
            DataReader.UpdateGatewayData(this.ServiceRegisters);
            if (cancellationToken.IsCancellationRequested) return;
            DataReader.UpdateDataAllChannels(ListChannelValues);
            if (cancellationToken.IsCancellationRequested) return;
            DataReader.UpdateDataAllChannels(ListChannelLabel);
            OnDataRefreshed(DataRefreshedEventArgs.Config);
        }

        protected override void SaveConfigImplementation(CancellationToken cancellationToken)
        {
            var writer = new GatewayDataWriter(ModbusMaster);
            if (cancellationToken.IsCancellationRequested) return;
            // Values are written before labels, and cancellation is checked before each area.
            writer.WriteDataAllChannels(ListChannelValues, cancellationToken, true);
            if (cancellationToken.IsCancellationRequested) return;
            writer.WriteDataAllChannels(ListChannelLabel, cancellationToken, true);
        }

        protected override void SaveConfigImplementationFast(IGateway gateway, CancellationToken cancellationToken)
        {
            Nortaza.Gateway.EnOcean.Modbus.Utility.CheckTypeThrow(gateway, typeof(IRawOneWireModbusGateway), "gateway");
            var remoteGateway = (IRawOneWireModbusGateway) gateway;
            // The differences are taken against the local lists before GetConfigFrom overwrites
            // them with the remote configuration.
            var remoteChannelValues = Nortaza.Gateway.EnOcean.Modbus.Utility.GetDifferent(remoteGateway.ListChannelValues, ListChannelValues);
            var remoteChannelLabels = Nortaza.Gateway.EnOcean.Modbus.Utility.GetDifferent(remoteGateway.ListChannelLabel, ListChannelLabel);
            GetConfigFrom(gateway);

            var writer = new GatewayDataWriter(ModbusMaster);
            if (cancellationToken.IsCancellationRequested) return;
            // Only these difference lists are written, not the full configuration as in
            // SaveConfigImplementation.
            writer.WriteDataAllChannels(remoteChannelValues, cancellationToken, true);
            writer.WriteDataAllChannels(remoteChannelLabels, cancellationToken, true);
        }

        private void InitData()
        {
            // All lists share this gateway's Modbus master, so every data object talks to the same
            // device.
            var builder = new GatewayDataBuilder(ModbusMaster);
            ListChannelValues = builder.CreateDataAllChannels<ChannelValues>();
            ServiceRegisters = builder.CreateGatewayData<ServiceRegisters>();
            ListFoundRomCode = builder.CreateDataAllChannels<FoundRomCodeData>();
            ListErrorCounter = builder.CreateDataAllChannels<ErrorCounter>();
            ListChannelLabel = builder.CreateDataAllChannels<ChannelLabel>();
        }
    }
}
