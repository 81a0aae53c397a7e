/*
 * Models one line's new-device register block: register 0 is the command, 1 its result and 2–5 a
 * ROM code. ServiceRegisters creates one instance per line and fills it from a slice of its own
 * registers. Only setting Command writes to the device.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;
using System;
using System.Collections.Generic;

namespace Nortaza.Gateway.OneWire.Modbus
{
    public class NewDeviceData : GatewayData
    {
        private ushort _command;

        public static NewDeviceData CreateLine1(IModbusMaster modbusMaster)
        {
            return new NewDeviceData(modbusMaster, GatewayMap.NewDeviceLine1Start);
        }

        public static NewDeviceData CreateLine2(IModbusMaster modbusMaster)
        {
            return new NewDeviceData(modbusMaster, GatewayMap.NewDeviceLine2Start);
        }

        public static NewDeviceData Null
        {
            // Each access builds a fresh instance on the null master, with start address
            // ushort.MaxValue.
            get { return new NewDeviceData(NullModbusMaster.Instance(), ushort.MaxValue); }
        }

        private NewDeviceData(IModbusMaster modbusMaster, ushort startAddr) : base(modbusMaster)
        {
            StartAddress = startAddr;
            NumberOfRegs = GatewayMap.NewDeviceLength;
        }

        public ushort[] RomCode { get; private set; } = new ushort[4];

        public ushort Command
        {
            get { return _command; }
            set
            {
                // The command sits at the block's first register, so it is written alone with a
                // single-register write before the cache changes.
                Send06(StartAddress, value);
                _command = value;
            }
        }

        public ushort CommandResult { get; private set; }

        public override ushort StartAddress { get; }

        public override ushort NumberOfRegs { get; }

        public override void FromRegisters(ushort[] regs)
        {
            base.FromRegisters(regs);
            // The command is cached directly here, so loading registers never sends a command to
            // the device.
            _command = regs[0];
            CommandResult = regs[1];
            RomCode = ArrayExtensions.GetRange(regs, 2, 4);
        }

        public override ushort[] ToRegisters()
        {
            var regs = base.ToRegisters();
            regs[0] = Command;
            regs[1] = CommandResult;
            RomCode.CopyTo(regs, 2);
            return regs;
        }

        private void Send06(ushort addr, ushort data)
        {
            ModbusMaster.Send06(addr, data);
        }
    }
}
