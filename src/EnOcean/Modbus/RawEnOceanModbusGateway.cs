using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;

namespace Nortaza.Gateway.EnOcean.Modbus
{
    internal sealed class RawEnOceanModbusGateway : ModbusGateway, IRawEnOceanModbusGateway
    {

        /// <summary>
        /// Compression provider that reads the flag from the cached EEP of an RxChannelID instead
        /// of querying the device, so raw-data parsing follows the EEP currently held in memory.
        /// </summary>
        private class RxChannelIDRorg : ICompressionInfoProvider
        {
            private readonly RxChannelID chId;
            public RxChannelIDRorg(RxChannelID rxChannelID)
            {
                chId = rxChannelID;
            }
            public bool IsCompressed
            {
                // Only the low byte of the first EEP register decides whether the channel's raw
                // data is compressed.
                get { return Utility.IsRawDataCompressed((byte)chId.Eep[0]); }
            }
        }

        /// <summary>
        /// Gets the default object.
        /// </summary>
        /// <value>
        /// A new default object.
        /// </value>
        public static RawEnOceanModbusGateway Default
        {
            // Each access builds a new instance on NullModbusMaster, so callers never share state
            // through this property.
            get { return new RawEnOceanModbusGateway(NullModbusMaster.Instance()); }
        }

        /// <summary>
        /// Evaluates the log time using the given Stopwatch value.
        /// </summary>
        /// <param name="queryTime">The query time.</param>
        /// <param name="stopwatch">The stopwatch.</param>
        /// <returns></returns>
        public static DateTime EvaluateLogTime(DateTime queryTime, ushort stopwatch)
        {
            // Stopwatch readings of 65000 and above are treated as overflowed; DateTime.MinValue
            // then marks the log time as unknown.
            if (stopwatch >= 65000) // overflow
                return DateTime.MinValue;
            // The stopwatch counts back from the query in 10 ms steps: a reading of 250 gives
            // queryTime minus 2.5 s. The ushort is widened to int before negation, so the largest
            // accepted reading, 64999, gives 649.99 s.
            return queryTime.AddMilliseconds(-stopwatch * 10);
        }

        private readonly GatewayDataReader dataReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="RawEnOceanModbusGateway"/> class.
        /// </summary>
        /// <param name="modbusMaster">The modbus master.</param>
        public RawEnOceanModbusGateway(IModbusMaster modbusMaster)
            : base(modbusMaster)
        {
            dataReader = new GatewayDataReader(modbusMaster);

            InitData();
        }

        /// <summary>
        /// Gets the receiving channel list of values.
        /// </summary>
        /// <value>
        /// The receiving channel list of values.
        /// </value>
        public IReadOnlyList<RxChannelValues> RxChannelListValues { get; private set; }

        /// <summary>
        /// Gets the receiving channel list of identifiers.
        /// </summary>
        /// <value>
        /// The receiving channel list of identifiers.
        /// </value>
        public IReadOnlyList<RxChannelID> RxChannelListID { get; private set; }

        /// <summary>
        /// Gets the receiving telegram queue.
        /// </summary>
        /// <value>
        /// The receiving telegram queue.
        /// </value>
        public RxTelegramQueue RxTelegramQueue { get; private set; }

        /// <summary>
        /// Gets the receiving channels iterator.
        /// </summary>
        /// <value>
        /// The receiving channels iterator.
        /// </value>
        public RxChannelsIterator RxChannelsIterator { get; private set; }

        /// <summary>
        /// Gets the transmitting telegram queue.
        /// </summary>
        /// <value>
        /// The transmitting telegram queue.
        /// </value>
        public TxTelegramQueue TxTelegramQueue { get; private set; }

        /// <summary>
        /// Gets the service registers.
        /// </summary>
        /// <value>
        /// The service registers.
        /// </value>
        public ServiceRegisters ServiceRegisters { get; private set; }

        /// <summary>
        /// Gets the receiving channel list of raw data.
        /// </summary>
        /// <value>
        /// The receiving channel list of raw data.
        /// </value>
        public IReadOnlyList<RxChannelRawData> RxChannelListRawData { get; private set; }

        /// <summary>
        /// Gets the receiving channel list of Pressac switches data.
        /// </summary>
        /// <remarks>Pressac switches send a binary encoded bit array in addition to the
        /// raw binary encoded 4BS data. Only switches and sensors that use Rorg=0xD2 (= VLD)
        /// are supported. </remarks>
        /// <value>
        /// The receiving channel list of Pressac switches data.
        /// </value>
        public IReadOnlyList<RxChannelPressac> RxChannelListPressac { get; private set; }

        /// <summary>
        /// Gets the transmitting channel list of identifiers.
        /// </summary>
        /// <value>
        /// The transmitting channel list of identifiers.
        /// </value>
        public IReadOnlyList<TxChannelID> TxChannelListID { get; private set; }

        /// <summary>
        /// Gets the receiving channel list of labels.
        /// </summary>
        /// <value>
        /// The channel list of labels.
        /// </value>
        public IReadOnlyList<RxChannelLabel> RxChannelListLabel { get; private set; }

        /// <summary>
        /// Gets the transmitting channel list of labels.
        /// </summary>
        /// <value>
        /// The channel list of labels.
        /// </value>
        public IReadOnlyList<TxChannelLabel> TxChannelListLabel { get; private set; }
        
        /// <summary>
        /// Occurs when gateway log has been read with this instance.
        /// </summary>
        public event LogReadEventHandler LogRead;

        /// <summary>Gets the object of type <see cref="T:Nortaza.Gateway.EnOcean.Modbus.GatewayDataReader"/> that should be used to read dependent data.</summary>
        /// <value>The gateway data reader.</value>
        public GatewayDataReader DataReader
        {
            get { return dataReader; }
        }

        /// <summary>Gets the configuration from the object of type <see cref="M:Nortaza.Gateway.EnOcean.IGateway.GetConfigFrom(IGateway)" />.</summary>
        /// <param name="gateway">The gateway.</param>
        /// <exception cref="T:System.ArgumentException">Thrown when the input is not of expected type.</exception>
        public override void GetConfigFrom(IGateway gateway)
        {
            // Only IDs and labels are copied; values, raw data, queues and service registers keep
            // their current contents.
            Utility.CheckTypeThrow(gateway, typeof(IRawEnOceanModbusGateway), "gateway");
            var source = (IRawEnOceanModbusGateway)gateway;

            Utility.CopyRegistersAllChannels(source.RxChannelListID, RxChannelListID);
            Utility.CopyRegistersAllChannels(source.TxChannelListID, TxChannelListID);
            Utility.CopyRegistersAllChannels(source.RxChannelListLabel, RxChannelListLabel);
            Utility.CopyRegistersAllChannels(source.TxChannelListLabel, TxChannelListLabel);

            OnDataRefreshed(DataRefreshedEventArgs.Config);
        }

        /// <summary>
        /// Refreshes the specified part of the gateway data that is volatile, i.e., likely to change with gateway usage.
        /// </summary>
        public override void RefreshVolatileData()
        {
            // One args object is reused across passes, so a handler that sets ReadAgain must clear
            // it again to end the loop.
            var args = new LogReadEventArgs();
            do
            {
                // Each queue gets its own timestamp taken just before its read, so its stopwatch
                // is subtracted from the moment that queue was fetched.
                DateTime now = DateTime.Now;
                DataReader.UpdateGatewayData(RxTelegramQueue);
                args.RxLogTime = EvaluateLogTime(now, RxTelegramQueue.QStopwatch);

                now = DateTime.Now;
                DataReader.UpdateGatewayData(TxTelegramQueue);
                args.TxLogTime = EvaluateLogTime(now, TxTelegramQueue.QStopwatch);

                DataReader.UpdateGatewayData(ServiceRegisters);
                // Handlers see the queues and service registers from this pass; channel values and
                // raw data are not refreshed yet.
                LogRead?.Invoke(this, args);
                OnDataRefreshed(DataRefreshedEventArgs.Volatile);
            }
            while (args.ReadAgain);

            // Channel values and raw data are read only once, after the log loop ends, and then
            // raise one more Volatile refresh.
            DataReader.UpdateDataAllChannels(RxChannelListValues);
            DataReader.UpdateDataAllChannels(RxChannelListRawData);
            OnDataRefreshed(DataRefreshedEventArgs.Volatile);
        }

        protected override void LoadConfigImplementation(CancellationToken cancellationToken)
        {
            // Cancellation is checked between blocks; a cancelled load keeps the blocks already
            // read and raises no Config refresh.
            if (cancellationToken.IsCancellationRequested)
                return;
            DataReader.UpdateGatewayData(ServiceRegisters);

            if (cancellationToken.IsCancellationRequested)
                return;
            DataReader.UpdateDataAllChannels(RxChannelListID);

            if (cancellationToken.IsCancellationRequested)
                return;
            DataReader.UpdateDataAllChannels(TxChannelListID);

            if (cancellationToken.IsCancellationRequested)
                return;
            DataReader.UpdateDataAllChannels(RxChannelListLabel);

            if (cancellationToken.IsCancellationRequested)
                return;
            DataReader.UpdateDataAllChannels(TxChannelListLabel);

            OnDataRefreshed(DataRefreshedEventArgs.Config);
        }

        protected override void SaveConfigImplementation(CancellationToken cancellationToken)
        {
            // IDs are written before labels; service registers are never written back here.
            var gwWriter = new GatewayDataWriter(ModbusMaster);

            if (cancellationToken.IsCancellationRequested)
                return;
            gwWriter.WriteDataAllChannels(RxChannelListID, cancellationToken, true);

            if (cancellationToken.IsCancellationRequested)
                return;
            gwWriter.WriteDataAllChannels(TxChannelListID, cancellationToken, true);

            if (cancellationToken.IsCancellationRequested)
                return;
            gwWriter.WriteDataAllChannels(RxChannelListLabel, cancellationToken, true);

            if (cancellationToken.IsCancellationRequested)
                return;
            gwWriter.WriteDataAllChannels(TxChannelListLabel, cancellationToken, true);
        }

        protected override void SaveConfigImplementationFast(IGateway gateway, CancellationToken cancellationToken)
        {
            Utility.CheckTypeThrow(gateway, typeof(IRawEnOceanModbusGateway), "gateway");
            var target = (IRawEnOceanModbusGateway)gateway;

            // Differences must be taken before GetConfigFrom copies the target into this instance,
            // since afterwards both sides would match.
            var changedRxIDs = Utility.GetDifferent(target.RxChannelListID, RxChannelListID);
            var changedTxIDs = Utility.GetDifferent(target.TxChannelListID, TxChannelListID);
            var changedRxLabels = Utility.GetDifferent(target.RxChannelListLabel, RxChannelListLabel);
            var changedTxLabels = Utility.GetDifferent(target.TxChannelListLabel, TxChannelListLabel);

            // This instance takes the target's configuration before any write, so a cancellation
            // below leaves it holding values the device has not received.
            GetConfigFrom(gateway);

            var gwWriter = new GatewayDataWriter(ModbusMaster);

            if (cancellationToken.IsCancellationRequested)
                return;
            gwWriter.WriteDataAllChannels(changedRxIDs, cancellationToken, true);

            if (cancellationToken.IsCancellationRequested)
                return;
            gwWriter.WriteDataAllChannels(changedTxIDs, cancellationToken, true);

            if (cancellationToken.IsCancellationRequested)
                return;
            gwWriter.WriteDataAllChannels(changedRxLabels, cancellationToken, true);

            if (cancellationToken.IsCancellationRequested)
                return;
            gwWriter.WriteDataAllChannels(changedTxLabels, cancellationToken, true);
        }

        private void InitData()
        {
            var builder = new GatewayDataBuilder(ModbusMaster);

            RxChannelListValues = builder.CreateDataAllChannels<RxChannelValues>();
            RxChannelListID = builder.CreateDataAllChannels<RxChannelID>();
            RxTelegramQueue = builder.CreateGatewayData<RxTelegramQueue>();
            RxChannelsIterator = builder.CreateGatewayData<RxChannelsIterator>();
            TxTelegramQueue = builder.CreateGatewayData<TxTelegramQueue>();
            ServiceRegisters = builder.CreateGatewayData<ServiceRegisters>();
            RxChannelListRawData = builder.CreateDataAllChannels<RxChannelRawData>();
            RxChannelListPressac = builder.CreateDataAllChannels<RxChannelPressac>();
            TxChannelListID = builder.CreateDataAllChannels<TxChannelID>();
            RxChannelListLabel = builder.CreateDataAllChannels<RxChannelLabel>();
            TxChannelListLabel = builder.CreateDataAllChannels<TxChannelLabel>();

            // Replaces each raw channel's device-querying provider with one backed by the cached
            // RxChannelID of the same number. RxChannelListID must already exist and hold an entry
            // for every raw channel number, or the indexer throws.
            foreach (var ch in RxChannelListRawData)
            {
                ch.CompressionInfoProvider = new RxChannelIDRorg(RxChannelListID[ch.ChannelNumber]);
            }
        }

    }
}
