/*
 * Reads and writes the gateway's register areas: channel values, found ROM codes, error counters
 * and labels, plus the service registers. Each area is a run of equal-sized per-channel blocks.
 * Whole-area reads use Send03LargeBlock over the full length, while per-channel calls check the
 * channel index and then address one block by its offset from the area start. The label "fast"
 * variants move only the used part of each label block.
 */
using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nortaza.Gateway.OneWire.Modbus
{
    public static class ModbusMasterExtensions
    {
        public static ushort[] ReadValues(this IModbusMaster modbusMaster)
        {
            return Nortaza.Gateway.IO.ModbusMasterExtensions.Send03LargeBlock(modbusMaster, GatewayMap.ValuesStart, GatewayMap.ValuesLength);
        }

        public static ushort[] ReadChannelValues(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.ChannelsNumber);
            return ReadOneChannelFromBlock(modbusMaster, channel, GatewayMap.ValuesStart, GatewayMap.ValuesChannelLength);
        }

        public static void WriteChannelValues(this IModbusMaster modbusMaster, int channel, ushort[] data)
        {
            //Only the first 4 registers of the channel values block are written
            var dataForWriting = ArrayExtensions.GetRange(data, 0, 4);
            ThrowIfChannelOutOfRange(channel, GatewayMap.ChannelsNumber);
            // Only four registers are sent, so the write covers the start of the channel block,
            // which ChannelValues maps to the ROM code; values and status stay untouched.
            WriteOneChannelToBlock(modbusMaster, channel, GatewayMap.ValuesStart, GatewayMap.ValuesChannelLength, dataForWriting);
        }

        public static ushort[] ReadServiceRegisters(this IModbusMaster modbusMaster)
        {
            // The service registers are one block, read with a single plain Send03 rather than the
            // large-block helper.
            return modbusMaster.Send03(GatewayMap.ServiceRegistersStart, GatewayMap.ServiceRegistersLength);
        }

        public static ushort[] ReadFoundRomCodes(this IModbusMaster modbusMaster)
        {
            return Nortaza.Gateway.IO.ModbusMasterExtensions.Send03LargeBlock(modbusMaster, GatewayMap.FoundRomCodesStart, GatewayMap.FoundRomCodesLength);
        }

        public static ushort[] ReadChannelFoundRomCode(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.ChannelsNumber);
            return ReadOneChannelFromBlock(modbusMaster, channel, GatewayMap.FoundRomCodesStart, GatewayMap.FoundRomCodesChannelLength);
        }

        public static ushort[] ReadErrorCounters(this IModbusMaster modbusMaster)
        {
            return Nortaza.Gateway.IO.ModbusMasterExtensions.Send03LargeBlock(modbusMaster, GatewayMap.ErrorCountersStart, GatewayMap.ErrorCountersLength);
        }

        public static ushort[] ReadChannelErrorCounter(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.ChannelsNumber);
            return ReadOneChannelFromBlock(modbusMaster, channel, GatewayMap.ErrorCountersStart, GatewayMap.ErrorCountersChannelLength);
        }

        public static void WriteChannelErrorCounter(this IModbusMaster modbusMaster, int channel, ushort[] data)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.ChannelsNumber);

            WriteOneChannelToBlock(modbusMaster, channel, GatewayMap.ErrorCountersStart, GatewayMap.ErrorCountersChannelLength, data);
        }

        public static ushort[] ReadLabels(this IModbusMaster modbusMaster)
        {
            return Nortaza.Gateway.IO.ModbusMasterExtensions.Send03LargeBlock(modbusMaster, GatewayMap.LabelsStart, GatewayMap.LabelsLength);
        }

        public static ushort[] ReadLabelsFast(this IModbusMaster modbusMaster)
        {
            // The result spans the whole label area, with channel slots filled at
            // LabelsChannelLength strides; anything past each label's used length stays zero.
            var registersLabel = new ushort[GatewayMap.LabelsLength];
            for (int channel = 0; channel < GatewayMap.ChannelsNumber; channel++)
            {
                var label = ReadChannelLabelFast(modbusMaster, channel);
                label.CopyTo(registersLabel, GatewayMap.LabelsChannelLength * channel);
            }
            return registersLabel;
        }

        public static ushort[] ReadChannelLabel(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.ChannelsNumber);
            return ReadOneChannelFromBlock(modbusMaster, channel, GatewayMap.LabelsStart, GatewayMap.LabelsChannelLength);
        }

        public static ushort[] ReadChannelLabelFast(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.ChannelsNumber);
            var label = ReadOneChannelFromBlock(modbusMaster, channel, GatewayMap.LabelsStart, GatewayMap.LabelsChannelLength, GatewayMap.LabelsChannelUsedLength);
            // Only LabelsChannelUsedLength registers were read; copying them into a full-length
            // array pads the rest with zeros, so the result has ReadChannelLabel's length.
            var result = new ushort[GatewayMap.LabelsChannelLength];
            label.CopyTo(result, 0);
            return result;
        }

        public static void WriteChannelLabel(this IModbusMaster modbusMaster, int channel, ushort[] data)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.ChannelsNumber);
            // The data is written as given, so its length decides how many registers are sent,
            // unlike the fast variant below.
            WriteOneChannelToBlock(modbusMaster, channel, GatewayMap.LabelsStart, GatewayMap.LabelsChannelLength, data);
        }

        public static void WriteChannelLabelFast(this IModbusMaster modbusMaster, int channel, ushort[] data)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.ChannelsNumber);

            // Array.Resize yields exactly the used length, cutting longer input or padding shorter
            // input with zeros; the caller's array keeps its contents.
            Array.Resize(ref data, GatewayMap.LabelsChannelUsedLength);
            WriteOneChannelToBlock(modbusMaster, channel, GatewayMap.LabelsStart, GatewayMap.LabelsChannelLength, data);
        }

        private static ushort[] ReadOneChannelFromBlock(IModbusMaster modbusMaster, int channel, ushort blockStart, ushort channelLength)
        {
            // Channel blocks sit back to back, so with block start 100 and length 10, channel 2
            // starts at 100 + 2 × 10 = 120; the sum is cut to 16 bits.
            ushort startAddress = (ushort)(blockStart + channel * channelLength);
            return modbusMaster.Send03(startAddress, channelLength);
        }

        private static void WriteOneChannelToBlock(IModbusMaster modbusMaster, int channel, ushort blockStart, ushort channelLength, ushort[] data)
        {
            ushort startAddress = (ushort)(blockStart + channel * channelLength);
            modbusMaster.Send16(startAddress, data);
        }

        private static ushort[] ReadOneChannelFromBlock(IModbusMaster modbusMaster, int channel, ushort blockStart, ushort channelLength, ushort numOfRegs)
        {
            // Same addressing as above, but it reads numOfRegs registers from the block start
            // instead of the full block length.
            ushort startAddress = (ushort)(blockStart + channel * channelLength);
            return modbusMaster.Send03(startAddress, numOfRegs);
        }

        private static void ThrowIfChannelOutOfRange(int channel, int maxChannelNumber)
        {
            // Valid channels run from 0 to maxChannelNumber - 1; anything else throws
            // ArgumentException naming the channel parameter.
            if (channel < 0 || channel >= maxChannelNumber)
            {
                string message = string.Format("Channel must be a number from 0 to {0}", maxChannelNumber - 1);
                throw new ArgumentException(message, "channel");
            }
        }
    }
}
