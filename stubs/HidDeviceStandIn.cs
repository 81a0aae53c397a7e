// Stand-in for the EnOcean BACnet gateway's USB HID device, which we do not have.
// It answers each request with the 64-byte reply set for that request's leading bytes
// (command, and channel or string index where the request has them; the longest set
// prefix wins), with zeros when none was set, and keeps every request it got. No device logic.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway.Stubs
{
    public class HidDeviceStandIn : IDevice
    {
        const int ReplyLength = 64;
        readonly Dictionary<string, byte[]> replies = new Dictionary<string, byte[]>();

        public List<byte[]> Requests { get; } = new List<byte[]>();

        public void SetReply(byte[] leadingBytes, byte[] reply)
        {
            var full = new byte[ReplyLength];
            Array.Copy(reply, full, Math.Min(reply.Length, ReplyLength));
            replies[Key(leadingBytes, leadingBytes.Length)] = full;
        }

        public byte[] WriteRead(byte[] data)
        {
            Requests.Add((byte[])data.Clone());
            for (int length = data.Length; length > 0; length--)
            {
                if (replies.TryGetValue(Key(data, length), out var reply))
                    return (byte[])reply.Clone();
            }
            return new byte[ReplyLength];
        }

        public Task<byte[]> WriteReadAsync(byte[] data)
        {
            return Task.FromResult(WriteRead(data));
        }

        static string Key(byte[] data, int length)
        {
            return BitConverter.ToString(data, 0, length);
        }
    }
}
