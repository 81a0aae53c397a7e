/*
 * Sends configuration changes to an EnOcean-to-BACnet gateway through the same request/reply
 * device link the reader uses. GetHidWriter returns a HidWriter. HidWriter encodes each call as
 * one request whose first byte is the command (4 write channel, 5 delete channel, 6 write
 * settings) and does not examine the reply. List overloads handle items one at a time and return
 * when cancellation is requested.
 */
using Nortaza.Gateway.IO;
using System.Collections.Generic;
using System.Threading;

namespace Nortaza.Gateway.EnOcean.BacNet
{
    public abstract class GatewayDataWriter
    {
        protected GatewayDataWriter() { }

        public abstract void Write(GatewaySettings data);

        public abstract void Write(RxChannel data);

        public abstract void Write(IEnumerable<RxChannel> data, CancellationToken cancellationToken);

        public abstract void Delete(RxChannel data);

        public abstract void Delete(IEnumerable<RxChannel> data, CancellationToken cancellationToken);


        public static GatewayDataWriter GetHidWriter(IDevice device)
        {
            return new HidWriter(device);
        }

        private class HidWriter : GatewayDataWriter
        {
            /// <summary>
            /// Settings and channel writes use a fixed 64-byte buffer; bytes that are not set stay
            /// zero.
            /// </summary>
            const int MaxLen = 64;
            readonly IDevice device;
            /// <summary>
            /// Set to false in the constructor, so the pauses after deletes and channel writes are
            /// not taken.
            /// </summary>
            readonly bool canInsertDelay;

            public HidWriter(IDevice device)
            {
                this.device = device;
                this.canInsertDelay = false;
            }

            public override void Delete(RxChannel data)
            {
                var chNum = (byte)data.ChannelNumber;

                byte[] request = new byte[2];
                request[0] = 5;
                request[1] = chNum;

                device.WriteRead(request);    // comunication
                if (canInsertDelay)
                    Thread.Sleep(3000);
            }

            public override void Delete(IEnumerable<RxChannel> data, CancellationToken cancellationToken)
            {
                // Items are taken from a separate enumerator advanced once per foreach step, and
                // cancellation is checked before each delete.
                var e = data.GetEnumerator();

                foreach (var item in data)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    e.MoveNext();
                    Delete(e.Current);
                }
            }

            public override void Write(GatewaySettings data)
            {
                byte[] request = new byte[MaxLen];
                request[0] = 6;
                // The byte layout mirrors what the reader parses from command 7, with bytes 2-4
                // left at zero.
                request[1] = (byte)data.BaudRate;
                request[5] = (byte)data.COVMode;
                request[6] = (byte)data.Repeater;
                request[7] = (byte)data.MstpAddress;

                uint offsetId = data.OffsetId;
                // OffsetId is written big-endian into bytes 8-11, e.g. 0x01020304 gives 01 02 03
                // 04.
                request[11] = (byte)(offsetId & 0xFF);
                offsetId >>= 8;
                request[10] = (byte)(offsetId & 0xFF);
                offsetId >>= 8;
                request[9] = (byte)(offsetId & 0xFF);
                offsetId >>= 8;
                request[8] = (byte)(offsetId & 0xFF);

                request[12] = (byte)data.MaxMaster;
                request[13] = (byte)data.MaxInfoFrames;

                var timeout = data.Timeout;
                // Timeout goes big-endian into bytes 14-15, e.g. 300 (0x012C) gives 0x01 then
                // 0x2C.
                request[15] = (byte)(timeout & 0xff);
                timeout >>= 8;
                request[14] = (byte)(timeout & 0xff);

                request[16] = (byte)data.NumOfRetries;
                
                device.WriteRead(request);    // comunication
            }

            public override void Write(RxChannel data)
            {
                var chNum = (byte)data.ChannelNumber;

                byte[] request = new byte[MaxLen];
                request[0] = 4;
                request[1] = chNum;

                var iD = data.SenderID;
                request[2] = 1;  // 1 EnOcean ID
                request[3] = iD.ID0;
                request[4] = iD.ID1;
                request[5] = iD.ID2;
                request[6] = iD.ID3;

                var eep = data.Eep;
                request[7] = eep.Rorg;
                request[8] = eep.Func;
                request[9] = eep.Type;


                // Manufacturer is sent big-endian in bytes 10-11, e.g. 0x0102 gives 0x01 then
                // 0x02.
                ushort manufacturer = (ushort)data.Manufacturer;
                request[11] = (byte)(manufacturer & 0xFF);
                manufacturer >>= 8;
                request[10] = (byte)(manufacturer & 0xFF);

                device.WriteRead(request);    // comunication

                if (canInsertDelay)
                    Thread.Sleep(1000);
            }

            public override void Write(IEnumerable<RxChannel> data, CancellationToken cancellationToken)
            {
                // Same pattern as the list delete: a second enumerator supplies each item, and
                // cancellation is checked before each write.
                var e = data.GetEnumerator();

                foreach (var item in data)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    e.MoveNext();
                    Write(e.Current);
                }
            }
        }
    }
}
