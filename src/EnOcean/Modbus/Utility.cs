/*
 * Static helpers for the gateway register model: byte packing for compressed VLD raw data,
 * per-channel comparison and copying between channel lists, and argument checks that throw
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nortaza.Gateway.EnOcean.Modbus
{
    public static class Utility
    {

        /// <summary>
        /// Splits each register into its low byte and then its high byte, so the output is twice as
        /// long. For example, 0x1234 becomes {0x34, 0x12}.
        /// </summary>
        public static ushort[] DecompressRegisters(ushort[] regs)
        {
            var res = new ushort[regs.Length * 2];
            int ix = 0;
            for (int i = 0; i < regs.Length; i++)
            {
                res[ix] = (byte)regs[i];
                ix++;
                res[ix] = (byte)(regs[i] >> 8);
                ix++;
            }
            return res;
        }
        
        /// <summary>
        /// Reverses DecompressRegisters by joining each pair as low byte plus high byte, so {0x34,
        /// 0x12} gives 0x1234. With an odd-length input, the last element is not used.
        /// </summary>
        public static ushort[] CompressRegisters(ushort[] regs)
        {
            var res = new ushort[regs.Length >> 1];
            int ix = 0;
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = regs[ix];
                ix++;
                res[i] += (ushort)(regs[ix] << 8);
                ix++;
            }
            return res;
        }

        /// <summary>
        /// Only the VLD Rorg 0xD2 marks raw data as byte-packed. Every other Rorg is read as
        /// uncompressed.
        /// </summary>
        public static bool IsRawDataCompressed(byte rorg)
        {
            const int RORG_VLD = 0xD2;
            return rorg == RORG_VLD;
        }

        /// <summary>
        /// Pairs items by index and returns the source items whose Equals differs from the target
        /// item. Lists of different lengths throw.
        /// </summary>
        public static IEnumerable<T> GetDifferent<T>(IReadOnlyList<T> sourceList, IReadOnlyList<T> targetList)
        where T:GatewayData
        {
            if (sourceList.Count != targetList.Count)
                throw new ArgumentException("The input sequences must be of the same length.", "sourceList; targetList");

            var result = new List<T>();

            for (int i = 0; i < sourceList.Count; i++)
            {
                if (!sourceList[i].Equals(targetList[i]))
                    result.Add(sourceList[i]);
            }

            return result;
        }

        /// <summary>
        /// Works like GetDifferent but compares with ConfigEquals.
        /// </summary>
        public static IEnumerable<T> GetDifferentConfig<T>(IReadOnlyList<T> sourceList, IReadOnlyList<T> targetList)
        where T : IConfigEquatable<T>
        {
            if (sourceList.Count != targetList.Count)
                throw new ArgumentException("The input sequences must be of the same length.", "sourceList; targetList");

            var result = new List<T>();

            for (int i = 0; i < sourceList.Count; i++)
            {
                if (!sourceList[i].ConfigEquals(targetList[i]))
                    result.Add(sourceList[i]);
            }

            return result;
        }

        /// <summary>
        /// Matches channels by ChannelNumber, not by position, and copies through a register round
        /// trip. First throws if a target has no source with that number.
        /// </summary>
        public static void CopyRegistersAllChannels<T>(IReadOnlyList<T> sourceList, IReadOnlyList<T> targetList)
            where T : ChannelData
        {
            foreach (var target in targetList)
            {
                var source = sourceList.First(ch => ch.ChannelNumber == target.ChannelNumber);
                target.FromRegisters(source.ToRegisters());
            }
        }

        internal static void CheckLengthThrow<T>(this ICollection<T> data, int expectedLen, string propName)
        {
            if (data.Count != expectedLen)
                throw new ArgumentException(string.Format("The number of input registers must be {0} but is {1}.", expectedLen, data.Count), propName);
        }

        /// <summary>
        /// IsInstanceOfType accepts derived or implementing types, and a null instance throws.
        /// </summary>
        internal static void CheckTypeThrow(object instance, Type expectedType, string propName)
        {
            if (!expectedType.IsInstanceOfType(instance))
                throw new ArgumentException("The input must be of type " + expectedType.Name + ".", "gateway");
        }

        /// <summary>
        /// Both bounds are inclusive: with min 0 and max 9, channel 9 passes and 10 throws.
        /// </summary>
        public static void CheckChannelNumberThrow(int chNumber, int min, int max)
        {
            if (chNumber < min || chNumber > max)
                throw new ArgumentException(
                    string.Format("Channel must be a number between {0} and {1}.", min, max), "chNumber");
        }

    }
}
