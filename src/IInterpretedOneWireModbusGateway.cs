/*
 * Decoded view of a one-wire Modbus gateway built over the raw one-wire gateway. It exposes
 * versions, port settings reused from the EnOcean Modbus types, line power, per-line new-device
 * records, channels and found ROM codes. Channels can be saved or cleared by number.
 */
using Nortaza.Gateway.EnOcean;
using Nortaza.Gateway.OneWire.Modbus.Interpreted;
using System;
using System.Collections.Generic;

namespace Nortaza.Gateway
{
    public interface IInterpretedOneWireModbusGateway:IModbusGateway
    {
        IRawOneWireModbusGateway RawOneWireModbusGateway { get; }

        Version SWVersion { get; }
        Version HWVersion { get; }
        EnOcean.Modbus.EnOcModbus.Port RS485 { get; set; }
        EnOcean.Modbus.EnOcModbus.Port RS232 { get; set; }
        EnOcean.Modbus.EnOcModbus.Port USB { get; }
        LinesPower LinesPower { get; set; }

        NewDevice NewDeviceLine1 { get; }
        NewDevice NewDeviceLine2 { get; }

        List<Channel> Channels { get; }

        List<FoundRomCode> FoundRomCodes { get; }

        void ClearChannel(int chNumber);
        void SaveChannel(Channel channel);
        void SaveChannel(Channel channel, int chNumber);
    }
}
