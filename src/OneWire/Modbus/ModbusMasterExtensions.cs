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
            return Nortaza.Gateway.IO.ModbusMasterExtensions.Send03LargeBlock(modbusMaster, 0, 400);
        }

        public static ushort[] ReadChannelValues(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, 40);
            ushort startChannelAddress = 0;
            ushort channelLength = 10;
            return ReadOneChannelFromBlock(modbusMaster, channel, startChannelAddress, channelLength);
        }

        public static void WriteChannelValues(this IModbusMaster modbusMaster, int channel, ushort[] data)
        {
            //Only the first 4 registers of the channel values block are written
            var dataForWriting = ArrayExtensions.GetRange(data, 0, 4);
            ThrowIfChannelOutOfRange(channel, 40);
            ushort startChannelAddress = 0;
            ushort channelLength = 10;
            WriteOneChannelToBlock(modbusMaster, channel, startChannelAddress, channelLength, dataForWriting);
        }

        public static ushort[] ReadServiceRegisters(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03(1000, 70);
        }

        public static ushort[] ReadFoundRomCodes(this IModbusMaster modbusMaster)
        {
            return Nortaza.Gateway.IO.ModbusMasterExtensions.Send03LargeBlock(modbusMaster, 1100, 200);
        }

        public static ushort[] ReadChannelFoundRomCode(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, 40);
            ushort startChannelAddress = 1100;
            ushort channelLength = 5;
            return ReadOneChannelFromBlock(modbusMaster, channel, startChannelAddress, channelLength);
        }

        public static ushort[] ReadErrorCounters(this IModbusMaster modbusMaster)
        {
            return Nortaza.Gateway.IO.ModbusMasterExtensions.Send03LargeBlock(modbusMaster, 5000, 40);
        }

        public static ushort[] ReadChannelErrorCounter(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, 40);
            ushort startChannelAddress = 5000;
            ushort channelLength = 1;
            return ReadOneChannelFromBlock(modbusMaster, channel, startChannelAddress, channelLength);
        }

        public static void WriteChannelErrorCounter(this IModbusMaster modbusMaster, int channel, ushort[] data)
        {
            ThrowIfChannelOutOfRange(channel, 40);

            ushort startChannelAddress = 5000;
            ushort channelLength = 1;
            WriteOneChannelToBlock(modbusMaster, channel, startChannelAddress, channelLength, data);
        }

        public static ushort[] ReadLabels(this IModbusMaster modbusMaster)
        {
            return Nortaza.Gateway.IO.ModbusMasterExtensions.Send03LargeBlock(modbusMaster, 10000, 4000);
        }

        public static ushort[] ReadLabelsFast(this IModbusMaster modbusMaster)
        {
            var registersLabel = new ushort[4000];
            for (int channel = 0; channel < 40; channel++)
            {
                var label = ReadChannelLabelFast(modbusMaster, channel);
                label.CopyTo(registersLabel, 100 * channel);
            }
            return registersLabel;
        }

        public static ushort[] ReadChannelLabel(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, 40);
            ushort startChannelAddress = 10000;
            ushort channelLength = 100;
            return ReadOneChannelFromBlock(modbusMaster, channel, startChannelAddress, channelLength);
        }

        public static ushort[] ReadChannelLabelFast(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, 40);
            ushort startChannelAddress = 10000;
            ushort channelLength = 100;
            ushort channelWorkingLength = 42;
            var label = ReadOneChannelFromBlock(modbusMaster, channel, startChannelAddress, channelLength, channelWorkingLength);
            var result = new ushort[100];
            label.CopyTo(result, 0);
            return result;
        }

        public static void WriteChannelLabel(this IModbusMaster modbusMaster, int channel, ushort[] data)
        {
            ThrowIfChannelOutOfRange(channel, 40);
            ushort startChannelAddress = 10000;
            ushort channelLength = 100;
            WriteOneChannelToBlock(modbusMaster, channel, startChannelAddress, channelLength, data);
        }

        public static void WriteChannelLabelFast(this IModbusMaster modbusMaster, int channel, ushort[] data)
        {
            ThrowIfChannelOutOfRange(channel, 40);

            ushort startChannelAddress = 10000;
            ushort channelLength = 100;
            Array.Resize(ref data, 42);
            WriteOneChannelToBlock(modbusMaster, channel, startChannelAddress, channelLength, data);
        }

        private static ushort[] ReadOneChannelFromBlock(IModbusMaster modbusMaster, int channel, ushort blockStart, ushort channelLength)
        {
            ushort startAddress = (ushort)(blockStart + channel * channelLength);
            ushort numberOfRegsToRead = channelLength;
            return modbusMaster.Send03(startAddress, numberOfRegsToRead);
        }

        private static void WriteOneChannelToBlock(IModbusMaster modbusMaster, int channel, ushort blockStart, ushort channelLength, ushort[] data)
        {
            ushort startAddress = (ushort)(blockStart + channel * channelLength);
            modbusMaster.Send16(startAddress, data);
        }

        private static ushort[] ReadOneChannelFromBlock(IModbusMaster modbusMaster, int channel, ushort blockStart, ushort channelLength, ushort numOfRegs)
        {
            ushort startAddress = (ushort)(blockStart + channel * channelLength);
            ushort numberOfRegsToRead = numOfRegs;
            return modbusMaster.Send03(startAddress, numberOfRegsToRead);
        }

        private static void ThrowIfChannelOutOfRange(int channel, int maxChannelNumber)
        {
            if (channel < 0 || channel >= maxChannelNumber)
            {
                string message = string.Format("Channel must be a number from 0 to {0}", maxChannelNumber - 1);
                throw new ArgumentException(message, "channel");
            }
        }
    }
}
