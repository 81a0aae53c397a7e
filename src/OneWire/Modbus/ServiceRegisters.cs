/*
 * Mirrors the gateway's service register block: SWVersion and HWVersion, the settings and Rx, Tx
 * and Err registers of the RS485, RS232 and USB ports, LinesPower, and two embedded new-device
 * blocks. FromRegisters and ToRegisters map each field to a fixed offset in the block. Each
 * writable setting's setter sends one register to the device before updating its cache.
 */
using System.Xml.Serialization;
using Nortaza.Gateway.EnOcean.Modbus;
using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;

namespace Nortaza.Gateway.OneWire.Modbus
{
    public class ServiceRegisters : GatewayData, IRawPortsProvider
    {
        public ServiceRegisters(IModbusMaster modbusMaster) : base(modbusMaster)
        {
            // Both new-device objects share this block's master, so their Command setters write to
            // the same device.
            StartAddress = GatewayMap.ServiceRegistersStart;
            NumberOfRegs = GatewayMap.ServiceRegistersLength;
            NewDeviceLine1 = NewDeviceData.CreateLine1(modbusMaster);
            NewDeviceLine2 = NewDeviceData.CreateLine2(modbusMaster);
        }

        /// <summary>
        /// Set only by FromRegisters or other internal code; no setter here sends them to the
        /// device.
        /// </summary>
        public ushort SWVersion { get; internal set; }
        public ushort HWVersion { get; internal set; }

        private ushort _rS485ModbusAddress;
        private ushort _rS485BaudRate;
        private ushort _rS485StopBits;
        private ushort _rS485Parity;

        public ushort RS485ModbusAddress
        {
            get { return _rS485ModbusAddress; }
            set
            {
                // Each setter's address is 1000 plus the field's offset in FromRegisters, here
                // offset 1; a change to one must be matched in the other.
                Send06(1001, value);
                _rS485ModbusAddress = value;
            }
        }

        public ushort RS485BaudRate
        {
            get { return _rS485BaudRate; }
            set
            {
                Send06(1002, value);
                _rS485BaudRate = value;
            }
        }

        public ushort RS485StopBits
        {
            get { return _rS485StopBits; }
            set
            {
                Send06(1005, value);
                _rS485StopBits = value;
            }
        }

        public ushort RS485Parity
        {
            get { return _rS485Parity; }
            set
            {
                Send06(1006, value);
                _rS485Parity = value;
            }
        }

        private ushort _rS485Delay;

        public ushort RS485Delay
        {
            get { return _rS485Delay; }
            set
            {
                // The delay registers sit past the port settings, at offset 53 here, written at
                // 1053.
                Send06(1053, value);
                _rS485Delay = value;
            }
        }

        /// <summary>
        /// Rx, Tx and Err are read-only here; only FromRegisters sets them.
        /// </summary>
        public ushort RS485Rx { get; private set; }
        public ushort RS485Tx { get; private set; }
        public ushort RS485Err { get; private set; }

        private ushort _rS232ModbusAddress;
        private ushort _rS232BaudRate;
        private ushort _rS232StopBits;
        private ushort _rS232Parity;

        public ushort RS232ModbusAddress
        {
            get { return _rS232ModbusAddress; }
            set
            {
                // The RS232 settings use 1003, 1004, 1007, 1008 and 1054, interleaved with the
                // RS485 ones.
                Send06(1003, value);
                _rS232ModbusAddress = value;
            }
        }

        public ushort RS232BaudRate
        {
            get { return _rS232BaudRate; }
            set
            {
                Send06(1004, value);
                _rS232BaudRate = value;
            }
        }

        public ushort RS232StopBits
        {
            get { return _rS232StopBits; }
            set
            {
                Send06(1007, value);
                _rS232StopBits = value;
            }
        }

        public ushort RS232Parity
        {
            get { return _rS232Parity; }
            set
            {
                Send06(1008, value);
                _rS232Parity = value;
            }
        }

        private ushort _rS232Delay;

        public ushort RS232Delay
        {
            get { return _rS232Delay; }
            set
            {
                Send06(1054, value);
                _rS232Delay = value;
            }
        }

        public ushort RS232Rx { get; private set; }
        public ushort RS232Tx { get; private set; }
        public ushort RS232Err { get; private set; }

        public ushort USBRx { get; private set; }
        public ushort USBTx { get; private set; }
        public ushort USBErr { get; private set; }

        private ushort _linesPower;

        public ushort LinesPower
        {
            get { return _linesPower; }
            set
            {
                // Written at 1055, matching offset 55.
                Send06(1055, value);
                _linesPower = value;
            }
        }

        /// <summary>
        /// Each new-device block takes six registers inside this block, at offsets 10–15 and 20–25.
        /// </summary>
        public NewDeviceData NewDeviceLine1 { get; private set; }

        public NewDeviceData NewDeviceLine2 { get; private set; }

        public override ushort StartAddress { get; }

        public override ushort NumberOfRegs { get; }

        public override void FromRegisters(ushort[] regs)
        {
            base.FromRegisters(regs);
            // regs must hold at least 56 entries, because 55 is the highest offset read.
            SWVersion = regs[00];
            HWVersion = regs[09];
            _rS485ModbusAddress = regs[01];
            _rS485BaudRate = regs[02];
            _rS485StopBits = regs[05];
            _rS485Parity = regs[06];
            _rS485Delay = regs[53];
            RS485Rx = regs[30];
            RS485Tx = regs[31];
            RS485Err = regs[32];
            _rS232ModbusAddress = regs[03];
            _rS232BaudRate = regs[04];
            _rS232StopBits = regs[07];
            _rS232Parity = regs[08];
            _rS232Delay = regs[54];
            RS232Rx = regs[40];
            RS232Tx = regs[41];
            RS232Err = regs[42];
            USBRx = regs[50];
            USBTx = regs[51];
            USBErr = regs[52];
            _linesPower = regs[55];
            // The nested blocks are filled from slices of this array, so their cached commands
            // change without any device write.
            NewDeviceLine1.FromRegisters(ArrayExtensions.GetRange(regs, 10, 6));
            NewDeviceLine2.FromRegisters(ArrayExtensions.GetRange(regs, 20, 6));
        }

        public override ushort[] ToRegisters()
        {
            var regs = base.ToRegisters();
            regs[00] = SWVersion;
            regs[09] = HWVersion;
            // Settings are read through their getters, which return cached values without any
            // device traffic.
            regs[01] = RS485ModbusAddress;
            regs[02] = RS485BaudRate;
            regs[05] = RS485StopBits;
            regs[06] = RS485Parity;
            regs[53] = RS485Delay;
            regs[30] = RS485Rx;
            regs[31] = RS485Tx;
            regs[32] = RS485Err;
            regs[03] = RS232ModbusAddress;
            regs[04] = RS232BaudRate;
            regs[07] = RS232StopBits;
            regs[08] = RS232Parity;
            regs[54] = RS232Delay;
            regs[40] = RS232Rx;
            regs[41] = RS232Tx;
            regs[42] = RS232Err;
            regs[50] = USBRx;
            regs[51] = USBTx;
            regs[52] = USBErr;
            regs[55] = LinesPower;
            // The nested blocks are copied back at the offsets they were read from, overwriting
            // those regions of the base array.
            NewDeviceLine1.ToRegisters().CopyTo(regs, 10);
            NewDeviceLine2.ToRegisters().CopyTo(regs, 20);
            return regs;
        }

        private void Send06(ushort addr, ushort data)
        {
            // Function 06 writes one register at an absolute address, not one relative to
            // StartAddress.
            ModbusMaster.Send06(addr, data);
        }
    }
}
