/*
 * Creates unread gateway-wide and per-channel data objects through type-keyed constructor tables,
 * binding each to one Modbus master. ChannelCounts holds the number of channels for each channel
 * type, and GatewayDataReader also uses it to split bulk reads. A type missing from a table throws
 * KeyNotFoundException, and a null master is replaced with NullModbusMaster.Instance(). Default,
 * built on the null master, serves callers that only need register layouts, such as
 * GatewayDataWriter when it rebinds data to another channel.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using Nortaza.Gateway.IO;
using System;
using System.Collections.Generic;

namespace Nortaza.Gateway.OneWire.Modbus
{
    public class GatewayDataBuilder
    {
        delegate GatewayData GatewayDataConstructor(IModbusMaster modbusMaster);
        static readonly Dictionary<Type, GatewayDataConstructor> _gatewayDataConstructors = new Dictionary<Type, GatewayDataConstructor>
        {
            {typeof(ServiceRegisters), (modbusMaster) => new ServiceRegisters(modbusMaster) }
        };
        static Dictionary<Type, GatewayDataConstructor> GatewayDataConstructors => _gatewayDataConstructors;

        delegate ChannelData ChannelDataConstructor(IModbusMaster modbusMaster, int channelNumber);
        static readonly Dictionary<Type, ChannelDataConstructor> _channelDataConstructors = new Dictionary<Type, ChannelDataConstructor>
        {
            {typeof(ChannelValues), (modbusMaster, channel) => new ChannelValues(modbusMaster, channel) },
            {typeof(FoundRomCodeData), (modbusMaster, channel) => new FoundRomCodeData(channel) },
            {typeof(ErrorCounter), (modbusMaster, channel) => new ErrorCounter(modbusMaster, channel) },
            {typeof(ChannelLabel), (modbusMaster, channel) => new ChannelLabel(modbusMaster, channel) }
        };
        static Dictionary<Type, ChannelDataConstructor> ChannelDataConstructors => _channelDataConstructors;

        /// <summary>
        /// Every channel type shares GatewayMap.ChannelsNumber. A type added to the constructor
        /// table also needs an entry here, or CreateChannelData throws before constructing
        /// anything.
        /// </summary>
        static readonly Dictionary<Type, int> _channelCounts = new Dictionary<Type, int>
        {
            {typeof(ChannelValues), GatewayMap.ChannelsNumber },
            {typeof(FoundRomCodeData), GatewayMap.ChannelsNumber },
            {typeof(ErrorCounter), GatewayMap.ChannelsNumber },
            {typeof(ChannelLabel), GatewayMap.ChannelsNumber }
        };
        public static Dictionary<Type, int> ChannelCounts => _channelCounts;

        public static GatewayDataBuilder Default { get; } = new GatewayDataBuilder(NullModbusMaster.Instance());

        IModbusMaster modbusMaster;
        public IModbusMaster ModbusMaster => modbusMaster;

        public GatewayDataBuilder(IModbusMaster modbusMaster)
        {
            this.modbusMaster = modbusMaster;
            if (ModbusMaster == null) this.modbusMaster = NullModbusMaster.Instance();
        }

        public TData CreateGatewayData<TData>()
            where TData : GatewayData
        {
            return (TData)GatewayDataConstructors[typeof(TData)](modbusMaster);
        }

        public TData CreateChannelData<TData>(int channelNumber = 0)
            where TData : ChannelData
        {
            var chCount = ChannelCounts[typeof(TData)];
            // Accepts 0 through count minus one; if the count were 4, channel 4 would be rejected
            // even though the message names 4 as the upper bound.
            if (channelNumber < 0 || channelNumber >= chCount)
            {
                throw new ArgumentException($"Channel must be a number between 0 and {chCount}.", nameof(channelNumber));
            }
            return (TData)ChannelDataConstructors[typeof(TData)](modbusMaster, channelNumber);
        }

        /// <summary>
        /// Builds one object per channel in channel order, so list index i is channel i, which
        /// UpdateDataAllChannels relies on when it slices a bulk read.
        /// </summary>
        public List<TData> CreateDataAllChannels<TData>()
            where TData : ChannelData
        {
            var chCount = ChannelCounts[typeof(TData)];
            var list = new List<TData>(chCount);
            for (int i = 0; i < chCount; i++)
            {
                var element = CreateChannelData<TData>(i);
                list.Add(element);
            }
            return list;
        }
    }
}
