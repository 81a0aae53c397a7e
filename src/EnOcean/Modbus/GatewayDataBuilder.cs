/*
 * Creates gateway and channel data objects by looking up a factory delegate for the requested type
 * in static tables and passing it the builder's Modbus master. Channel types also have a count
 * table that bounds the accepted channel numbers. A type listed as a channel factory needs a count
 * entry too, because the count is read before the factory. A builder made without a master,
 * including Default, hands out a NullModbusMaster instead of null.
 */
using Nortaza.Gateway.IO;
using System;
using System.Collections.Generic;


namespace Nortaza.Gateway.EnOcean.Modbus
{
    public class GatewayDataBuilder
    {
        private delegate GatewayData GatewayDataConstructor(IModbusMaster modbusMaster);
        private delegate ChannelData ChannelDataConstructor(IModbusMaster modbusMaster, int channelNumber);

        /// <summary>
        /// Factories for single-instance data; some of them ignore the master argument.
        /// </summary>
        private static readonly Dictionary<Type, GatewayDataConstructor> _gatewayDataConstructors
            = new Dictionary<Type, GatewayDataConstructor>
            {
                { typeof(RxTelegramQueue), modbusMaster => new RxTelegramQueue() },
                { typeof(RxChannelsIterator), modbusMaster => new RxChannelsIterator() },

                { typeof(TxTelegramQueue), modbusMaster => new TxTelegramQueue() },

                { typeof(ServiceRegisters), modbusMaster => new ServiceRegisters(modbusMaster) },
            };
        private static readonly Dictionary<Type, ChannelDataConstructor> _channelDataConstructors
            = new Dictionary<Type, ChannelDataConstructor>
            {
                { typeof(RxChannelValues), (modbusMaster, channel) => new RxChannelValues(channel) },
                { typeof(RxChannelID), (modbusMaster, channel) => new RxChannelID(modbusMaster, channel) },
                { typeof(RxChannelRawData), (modbusMaster, channel) => new RxChannelRawData(modbusMaster, channel) },
                { typeof(RxChannelPressac), (modbusMaster, channel) => new RxChannelPressac(channel) },

                { typeof(TxChannelID), (modbusMaster, channel) => new TxChannelID(modbusMaster, channel) },
                { typeof(RxChannelLabel), (modbusMaster, channel) => new RxChannelLabel(modbusMaster, channel) },
                { typeof(TxChannelLabel), (modbusMaster, channel) => new TxChannelLabel(modbusMaster, channel) },
            };
        /// <summary>
        /// Number of valid channels per channel data type: Rx types use the Rx channel count and Tx
        /// types use the Tx count.
        /// </summary>
        private static readonly Dictionary<Type, int> _channelCounts
            = new Dictionary<Type, int>
            {
                { typeof(RxChannelValues), GatewayMap.RxChannelsNumber },
                { typeof(RxChannelID), GatewayMap.RxChannelsNumber },
                { typeof(RxChannelRawData), GatewayMap.RxChannelsNumber },
                { typeof(RxChannelPressac), GatewayMap.RxChannelsNumber },

                { typeof(TxChannelID), GatewayMap.TxChannelsNumber },
                { typeof(RxChannelLabel), GatewayMap.RxChannelsNumber },
                { typeof(TxChannelLabel), GatewayMap.TxChannelsNumber },
            };

        private static Dictionary<Type, GatewayDataConstructor> GatewayDataConstructors => _gatewayDataConstructors;
        private static Dictionary<Type, ChannelDataConstructor> ChannelDataConstructors => _channelDataConstructors;
        public static Dictionary<Type, int> ChannelCounts => _channelCounts;

        public static GatewayDataBuilder Default { get; } = new GatewayDataBuilder();

        private readonly IModbusMaster modbusMaster;

        public GatewayDataBuilder(IModbusMaster modbusMaster = null)
        {
            this.modbusMaster = modbusMaster;

            // Replacing null here means the factories always receive a master.
            if(this.modbusMaster == null)
            {
                this.modbusMaster = NullModbusMaster.Instance();   
            }
        }

        public TData CreateGatewayData<TData>() where TData : GatewayData
        {
            // A type with no entry makes the dictionary indexer throw KeyNotFoundException.
            return (TData)GatewayDataConstructors[typeof(TData)](modbusMaster);
        }

        public TData CreateChannelData<TData>(int channelNumber = 0) where TData : ChannelData
        {
            int maxChannels = ChannelCounts[typeof(TData)];
            // Valid channel numbers run from 0 to one less than the count, so with a count of 8,
            // channel 8 throws.
            if((channelNumber < 0) || (channelNumber >= maxChannels))
            {
                throw new ArgumentException($"Channel must be a number between 0 and {maxChannels}.", nameof(channelNumber));
            }

            return (TData)ChannelDataConstructors[typeof(TData)](modbusMaster, channelNumber);
        }

        public List<TData> CreateDataAllChannels<TData>() where TData : ChannelData
        {
            int maxChannels = ChannelCounts[typeof(TData)];
            var channelDataList = new List<TData>(maxChannels);

            // Builds one object per channel in ascending order, so list index i holds channel i.
            for(int i = 0; i < maxChannels; ++i)
            {
                var data = CreateChannelData<TData>(i);
                channelDataList.Add(data);
            }

            return channelDataList;
        }
    }
}
