/*
 * Writes channel data objects to a Modbus gateway one channel at a time, with pacing and retries.
 * Each write looks up a per-type delegate that sends the object's registers, then pauses for a
 * per-type time after success. On failure it waits longer each time and retries up to three times
 * before wrapping the error. The all-channels methods loop over one-channel writes and stop early
 * on cancellation.
 */
using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Nortaza.Gateway.EnOcean.Modbus
{
    public class GatewayDataWriter
    {
        private readonly IModbusMaster modbusMaster;
        /// <summary>
        /// False for NullModbusMaster, so writes that go nowhere skip the pause after a successful
        /// write.
        /// </summary>
        private readonly bool canSleep;

        public delegate void OneChannelWriter(IModbusMaster modbusMaster, ChannelData data);
        public delegate void AllChannelsWriter(IModbusMaster modbusMaster, IEnumerable<ChannelData> data);

        public Dictionary<Type, OneChannelWriter> OneChannelWriters
        {
            get { return _oneChannelWriters; }
        }

        public Dictionary<Type, AllChannelsWriter> AllChannelsWriters
        {
            get { return _allChannelsWriters; }
        }

        public Dictionary<Type, int> SleepTimes
        {
            get { return _sleepTimes; }
        }


        /// <summary>
        /// Only these four types can be written; for any other TData the _sleepTimes lookup throws
        /// before a write is attempted.
        /// </summary>
        private readonly Dictionary<Type, OneChannelWriter> _oneChannelWriters = new Dictionary<Type, OneChannelWriter>
        {
            {
                typeof (RxChannelID), (modbusMaster, data) =>
                {
                    modbusMaster.WriteRxChannelID(data.ChannelNumber, data.ToRegisters());
                }
            },
            {
                typeof (TxChannelID), (modbusMaster, data) =>
                {
                    modbusMaster.WriteTxChannelID(data.ChannelNumber, data.ToRegisters());
                }
            },
            {
                typeof (RxChannelLabel), (modbusMaster, data) =>
                {
                    // Skip(2) drops the index and length registers that Label.ToRegisters puts
                    // first, so only the character registers are sent.
                    modbusMaster.WriteRxChannelLabelFast(data.ChannelNumber, data.ToRegisters().Skip(2).ToArray());
                }
            },
            {
                typeof (TxChannelLabel), (modbusMaster, data) =>
                {
                    modbusMaster.WriteTxChannelLabelFast(data.ChannelNumber, data.ToRegisters().Skip(2).ToArray());
                }
            }
        };

        private readonly Dictionary<Type, AllChannelsWriter> _allChannelsWriters =
            new Dictionary<Type, AllChannelsWriter>();

        /// <summary>
        /// Pause in milliseconds after a successful write of each type, and also the step size for
        /// the retry back-off.
        /// </summary>
        private readonly Dictionary<Type, int> _sleepTimes = new Dictionary<Type, int>
        {
            { typeof(RxChannelID), 15 },
            { typeof(TxChannelID), 90 },
            { typeof(RxChannelLabel), 50 },
            { typeof(TxChannelLabel), 50 }
        };



        public GatewayDataWriter(IModbusMaster modbusMaster)
        {
            // Retries come from the loop in WriteDataOneChannel, so a RetryModbusMaster wrapper is
            // removed and each attempt goes straight to the wrapped master.
            var retryDecorator = modbusMaster as RetryModbusMaster;
            if (retryDecorator != null)
            {
                modbusMaster = retryDecorator.WrappedModbusMaster;
            }

            this.modbusMaster = modbusMaster;
            this.canSleep = !(modbusMaster is NullModbusMaster);
        }




        public void WriteDataOneChannel<TData>(TData data, int chNumber, bool useRetries = true)
            where TData : ChannelData
        {
            // Builds a fresh object for chNumber and copies the registers into it, so the data can
            // go to another channel without changing the caller's ChannelNumber.
            var dataNumberedChannel = GatewayDataBuilder.Default.CreateChannelData<TData>(chNumber);
            dataNumberedChannel.FromRegisters(data.ToRegisters());

            this.WriteDataOneChannel(dataNumberedChannel, useRetries);
        }

        public void WriteDataOneChannel<TData>(TData data, bool useRetries = true)
            where TData : ChannelData
        {
            // This lookup sits outside the try block, so an unregistered type fails at once and is
            // never retried.
            var sleepTime = _sleepTimes[typeof (TData)];

            int tryCounter = 0;
            int sleepFactor = sleepTime;
            do
            {
                try
                {
                    OneChannelWriters[typeof (TData)].Invoke(this.modbusMaster, data);
                    if (this.canSleep)
                    {
                        //journaling device need time to write into flash
                        Thread.Sleep(sleepFactor);
                    }
                }
                catch (Exception e)
                {
                    tryCounter++;
                    // With retries the fourth failure throws; without them the first one does. The
                    // original error is kept as the inner exception.
                    if (tryCounter > 3 || !useRetries)
                    {
                        throw new Exception(string.Format("Writing of {0}.Ch{1} failed.", typeof (TData).Name,
                            data.ChannelNumber), e);
                    }
                    // The back-off adds up: for TxChannelID (90) the waits after failures 1, 2 and
                    // 3 are 180, 360 and 630 ms, and a later success then pauses for the enlarged
                    // sleepFactor.
                    sleepFactor += sleepTime*tryCounter;
                    Thread.Sleep(sleepFactor);

                    continue;
                }
                // A success always leaves here; the loop condition only matters after a caught
                // failure, and with useRetries false that path has already thrown.
                return;
            } while (useRetries);
        }

        public void WriteDataAllChannels<TData>(IEnumerable<TData> data, bool useRetries = true)
            where TData : ChannelData
        {
            // The new source is never cancelled, so every item is written.
            this.WriteDataAllChannels<TData>(data, new CancellationTokenSource().Token, useRetries);
        }

        public void WriteDataAllChannels<TData>(IEnumerable<TData> data, CancellationToken cancellationToken, bool useRetries = true)
            where TData : ChannelData
        {
            foreach (var item in data)
            {
                this.WriteDataOneChannel(item, useRetries);

                // Checked only after each write, so the first item is written even if cancellation
                // was already requested, and a write in progress always finishes.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
            }
        }


    }


}
