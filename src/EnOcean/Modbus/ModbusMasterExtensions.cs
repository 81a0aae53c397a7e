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
            return modbusMaster.Send03LargeBlock(0x0000, 40 * 10);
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
            ThrowIfChannelOutOfRange(channel, 40);
            return modbusMaster.ReadOneChannelFromBlock(channel, 0x0000, 10);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 400 UInt16 values from EnOceanModemModbus.Rx.id.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxID(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03LargeBlock(0x0190, 40 * 10);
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
            ThrowIfChannelOutOfRange(channel, 40);
            return modbusMaster.ReadOneChannelFromBlock(channel, 0x0190, 10);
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
            ThrowIfChannelOutOfRange(channel, 40);
            modbusMaster.WriteOneChannelToBlock(channel, 0x0190, 10, data);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 100 UInt16 values from EnOceanModemModbus.iEnO (TelegramLog).
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadTelegramLog(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03(0x0384, 100);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 40 UInt16 values from EnOceanModemModbus.iEnO (TelegramLog).
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadTelegramLogRx(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03(0x0384, 40);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 24 UInt16 values from EnOceanModemModbus.iEnO (TelegramLog).
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadTelegramLogTx(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03(0x03C0, 24);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 11 UInt16 values from EnOceanModemModbus.iEnO.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxChannelsIterator(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03(0x03B5, 11);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 70 UInt16 values from EnOceanModemModbus.iEnO.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadServiceRegisters(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03(0x03E8, 70);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 400 UInt16 values from EnOceanModemModbus.Rx.rData.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxRawData(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03LargeBlock(0x07D0, 40 * 10);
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
            ThrowIfChannelOutOfRange(channel, 40);
            return modbusMaster.ReadOneChannelFromBlock(channel, 0x07D0, 10);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 400 UInt16 values from EnOceanModemModbus.Rx.pressacData.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxPressacData(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03LargeBlock(0x0BB8, 40 * 10);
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
            ThrowIfChannelOutOfRange(channel, 40);
            return modbusMaster.ReadOneChannelFromBlock(channel, 0x0BB8, 10);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 1200 UInt16 values from EnOceanModemModbus.Tx.id.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadTxID(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03LargeBlock(0x1388, 60 * 20);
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
            ThrowIfChannelOutOfRange(channel, 60);
            return modbusMaster.ReadOneChannelFromBlock(channel, 0x1388, 20);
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
            ThrowIfChannelOutOfRange(channel, 60);
            modbusMaster.WriteOneChannelToBlock(channel, 0x1388, 20, data);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 4000 UInt16 values from EnOceanModemModbus.Rx.label.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadRxLabels(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03LargeBlock(0x2710, 40 * 100);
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
            var result = new ushort[40 * 100];
            for (int i = 0; i < 40; i++)
            {
                modbusMaster.ReadRxChannelLabelFast(i).CopyTo(result, i * 100);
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
            ThrowIfChannelOutOfRange(channel, 40);
            return modbusMaster.ReadOneChannelFromBlock(channel, 0x2710, 100);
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
            ThrowIfChannelOutOfRange(channel, 40);
            var result = new ushort[100];
            modbusMaster.ReadOneChannelFromBlock(channel, 0x2710, 100, 42).CopyTo(result, 0);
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
            ThrowIfChannelOutOfRange(channel, 40);
            modbusMaster.WriteOneChannelToBlock(channel, 0x2710, 100, data);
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
            ThrowIfChannelOutOfRange(channel, 40);
            Array.Resize(ref data, 42);
            modbusMaster.WriteOneChannelToBlock(channel, 0x2710, 100, data);
        }

        /// <summary>
        /// Sends "Read holding registers" modbus function,
        /// reads 6000 UInt16 values from EnOceanModemModbus.Tx.label.
        /// </summary>
        /// <param name="modbusMaster">This IModbusMaster.</param>
        /// <returns>Read values.</returns>
        public static ushort[] ReadTxLabels(this IModbusMaster modbusMaster)
        {
            return modbusMaster.Send03LargeBlock(0x36B0, 60 * 100);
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
            var result = new ushort[60 * 100];
            for (int i = 0; i < 60; i++)
            {
                modbusMaster.ReadTxChannelLabelFast(i).CopyTo(result, i * 100);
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
            ThrowIfChannelOutOfRange(channel, 60);
            return modbusMaster.ReadOneChannelFromBlock(channel, 0x36B0, 100);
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
            ThrowIfChannelOutOfRange(channel, 60);
            var result = new ushort[100];
            modbusMaster.ReadOneChannelFromBlock(channel, 0x36B0, 100, 42).CopyTo(result, 0);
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
            ThrowIfChannelOutOfRange(channel, 60);
            modbusMaster.WriteOneChannelToBlock(channel, 0x36B0, 100, data);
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
            ThrowIfChannelOutOfRange(channel, 60);
            Array.Resize(ref data, 42);
            modbusMaster.WriteOneChannelToBlock(channel, 0x36B0, 100, data);
        }

        #region Private methods

        private static ushort[] ReadOneChannelFromBlock(this IModbusMaster modbusMaster, int channel, ushort blockStart, ushort channelLength)
        {
            return modbusMaster.Send03((ushort)(blockStart + (channel * channelLength)), channelLength);
        }

        private static void WriteOneChannelToBlock(this IModbusMaster modbusMaster, int channel, ushort blockStart, ushort channelLength, ushort[] data)
        {
            modbusMaster.Send16((ushort)(blockStart + (channel * channelLength)), data);
        }

        private static ushort[] ReadOneChannelFromBlock(this IModbusMaster modbusMaster, int channel, ushort blockStart, ushort channelLength, ushort numOfRegs)
        {
            return modbusMaster.Send03((ushort)(blockStart + (channel * channelLength)), numOfRegs);
        }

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
