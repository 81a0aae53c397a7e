/*
 * Reads gateway data from the device by pairing each data type with a Modbus read routine. The
 * routine is either a gateway-wide loader, a single-channel loader, or a loader that fetches every
 * channel at once. The Read methods create fresh objects through a GatewayDataBuilder bound to the
 * same master and then fill them; the Update methods refill existing objects in place. Raw
 * register arrays flow from the master into each object's FromRegisters. Labels use the fast read
 * variants.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;
using System;
using System.Collections.Generic;

namespace Nortaza.Gateway.OneWire.Modbus
{
    public class GatewayDataReader
    {
        public delegate ushort[] GatewayDataLoader(IModbusMaster modbusMaster);
        static readonly Dictionary<Type, GatewayDataLoader> _gatewayDataLoaders = new Dictionary<Type, GatewayDataLoader>
        {
            {typeof(ServiceRegisters), (modbusMaster) => modbusMaster.ReadServiceRegisters()},
        };
        public static Dictionary<Type, GatewayDataLoader> GatewayDataLoaders => _gatewayDataLoaders;

        public delegate ushort[] OneChannelLoader(IModbusMaster modbusMaster, int channel);
        static readonly Dictionary<Type, OneChannelLoader> _oneChannelLoaders = new Dictionary<Type, OneChannelLoader>
        {
            {typeof(ChannelValues), (modbusMaster, channel) => modbusMaster.ReadChannelValues(channel)},
            {typeof(FoundRomCodeData), (modbusMaster, channel) => modbusMaster.ReadChannelFoundRomCode(channel)},
            {typeof(ErrorCounter), (modbusMaster, channel) => modbusMaster.ReadChannelErrorCounter(channel)},
            {typeof(ChannelLabel), (modbusMaster, channel) => modbusMaster.ReadChannelLabelFast(channel) }
        };
        public static Dictionary<Type, OneChannelLoader> OneChannelLoaders => _oneChannelLoaders;

        public delegate ushort[] AllChannelsLoader(IModbusMaster modbusMaster);
        static readonly Dictionary<Type, AllChannelsLoader> _allChannelsLoaders = new Dictionary<Type, AllChannelsLoader>
        {
            {typeof(ChannelValues), (modbusMaster) => modbusMaster.ReadValues()},
            {typeof(FoundRomCodeData), (modbusMaster) => modbusMaster.ReadFoundRomCodes()},
            {typeof(ErrorCounter), (modbusMaster) => modbusMaster.ReadErrorCounters()},
            {typeof(ChannelLabel), (modbusMaster) => modbusMaster.ReadLabelsFast()}
        };
        public static Dictionary<Type, AllChannelsLoader> AllChannelsLoaders => _allChannelsLoaders;

        readonly IModbusMaster modbusMaster;
        readonly GatewayDataBuilder gatewayDataFactory;

        public GatewayDataReader(IModbusMaster modbusMaster)
        {
            this.modbusMaster = modbusMaster;
            gatewayDataFactory = new GatewayDataBuilder(modbusMaster);
        }

        public TData ReadGatewayData<TData>()
            where TData : GatewayData
        {
            var data = gatewayDataFactory.CreateGatewayData<TData>();
            UpdateGatewayData(data);
            return data;
        }

        public TData ReadDataOneChannel<TData>(int channel)
            where TData : ChannelData
        {
            var data = gatewayDataFactory.CreateChannelData<TData>(channel);
            UpdateDataOneChannel(data);
            return data;
        }

        public List<TData> ReadDataAllChannels<TData>()
            where TData : ChannelData
        {
            var list = gatewayDataFactory.CreateDataAllChannels<TData>();
            UpdateDataAllChannels(list);
            return list;
        }

        public void UpdateGatewayData<TData>(TData data)
            where TData : GatewayData
        {
            // The loader tables are exposed through public properties, so entries added at runtime
            // are found here; a type with no entry throws KeyNotFoundException.
            var regs = GatewayDataLoaders[typeof(TData)](modbusMaster);
            data.FromRegisters(regs);
        }

        public void UpdateDataOneChannel<TData>(TData data)
            where TData : ChannelData
        {
            // The channel to read comes from the object itself, so this refreshes whichever
            // channel the object was built for.
            var regs = OneChannelLoaders[typeof(TData)](modbusMaster, data.ChannelNumber);
            data.FromRegisters(regs);
        }

        public void UpdateDataAllChannels<TData>(IReadOnlyList<TData> list)
            where TData : ChannelData
        {
            var regs = AllChannelsLoaders[typeof(TData)](modbusMaster);

            var count = GatewayDataBuilder.ChannelCounts[typeof(TData)];
            // The bulk reply is split evenly by channel count: 40 registers for 4 channels give
            // slices of 10 at offsets 0, 10, 20 and 30. Any remainder left after integer division
            // is ignored.
            var len = regs.Length / count;
            int start = 0;
            for (int i = 0; i < count; i++)
            {
                // The list must hold at least count entries in channel order; slice i goes to list
                // index i whatever that object's own ChannelNumber is.
                list[i].FromRegisters(regs.GetRange(start, len));
                start += len;
            }
        }
    }
}
