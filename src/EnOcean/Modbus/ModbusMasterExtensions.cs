namespace Nortaza.Gateway.EnOcean.Modbus
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using Nortaza.Gateway;
    using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;
    using Nortaza.Gateway.IO;

    /// <summary>Extension methods for <see cref="IModbusMaster"/>.</summary>
    public static class ModbusMasterExtensions
    {
        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 400 UInt16 values from EnOceanModemModbus.Rx.values
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxValues(this IModbusMaster modbusMaster)
        {
            // Whole blocks go through Send03LargeBlock; per-channel reads use a plain Send03.
            return modbusMaster.Send03LargeBlock(GatewayMap.RxValuesStart, GatewayMap.RxValuesLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 10 UInt16 values from EnOceanModemModbus.Rx.values.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxChannelValues(this IModbusMaster modbusMaster, int channel)
        {
            // The range is checked first, so a bad channel throws instead of addressing registers
            // of another block.
            ThrowIfChannelOutOfRange(channel, GatewayMap.RxChannelsNumber);
            return modbusMaster.ReadOneChannelFromBlock(channel, GatewayMap.RxValuesStart, GatewayMap.RxValuesChannelLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 400 UInt16 values from EnOceanModemModbus.Rx.id.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxID(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03LargeBlock(GatewayMap.RxIDStart, GatewayMap.RxIDLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 10 UInt16 values from EnOceanModemModbus.Rx.id.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxChannelID(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.RxChannelsNumber);
            return modbusMaster.ReadOneChannelFromBlock(channel, GatewayMap.RxIDStart, GatewayMap.RxIDChannelLength);
        }

        /// <summary>
        /// Sends "Write multiple holding registers" modbus function,
        /// writes 10 UInt16 values to EnOceanModemModbus.Rx.id.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <param name="data">Written values.</param>
        public static void WriteRxChannelID(this IModbusMaster modbusMaster, int channel, ushort[] data)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.RxChannelsNumber);
            // data is written as given; its length is not checked against the channel length.
            modbusMaster.WriteOneChannelToBlock(channel, GatewayMap.RxIDStart, GatewayMap.RxIDChannelLength, data);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 100 UInt16 values from EnOceanModemModbus.iEnO (TelegramLog).
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadTelegramLog(this IModbusMaster modbusMaster)
        {
            // The telegram log and service areas are read in a single request.
            return modbusMaster.Send03(GatewayMap.TelegramLogStart, GatewayMap.TelegramLogLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 40 UInt16 values from EnOceanModemModbus.iEnO (TelegramLog).
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadTelegramLogRx(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03(GatewayMap.TelegramLogRxStart, GatewayMap.TelegramLogRxLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 24 UInt16 values from EnOceanModemModbus.iEnO (TelegramLog).
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadTelegramLogTx(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03(GatewayMap.TelegramLogTxStart, GatewayMap.TelegramLogTxLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 11 UInt16 values from EnOceanModemModbus.iEnO.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxChannelsIterator(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03(GatewayMap.RxChannelsIteratorStart, GatewayMap.RxChannelsIteratorLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 70 UInt16 values from EnOceanModemModbus.iEnO.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadServiceRegisters(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03(GatewayMap.ServiceRegistersStart, GatewayMap.ServiceRegistersLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 400 UInt16 values from EnOceanModemModbus.Rx.rData.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxRawData(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03LargeBlock(GatewayMap.RxRawDataStart, GatewayMap.RxRawDataLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 10 UInt16 values from EnOceanModemModbus.Rx.rData.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxChannelRawData(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.RxChannelsNumber);
            return modbusMaster.ReadOneChannelFromBlock(channel, GatewayMap.RxRawDataStart, GatewayMap.RxRawChannelLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 400 UInt16 values from EnOceanModemModbus.Rx.pressacData.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxPressacData(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03LargeBlock(GatewayMap.RxPressacDataStart, GatewayMap.RxPressacDataLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 10 UInt16 values from EnOceanModemModbus.Rx.pressacData.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxChannelPressacData(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.RxChannelsNumber);
            return modbusMaster.ReadOneChannelFromBlock(channel, GatewayMap.RxPressacDataStart, GatewayMap.RxPressacChannelLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 1200 UInt16 values from EnOceanModemModbus.Tx.id.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadTxID(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03LargeBlock(GatewayMap.TxIDStart, GatewayMap.TxIDLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 20 UInt16 values from EnOceanModemModbus.Tx.id.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadTxChannelID(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.TxChannelsNumber);
            return modbusMaster.ReadOneChannelFromBlock(channel, GatewayMap.TxIDStart, GatewayMap.TxIDChannelLength);
        }

        /// <summary>
        /// Sends "Write multiple holding registers" modbus function,
        /// writes 20 UInt16 values to EnOceanModemModbus.Tx.id.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <param name="data">Written values.</param>
        public static void WriteTxChannelID(this IModbusMaster modbusMaster, int channel, ushort[] data)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.TxChannelsNumber);
            modbusMaster.WriteOneChannelToBlock(channel, GatewayMap.TxIDStart, GatewayMap.TxIDChannelLength, data);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 4000 UInt16 values from EnOceanModemModbus.Rx.label.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxLabels(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03LargeBlock(GatewayMap.RxLabelsStart, GatewayMap.RxLabelsLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 4000 UInt16 values from EnOceanModemModbus.Rx.label.
        /// Reads them faster then ReadRxLabels, but only the first 42 values of each channel are valid.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxLabelsFast(this IModbusMaster modbusMaster)
        {
            // The result keeps the full channel stride, so offsets match ReadRxLabels. With a
            // channel length of 100, channel 3 starts at 300.
            var result = new ushort[GatewayMap.RxLabelsLength];
            for (int i = 0; i < GatewayMap.RxChannelsNumber; i++)
            {
                // Each channel is a separate request, so a failure part way through discards the
                // channels already read.
                modbusMaster.ReadRxChannelLabelFast(i).CopyTo(result, i * GatewayMap.LabelsChannelLength);
            }

            return result;
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 100 UInt16 values from EnOceanModemModbus.Rx.label.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxChannelLabel(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.RxChannelsNumber);
            return modbusMaster.ReadOneChannelFromBlock(channel, GatewayMap.RxLabelsStart, GatewayMap.LabelsChannelLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 100 UInt16 values from EnOceanModemModbus.Rx.label.
        /// Reads them faster then ReadRxChannelLabel, but only the first 42 values are valid.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxChannelLabelFast(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.RxChannelsNumber);
            var result = new ushort[GatewayMap.LabelsChannelLength];
            // Only the used registers are read; the tail of the buffer stays zero, so the array
            // has the full channel length.
            modbusMaster.ReadOneChannelFromBlock(channel, GatewayMap.RxLabelsStart, GatewayMap.LabelsChannelLength, GatewayMap.LabelsChannelUsedLength).CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Sends "Write multiple holding registers" modbus function,
        /// writes 100 UInt16 values to EnOceanModemModbus.Rx.label.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <param name="data">Written values.</param>
        public static void WriteRxChannelLabel(this IModbusMaster modbusMaster, int channel, ushort[] data)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.RxChannelsNumber);
            modbusMaster.WriteOneChannelToBlock(channel, GatewayMap.RxLabelsStart, GatewayMap.LabelsChannelLength, data);
        }

        /// <summary>
        /// Sends "Write multiple holding registers" modbus function,
        /// writes 42 UInt16 values to EnOceanModemModbus.Rx.label.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <param name="data">Written values.</param>
        public static void WriteRxChannelLabelFast(this IModbusMaster modbusMaster, int channel, ushort[] data)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.RxChannelsNumber);
            // Resize pads with zeros or trims to the used length on the local reference; the
            // caller's array is left unchanged. Registers past the used length on the device are
            // not written.
            Array.Resize(ref data, GatewayMap.LabelsChannelUsedLength);
            modbusMaster.WriteOneChannelToBlock(channel, GatewayMap.RxLabelsStart, GatewayMap.LabelsChannelLength, data);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 6000 UInt16 values from EnOceanModemModbus.Tx.label.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadTxLabels(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03LargeBlock(GatewayMap.TxLabelsStart, GatewayMap.TxLabelsLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 6000 UInt16 values from EnOceanModemModbus.Tx.label.
        /// Reads them faster then ReadTxLabels, but only the first 42 values of each channel are valid.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadTxLabelsFast(this IModbusMaster modbusMaster)
        {
            var result = new ushort[GatewayMap.TxLabelsLength];
            for (int i = 0; i < GatewayMap.TxChannelsNumber; i++)
            {
                // Same stride as ReadTxLabels; each channel copies to channel × channel length.
                modbusMaster.ReadTxChannelLabelFast(i).CopyTo(result, i * GatewayMap.LabelsChannelLength);
            }

            return result;
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 100 UInt16 values from EnOceanModemModbus.Tx.label.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadTxChannelLabel(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.TxChannelsNumber);
            return modbusMaster.ReadOneChannelFromBlock(channel, GatewayMap.TxLabelsStart, GatewayMap.LabelsChannelLength);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 100 UInt16 values from EnOceanModemModbus.Tx.label.
        /// Reads them faster then ReadTxChannelLabel, but only the first 42 values are valid.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadTxChannelLabelFast(this IModbusMaster modbusMaster, int channel)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.TxChannelsNumber);
            var result = new ushort[GatewayMap.LabelsChannelLength];
            // Reads only the used registers; the zero tail keeps the full channel length.
            modbusMaster.ReadOneChannelFromBlock(channel, GatewayMap.TxLabelsStart, GatewayMap.LabelsChannelLength, GatewayMap.LabelsChannelUsedLength).CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Sends "Write multiple holding registers" modbus function,
        /// writes 100 UInt16 values to EnOceanModemModbus.Tx.label.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <param name="data">Written values.</param>
        public static void WriteTxChannelLabel(this IModbusMaster modbusMaster, int channel, ushort[] data)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.TxChannelsNumber);
            modbusMaster.WriteOneChannelToBlock(channel, GatewayMap.TxLabelsStart, GatewayMap.LabelsChannelLength, data);
        }

        /// <summary>
        /// Sends "Write multiple holding registers" modbus function,
        /// writes 42 UInt16 values to EnOceanModemModbus.Tx.label.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <param name="channel">Channel number.</param>
        /// <param name="data">Written values.</param>
        public static void WriteTxChannelLabelFast(this IModbusMaster modbusMaster, int channel, ushort[] data)
        {
            ThrowIfChannelOutOfRange(channel, GatewayMap.TxChannelsNumber);
            // Pads or trims to the used length without changing the caller's array; the rest of
            // the channel is not written.
            Array.Resize(ref data, GatewayMap.LabelsChannelUsedLength);
            modbusMaster.WriteOneChannelToBlock(channel, GatewayMap.TxLabelsStart, GatewayMap.LabelsChannelLength, data);
        }

        #region Private methods

        private static ushort[] ReadOneChannelFromBlock(this IModbusMaster modbusMaster, int channel, ushort blockStart, ushort channelLength)
        {
            // The address is blockStart + channel × channelLength. With start 1000, channel 2 and
            // length 10 it is 1020. The ushort cast wraps past 65535.
            return modbusMaster.Send03((ushort)(blockStart + (channel * channelLength)), channelLength);
        }

        private static void WriteOneChannelToBlock(this IModbusMaster modbusMaster, int channel, ushort blockStart, ushort channelLength, ushort[] data)
        {
            // Send16 writes data.Length registers; channelLength only positions the write and does
            // not limit it.
            modbusMaster.Send16((ushort)(blockStart + (channel * channelLength)), data);
        }

        private static ushort[] ReadOneChannelFromBlock(this IModbusMaster modbusMaster, int channel, ushort blockStart, ushort channelLength, ushort numOfRegs)
        {
            // Reads numOfRegs from the channel start, which may be fewer than the channel length.
            return modbusMaster.Send03((ushort)(blockStart + (channel * channelLength)), numOfRegs);
        }

        /// <summary>
        /// Valid channels are 0 to maxChannelNumber - 1.
        /// </summary>
        private static void ThrowIfChannelOutOfRange(int channel, int maxChannelNumber)
        {
            if (channel < 0 || channel >= maxChannelNumber)
            {
                throw new ArgumentException($"Channel must be a number from 0 to {maxChannelNumber - 1}", nameof(channel));
            }
        }
        #endregion
    }
}
