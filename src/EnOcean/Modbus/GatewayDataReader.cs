/*
 * Reads gateway data objects from a Modbus master by looking up, per data type, a delegate that
 * fetches that type's registers. Three static tables map a type to a loader for gateway-wide data,
 * for one channel, or for every channel at once. Each Read method first asks the
 * GatewayDataBuilder for an empty object or list, then hands it to the matching Update method,
 * which fetches registers and fills the object through FromRegisters. The Update methods can also
 * be called on their own to refresh objects already built.
 */
using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;
using Nortaza.Gateway;
using System;
using System.Collections.Generic;

namespace Nortaza.Gateway.EnOcean.Modbus
{
    public class GatewayDataReader
    {
        /// <summary>
        /// The three delegate shapes differ only in scope: gateway-wide and all-channel loaders
        /// need just the master, while a one-channel loader also takes the channel number.
        /// </summary>
        public delegate ushort[] AllChannelsLoader(IModbusMaster modbusMaster);
        public delegate ushort[] GatewayDataLoader(IModbusMaster modbusMaster);
        public delegate ushort[] OneChannelLoader(IModbusMaster modbusMaster, int channel);

        private readonly IModbusMaster modbusMaster;
        private readonly GatewayDataBuilder gatewayDataFactory;

        /// <summary>
        /// The tables are static and these getters return the live dictionaries, so adding an entry
        /// registers a loader for every reader in the process.
        /// </summary>
        public static Dictionary<Type, GatewayDataLoader> GatewayDataLoaders
        {
            get { return _gatewayDataLoaders; }
        }

        public static Dictionary<Type, OneChannelLoader> OneChannelLoaders
        {
            get { return _oneChannelLoaders; }
        }

        public static Dictionary<Type, AllChannelsLoader> AllChannelsLoaders
        {
            get { return _allChannelsLoaders; }
        }


        private static readonly Dictionary<Type, GatewayDataLoader> _gatewayDataLoaders =
            new Dictionary<Type, GatewayDataLoader>
            {
                {
                    typeof (RxTelegramQueue),
                    (modbusMaster) => modbusMaster.ReadTelegramLogRx()
                },
                {
                    typeof (RxChannelsIterator),
                    (modbusMaster) => modbusMaster.ReadRxChannelsIterator() //949, 11
                },
                {
                    typeof (TxTelegramQueue),
                    (modbusMaster) => modbusMaster.ReadTelegramLogTx()
                },
                {
                    typeof (ServiceRegisters),
                    (modbusMaster) => modbusMaster.ReadServiceRegisters()
                }
            };

        /// <summary>
        /// RxChannelLabel and TxChannelLabel use the Fast label reads, here and in the all-channels
        /// table.
        /// </summary>
        private static readonly Dictionary<Type, OneChannelLoader> _oneChannelLoaders =
            new Dictionary<Type, OneChannelLoader>
            {
                {
                    typeof (RxChannelValues),
                    (modbusMaster, channel) => modbusMaster.ReadRxChannelValues(channel)
                },
                {
                    typeof (RxChannelID),
                    (modbusMaster, channel) => modbusMaster.ReadRxChannelID(channel)
                },
                {
                    typeof (RxChannelRawData),
                    (modbusMaster, channel) => modbusMaster.ReadRxChannelRawData(channel)
                },
                {
                    typeof (RxChannelPressac),
                    (modbusMaster, channel) => modbusMaster.ReadRxChannelPressacData(channel)
                },
                {
                    typeof (TxChannelID),
                    (modbusMaster, channel) => modbusMaster.ReadTxChannelID(channel)
                },
                {
                    typeof (RxChannelLabel),
                    (modbusMaster, channel) => modbusMaster.ReadRxChannelLabelFast(channel)
                },
                {
                    typeof (TxChannelLabel),
                    (modbusMaster, channel) => modbusMaster.ReadTxChannelLabelFast(channel)
                }
            };

        /// <summary>
        /// Each type here also needs an entry in GatewayDataBuilder.ChannelCounts, because
        /// UpdateDataAllChannels divides the returned block by that count.
        /// </summary>
        private static readonly Dictionary<Type, AllChannelsLoader> _allChannelsLoaders =
            new Dictionary<Type, AllChannelsLoader>
            {
                {
                    typeof (RxChannelValues),
                    modbusMaster => modbusMaster.ReadRxValues()
                },
                {
                    typeof (RxChannelID),
                    modbusMaster => modbusMaster.ReadRxID()
                },
                {
                    typeof (RxChannelRawData),
                    modbusMaster => modbusMaster.ReadRxRawData()
                },
                {
                    typeof (RxChannelPressac),
                    modbusMaster => modbusMaster.ReadRxPressacData()
                },
                {
                    typeof (TxChannelID),
                    modbusMaster => modbusMaster.ReadTxID()
                },
                {
                    typeof (RxChannelLabel),
                    modbusMaster => modbusMaster.ReadRxLabelsFast()
                },
                {
                    typeof (TxChannelLabel),
                    modbusMaster => modbusMaster.ReadTxLabelsFast()
                }
            };

        public GatewayDataReader(IModbusMaster modbusMaster)
        {
            this.modbusMaster = modbusMaster;
            this.gatewayDataFactory = new GatewayDataBuilder(modbusMaster);
        }


        public TData ReadGatewayData<TData>()
            where TData : GatewayData
        {
            // Creation and loading are separate steps, so if the register read throws, the created
            // object is never returned.
            var data = this.gatewayDataFactory.CreateGatewayData<TData>();
            this.UpdateGatewayData(data);

            return data;
        }

        public TData ReadDataOneChannel<TData>(int channel)
            where TData : ChannelData
        {
            var data = this.gatewayDataFactory.CreateChannelData<TData>(channel);
            this.UpdateDataOneChannel(data);

            return data;
        }

        public List<TData> ReadDataAllChannels<TData>()
            where TData : ChannelData
        {
            var list = this.gatewayDataFactory.CreateDataAllChannels<TData>();
            this.UpdateDataAllChannels(list);

            return list;
        }

        public void UpdateGatewayData<TData>(TData data)
            where TData : GatewayData
        {
            // The Dictionary indexer throws KeyNotFoundException when TData has no loader; the key
            // is the generic type argument, so an object passed as its base type looks up the base
            // type's entry.
            var loader = GatewayDataLoaders[typeof(TData)];
            ushort[] regs = loader(modbusMaster);
            data.FromRegisters(regs);
        }

        public void UpdateDataOneChannel<TData>(TData data)
            where TData : ChannelData
        {
            var loader = OneChannelLoaders[typeof(TData)];
            // The channel comes from the object itself, so it must already carry the right
            // ChannelNumber.
            ushort[] regs = loader(modbusMaster, data.ChannelNumber);
            data.FromRegisters(regs);
        }

        public void UpdateDataAllChannels<TData>(IReadOnlyList<TData> list)
            where TData : ChannelData
        {
            var loader = AllChannelsLoaders[typeof(TData)];
            ushort[] regs = loader(modbusMaster);

            // The block is split evenly: for example 320 registers over 32 channels gives 10 per
            // channel, and integer division drops any leftover registers.
            int numberOfChannels = GatewayDataBuilder.ChannelCounts[typeof(TData)];
            int oneChRegs = regs.Length / numberOfChannels;

            int offset = 0;
            // The channel number is also the list index, so the list must hold at least
            // numberOfChannels items in channel order or the indexer throws.
            for (int chNumber = 0; chNumber < numberOfChannels; chNumber++)
            {
                // Each slice starts where the previous one ended, at offsets 0, 10, 20 and so on
                // in the example above.
                var chRegs = regs.GetRange(offset, oneChRegs);
                list[chNumber].FromRegisters(chRegs);

                offset += oneChRegs;
            }

        }


    }
}
