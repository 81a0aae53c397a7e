/*
 * Reads the state of an EnOcean-to-BACnet gateway over a request/reply device link and fills the
 * BacNet data objects from fixed byte positions in each reply. The abstract base offers two kinds
 * of method: Read methods return newly built objects, and Refresh methods overwrite objects the
 * caller already holds. GetHidReader supplies the only implementation, HidReader. Each request is
 * a short byte array whose first byte selects the record (0 identity, 1 receive channel, 3 new
 * device, 7 settings, 8 string), and it is sent with one device.WriteRead call. Channel refreshes
 * raise RxTelegramReceived when a channel's telegram counter changes. RefreshWithBreakOnEvent
 * keeps a rotating channel position between calls so that polling can follow the event bytes the
 * gateway reports.
 */
using Nortaza.Gateway.IO;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using EnOcC = Nortaza.Gateway.EnOcean.Modbus.EnOcModbus.ConvUtils;

namespace Nortaza.Gateway.EnOcean.BacNet
{
    public abstract class GatewayDataReader
    {
        protected GatewayDataReader() { }

        public abstract EnOceanBacNetGatewayData Read(EnOceanBacNetGatewayData data, CancellationToken cancellationToken);

        public abstract GatewayID Read(GatewayID data);

        public abstract NewDevice Read(NewDevice data);

        public abstract GatewaySettings Read(GatewaySettings data);

        /// <summary>
        /// Polls channels in rotation and returns early when the gateway reports an event; the
        /// position to resume from is kept in the reader between calls.
        /// </summary>
        public abstract void RefreshWithBreakOnEvent(EnOceanBacNetGatewayData data, CancellationToken cancellationToken);

        public abstract RxChannel Read(RxChannel data);

        public abstract IEnumerable<RxChannel> Read(IEnumerable<RxChannel> data);

        public abstract void Refresh(EnOceanBacNetGatewayData data, CancellationToken cancellationToken);

        public abstract void Refresh(GatewayID data);

        public abstract void Refresh(NewDevice data);

        public abstract void Refresh(GatewaySettings data);
               

        public abstract void Refresh(RxChannel data);

        public abstract void Refresh(IEnumerable<RxChannel> data, CancellationToken cancellationToken);


        /// <summary>
        /// Each call creates a separate reader, so the rotating channel position used by
        /// RefreshWithBreakOnEvent is not shared between readers.
        /// </summary>
        public static GatewayDataReader GetHidReader(IDevice device)
        {
            return new HidReader(device);
        }


        /// <summary>
        /// Raised from channel refreshes when a channel's telegram counter changes after its first
        /// refresh; the event data is a clone of the channel.
        /// </summary>
        public event EventHandler<RadioEventArgs> RxTelegramReceived;

        private class HidReader : GatewayDataReader
        {
            /// <summary>
            /// Limit on chained event-byte reads in one RefreshWithBreakOnEvent call; the chain
            /// stops once its length exceeds this, so at most six follow-up reads run.
            /// </summary>
            const int MaxInterruptsHandledPerCall = 5;
            readonly IDevice device;

            /// <summary>
            /// Next channel number RefreshWithBreakOnEvent will read; kept between calls and
            /// wrapped back to Consts.ChannelOffset after Consts.RxChannelMax.
            /// </summary>
            int lastRxChannel = Consts.ChannelOffset;

            public HidReader(IDevice device)
            {
                this.device = device;
            }

            public override EnOceanBacNetGatewayData Read(EnOceanBacNetGatewayData data, CancellationToken cancellationToken)
            {
                // The passed object is ignored; a fresh one is filled by a full Refresh.
                var result = new EnOceanBacNetGatewayData();
                Refresh(result, cancellationToken);
                return result;
            }

            public override GatewayID Read(GatewayID data)
            {
                var result = new GatewayID();
                Refresh(result);
                return result;
            }

            public override NewDevice Read(NewDevice data)
            {
                var result = new NewDevice();
                Refresh(result);
                return result;
            }


            public override RxChannel Read(RxChannel data)
            {
                // Only the channel number is carried over, and the new object still has
                // IsFirstRefresh set, so this read never raises RxTelegramReceived.
                var result = new RxChannel { ChannelNumber = data.ChannelNumber };
                Refresh(result);
                return result;
            }

            public override IEnumerable<RxChannel> Read(IEnumerable<RxChannel> data)
            {
                // Lazy iterator: no device request runs until the result is enumerated, and each
                // enumeration repeats the reads.
                foreach (var item in data)
                {
                    yield return Read(item);
                }
            }

            public override GatewaySettings Read(GatewaySettings data)
            {
                var result = new GatewaySettings();
                Refresh(result);
                return result;
            }

            public override void RefreshWithBreakOnEvent(EnOceanBacNetGatewayData data, CancellationToken cancellationToken)
            {

                // Advances the saved position after each swept channel, wrapping to the first
                // channel so the next call starts a new sweep.
                void IncLastRxCh()
                {
                    lastRxChannel++;
                    if (lastRxChannel > Consts.RxChannelMax)
                        lastRxChannel = Consts.ChannelOffset;
                }

                // Common records are read only at the start of a sweep, not on calls that resume
                // in the middle of one.
                if (lastRxChannel == Consts.ChannelOffset)
                {
                    // refresh all common information records
                    Refresh(data.GatewayID);
                    Refresh(data.NewDevice);
                }

                // Channel numbers start at Consts.ChannelOffset, so the list index is chNum minus
                // that offset.
                for (var chNum = lastRxChannel; chNum <= Consts.RxChannelMax; chNum++)
                {
                    // Cancellation is checked only between channel reads, never inside an event
                    // chain.
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    // The returned event byte of 0 means nothing is pending, and the sweep moves
                    // on to the next channel.
                    Refresh(data.RxChannels[chNum - Consts.ChannelOffset], out var eventByte);
                    IncLastRxCh();

                    var chainLength = 0;
                    var done = eventByte == 0;
                    while(!done)
                    {
                        // 255 asks for the new-device record; a value from ChannelOffset to
                        // RxChannelMax names a channel to read next, whose reply gives the next
                        // event byte; any other value ends the chain.
                        if (eventByte == 255)
                        {
                            Refresh(data.NewDevice);
                            done = true;
                        }
                        else if (eventByte >= Consts.ChannelOffset && eventByte <= Consts.RxChannelMax)
                        {
                            var chIndex = eventByte - Consts.ChannelOffset;
                            Refresh(data.RxChannels[chIndex], out eventByte);

                        }
                        else
                            done = true;

                        // Example: if every follow-up event byte is nonzero, chainLength reaches 6
                        // on the sixth pass, exceeds MaxInterruptsHandledPerCall and ends the
                        // call.
                        chainLength += 1;

                        if (eventByte == 0)
                            done = true;
                        else if (chainLength > MaxInterruptsHandledPerCall)
                            done = true;

                        // The while loop exits only here, so any nonzero event byte on a swept
                        // channel ends the whole call; the next call resumes at the channel after
                        // it.
                        if (done)
                            return;
                    }
                }
            }

            public override void Refresh(EnOceanBacNetGatewayData data, CancellationToken cancellationToken)
            {
                // GatewaySettings is not part of this full refresh; it is read only through its
                // own overload.
                Refresh(data.GatewayID);
                Refresh(data.NewDevice);
                Refresh(data.RxChannels, cancellationToken);
            }

            public override void Refresh(GatewayID data)
            {
                byte[] request = new byte[1];
                request[0] = 0;

                byte[] reply = device.WriteRead(request);    // comunication

                // Reply byte 0 is not read; bytes 1-4 give the software and hardware major/minor
                // versions.
                data.SWVersion = new Version(reply[1], reply[2]);
                data.HWVersion = new Version(reply[3], reply[4]);

                // Bytes 5-16 are six big-endian 16-bit words.
                var p1 = (ushort)((reply[5]) << 8 | reply[6]);
                var p2 = (ushort)((reply[7]) << 8 | reply[8]);
                var p3 = (ushort)((reply[9]) << 8 | reply[10]);
                var p4 = (ushort)((reply[11]) << 8 | reply[12]);
                var p5 = (ushort)((reply[13]) << 8 | reply[14]);
                var p6 = (ushort)((reply[15]) << 8 | reply[16]);

                // Each word is printed as four uppercase hex digits, e.g. bytes 0x12 and 0x34 give
                // 1234, and the groups are joined by hyphens.
                data.DeviceID = $"{p1,0:X4}-{p2,0:X4}-{p3,0:X4}-{p4,0:X4}-{p5,0:X4}-{p6,0:X4}";
            }

            public override void Refresh(NewDevice data)
            {
                byte[] request = new byte[1];
                request[0] = 3;

                byte[] reply = device.WriteRead(request);    // comunication

                data.SenderID = new EnOceanID(reply[1], reply[2], reply[3], reply[4]);
                var rorg = reply[5];
                var func = reply[6];
                var type = reply[7];

                // The record counts as empty only when func and type are both 15 and the
                // big-endian manufacturer word in bytes 8-9 equals Manufacturer.NotAvailable.
                var devFound = (func != 15 || type != 15 || (ushort)(reply[8] << 8 | reply[9]) != (ushort)Manufacturer.NotAvailable);
                if (devFound)
                {
                    data.Rorg = rorg;
                    data.Func = func;
                    data.Type = type;
                    data.Eep = new Eep(rorg, func, type);
                }
                else
                {
                    // Without a device, Func and Type take 9999 and the Eep takes 255 for func and
                    // type, while Rorg keeps the received value.
                    data.Rorg = rorg;
                    data.Func = 9999;
                    data.Type = 9999;
                    data.Eep = new Eep(rorg, 255, 255);
                }

                // Manufacturer is converted in both cases; byte 10 is not read.
                data.Manufacturer = EnOcC.NumToEnum<Manufacturer>((ushort)(reply[8] << 8 | reply[9]));
                data.FullInfoAvailable = devFound;
                data.TelegramCounter = reply[11] << 8 | reply[12];
                // Signal is stored negated, so a reply byte of 70 becomes -70.
                data.Signal = -reply[13];
            }
        
            public override void Refresh(GatewaySettings data)
            {
                byte[] request = new byte[1];
                // The settings byte layout matches the one GatewayDataWriter sends with command 6.
                request[0] = 7;

                byte[] reply = device.WriteRead(request);    // comunication

                // Reply bytes 2-4 are not read.
                data.BaudRate = EnOcC.NumToEnum<BaudRate>(reply[1]);
                data.COVMode = EnOcC.NumToEnum<COV>(reply[5]);
                data.Repeater = EnOcC.NumToEnum<Repeater>(reply[6]);
                data.MstpAddress = reply[7];
                // Bytes 8-11 form a big-endian 32-bit value, e.g. 01 02 03 04 gives 0x01020304.
                data.OffsetId = (uint)reply[8] << 24 | (uint)reply[9] << 16 | (uint)reply[10] << 8 | (uint)reply[11];
                data.MaxMaster = reply[12];
                data.MaxInfoFrames = reply[13];
                // Timeout is read big-endian from bytes 14-15.
                data.Timeout = reply[14] << 8 | reply[15];
                data.NumOfRetries = reply[16];
            }
           

            public override void Refresh(RxChannel data)
            {
                // The channel number is truncated to one byte for the request.
                var chNum = (byte)data.ChannelNumber;

                byte[] request = new byte[2];
                request[0] = 1;
                request[1] = chNum;

                byte[] reply = device.WriteRead(request);    // comunication

                Refresh(data, reply);
            }

            /// <summary>
            /// Packs the channel into the high byte and the sub-index into the low byte, e.g.
            /// channel 3 with sub-index 5 gives index 0x0305.
            /// </summary>
            string ReadString(int chNum, int subIndex)
            {
                return ReadString(chNum << 8 | subIndex);
            }

            string ReadString(int index)
            {
                byte[] request = new byte[4];
                request[0] = 8;
                // Only the low 16 bits of the index are sent, high byte first.
                request[1] = (byte)((index & 0xff00) >> 8);
                request[2] = (byte)index;
                request[3] = 0;

                byte[] reply = device.WriteRead(request);    // comunication

                // Reply byte 3 holds the text length, and the UTF-8 text starts at byte 4.
                var len = reply[3];
                return Encoding.UTF8.GetString(reply, 4, len);
            }

            /// <summary>
            /// Shared parser for a channel reply; setting SenderID, Eep and Manufacturer each
            /// raises the channel's DataRefreshed unless BeginUpdate is active.
            /// </summary>
            private void Refresh(RxChannel data, byte[] ans)
            {
                data.SenderID = new EnOceanID(ans[2], ans[3], ans[4], ans[5]);
                data.Eep = new Eep(ans[6], ans[7], ans[8]);
                data.Manufacturer = EnOcC.NumToEnum<Manufacturer>((ushort)(ans[9] << 8 | ans[10]));

                // Bytes 11-22 hold six big-endian 16-bit values.
                data.V1 = ans[11] << 8 | ans[12];
                data.V2 = ans[13] << 8 | ans[14];
                data.V3 = ans[15] << 8 | ans[16];
                data.V4 = ans[17] << 8 | ans[18];
                data.V5 = ans[19] << 8 | ans[20];
                data.V6 = ans[21] << 8 | ans[22];

                data.Status = EnOcC.NumToEnum<ErrorCode>(ans[23]);

                data.Signal = -ans[24];
                // The previous counter is captured before it is overwritten so that EvalReceived
                // can detect a change.
                var lastTelegramCounter = data.Counter;
                data.Counter = ans[25] << 8 | ans[26];
                var actualTelegramCounter = data.Counter;

                void EvalReceived()
                {
                    // An event needs a changed counter, a nonzero received signal byte and an
                    // earlier refresh; the first refresh only primes the counter.
                    if (actualTelegramCounter != lastTelegramCounter && data.Signal < 0 && !data.IsFirstRefresh)
                    {
                        // Elapsed is taken as seconds since the telegram, so the event time is now
                        // minus that value.
                        var delta = data.Elapsed;
                        var eventArg = new RadioEventArgs(DateTime.Now.AddSeconds(-delta), data.Clone());
                        RxTelegramReceived?.Invoke(this, eventArg);
                    }

                    data.IsFirstRefresh = false;
                }

                // Elapsed must be set before EvalReceived runs so that the event time and the
                // clone use the new value.
                data.Elapsed = ans[27] << 8 | ans[28];

                // Byte 29 is passed as the sub-index of a second request that fetches the channel
                // name.
                var strLen = ans[29];
                data.Name = ReadString(data.ChannelNumber, strLen);

                EvalReceived();
            }

            /// <summary>
            /// Sends the same request as the public channel refresh but also returns reply byte 63,
            /// the event byte used by RefreshWithBreakOnEvent, so the reply must be at least 64
            /// bytes.
            /// </summary>
            private void Refresh(RxChannel data, out byte eventByte)
            {
                var chNum = (byte)data.ChannelNumber;

                byte[] request = new byte[2];
                request[0] = 1;
                request[1] = chNum;

                byte[] reply = device.WriteRead(request);    // comunication

                Refresh(data, reply);
                eventByte = reply[63];
            }

            public override void Refresh(IEnumerable<RxChannel> data, CancellationToken cancellationToken)
            {
                // Channels are refreshed in enumeration order, and the loop returns without error
                // when cancellation is requested.
                foreach (var item in data)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    Refresh(item);
                }
            }
        }
    }
}
