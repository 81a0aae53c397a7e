/*
 * Decoded view of an EnOcean-to-Modbus gateway layered on a raw register gateway. It exposes
 * versions, port and transceiver settings, command handling, learn mode, and typed receive,
 * transmit and device lists. Save, clear and remove methods change single channels or devices by
 * index.
 */
using Nortaza.Gateway.EnOcean;
using Nortaza.Gateway.EnOcean.Modbus;
using System;
using System.Collections.Generic;
using EnOcC = Nortaza.Gateway.EnOcean.Modbus.EnOcModbus.ConvUtils;
using EnOcModbus = Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;

namespace Nortaza.Gateway
{
    public interface IInterpretedEnOceanModbusGateway:IModbusGateway
    {
        IRawEnOceanModbusGateway RawEnOceanModbusGateway { get; }

        Version SWVersion { get; }
        Version HWVersion { get; }

        EnOcModbus.Transceiver Transceiver { get; }

        EnOcModbus.Port RS485 { get; set; }
        EnOcModbus.Port RS232 { get; set; }
        EnOcModbus.Port USB { get; }

        /// <summary>
        /// Command is writable and CommandResult read-only; SaveNew and Remove also return a
        /// CommandResult directly.
        /// </summary>
        ushort Command { get; set; }
        EnOcModbus.CommandResult CommandResult { get; }

        EnOcModbus.Repeater Repeater { get; set; }

        ushort LearnMode { get; set; }

        EnOcModbus.OnOff CrcSwitch { get; set; }

        EnOcModbus.NewDevice NewDevice { get; }

        List<EnOcModbus.RxChannel> RxChannels { get; }
        List<EnOcModbus.TxChannel> TxChannels { get; }

        List<EnOcModbus.Device> Devices { get; }

        /// <summary>
        /// Log is settable, so the caller decides where batches of telegram log items are written.
        /// </summary>
        ITelegramLog<EnOcModbus.TelegramLogItem> Log { get; set; } 

        EnOcModbus.CommandResult SaveNew(byte index);

        EnOcModbus.CommandResult SaveNew(byte index, Eep eep);

        void SaveRxChannel(EnOcModbus.RxChannel channel);

        void SaveRxChannel(EnOcModbus.RxChannel channel, int chNumber);

        void SaveTxChannel(EnOcModbus.TxChannel channel);

        void SaveTxChannel(EnOcModbus.TxChannel channel, int chNumber);

        EnOcModbus.CommandResult Remove(byte index);

        void ClearRxChannel(byte index);

        void ClearTxChannel(byte index);

    }
}
