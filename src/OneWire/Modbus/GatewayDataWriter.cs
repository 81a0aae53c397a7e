/*
 * Writes channel data back to the device through per-type writer delegates. It pauses after each
 * write for a type-specific time and retries failed writes with growing pauses. Only
 * ChannelValues, ErrorCounter and ChannelLabel have writers; other types throw
 * KeyNotFoundException at the sleep-time lookup. The master is unwrapped from RetryModbusMaster,
 * so this class's loop is the only retry layer, and no pauses happen on the null master.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Nortaza.Gateway.OneWire.Modbus
{
    public class GatewayDataWriter
    {
        public delegate void OneChannelWriter(IModbusMaster modbusMaster, ChannelData data);
        /// <summary>
        /// Label writes drop the first two registers of the block and go through the fast write.
        /// </summary>
        readonly Dictionary<Type, OneChannelWriter> _oneChannelWriters = new Dictionary<Type, OneChannelWriter>
        {
            {typeof(ChannelValues), (modbusMaster, data) => modbusMaster.WriteChannelValues(data.ChannelNumber, data.ToRegisters())},
            {typeof(ErrorCounter), (modbusMaster, data) => modbusMaster.WriteChannelErrorCounter(data.ChannelNumber, data.ToRegisters())},
            {typeof(ChannelLabel), (modbusMaster, data) => modbusMaster.WriteChannelLabelFast(data.ChannelNumber, data.ToRegisters().Skip(2).ToArray())},
        };
        public Dictionary<Type, OneChannelWriter> OneChannelWriters => _oneChannelWriters;

        public delegate void AllChannelsWriter(IModbusMaster modbusMaster, IEnumerable<ChannelData> data);
        readonly Dictionary<Type, AllChannelsWriter> _allChannelsWriters = new Dictionary<Type, AllChannelsWriter>
        {
        };
        public Dictionary<Type, AllChannelsWriter> AllChannelsWriters => _allChannelsWriters;

        readonly Dictionary<Type, int> _sleepTimes = new Dictionary<Type, int>
        {
            {typeof(ChannelValues), 200 },
            {typeof(ErrorCounter), 15 },
            {typeof(ChannelLabel), 1000 },
        };
        public Dictionary<Type, int> SleepTimes => _sleepTimes;

        readonly IModbusMaster modbusMaster;
        readonly bool canSleep;

        public GatewayDataWriter(IModbusMaster modbusMaster)
        {
            if (modbusMaster is RetryModbusMaster retryModbusMaster) modbusMaster = retryModbusMaster.WrappedModbusMaster;
            this.modbusMaster = modbusMaster;
            canSleep = !(modbusMaster is NullModbusMaster);
        }

        public void WriteDataOneChannel<TData>(TData data, int chNumber, bool useRetries = true)
            where TData : ChannelData
        {
            // Copies the registers into a fresh object bound to the requested channel, so one
            // channel's data can be written to another without changing the caller's object.
            var newData = GatewayDataBuilder.Default.CreateChannelData<TData>(chNumber);
            newData.FromRegisters(data.ToRegisters());
            WriteDataOneChannel(newData, useRetries);
        }

        public void WriteDataOneChannel<TData>(TData data, bool useRetries = true)
            where TData : ChannelData
        {
            var sleepTime = _sleepTimes[typeof(TData)];
            int retryNumber = 0;
            int currentSleep = sleepTime;
            do
            {
                try
                {
                    OneChannelWriters[typeof(TData)](modbusMaster, data);
                    if (canSleep) Thread.Sleep(currentSleep);
                    break; // succeeded, exit the loop
                }
                catch (Exception exc)
                {
                    retryNumber++;
                    // With useRetries false the first failure throws at once, wrapping the
                    // original exception, and the loop body runs only once.
                    if (retryNumber > 3 || !useRetries)
                        throw new Exception($"Writing of {typeof(TData).Name}.Ch{data.ChannelNumber} failed.", exc);
                    // Pauses grow by the base time times the attempt number. For ErrorCounter's 15
                    // ms the waits are 30, 60 and 105 ms before the second, third and fourth
                    // tries, and a fourth failure throws. The pause after a successful write uses
                    // the grown value.
                    currentSleep += sleepTime * retryNumber;
                    Thread.Sleep(currentSleep);
                }
            } while (useRetries);
        }

        public void WriteDataAllChannels<TData>(IEnumerable<TData> data, bool useRetries = true)
            where TData : ChannelData
        {
            // Uses a token that is never cancelled, so every item is written.
            WriteDataAllChannels(data, new CancellationTokenSource().Token, useRetries);
        }

        public void WriteDataAllChannels<TData>(IEnumerable<TData> data, CancellationToken cancellationToken, bool useRetries = true)
            where TData : ChannelData
        {
            foreach (var datum in data)
            {
                WriteDataOneChannel(datum, useRetries);
                // Cancellation is checked only after each write, so the current write and its
                // pause finish first; the method then returns quietly rather than throwing.
                if (cancellationToken.IsCancellationRequested) return;
            }
        }
    }
}
