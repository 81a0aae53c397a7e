using System;
using System.Linq;
using System.Threading;
using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;
using BaudRate = Nortaza.Gateway.EnOcean.Modbus.EnOcModbus.BaudRate;
using Parity = Nortaza.Gateway.EnOcean.Modbus.EnOcModbus.Parity;
using StopBits = Nortaza.Gateway.EnOcean.Modbus.EnOcModbus.StopBits;
using Nortaza.Gateway.OneWire.Modbus.Interpreted;
using Nortaza.Gateway.Stubs;
using Xunit;
using static Nortaza.Gateway.Tests.TestHelpers;
using CommandResult = Nortaza.Gateway.OneWire.Modbus.Interpreted.CommandResult;
using ErrorCode = Nortaza.Gateway.OneWire.Modbus.Interpreted.ErrorCode;

namespace Nortaza.Gateway.Tests
{
    public class OneWireModbusGatewayTests
    {
        static readonly GatewayFactory Factory = new GatewayFactory();
        static readonly RomCode Thermometer = RomCode.Parse("28FF112233445566");

        [Fact]
        public void LoadConfig_ReadsVersionsLinesPowerAndChannels()
        {
            var memory = new ModbusRegisterMemory();
            var r = memory.Registers;
            // Versions are stored as major*100+minor (105 → 1.5, 200 → 2.0); register 1055 holds
            // the lines power mode.
            r[1000] = 105; r[1009] = 200; r[1055] = 1;
            Thermometer.ToRegisters().CopyTo(r, 0);
            new ushort[] { 0, 4, 'R', 'o', 'o', 'm' }.CopyTo(r, 10000);
            // RomCode.Max in channel 1's registers is what marks that channel as empty.
            RomCode.Max.ToRegisters().CopyTo(r, 10);
            var gateway = Factory.CreateInterpretedOneWireModbus(memory);

            gateway.LoadConfig(CancellationToken.None);

            Assert.Equal(new Version(1, 5), gateway.SWVersion);
            Assert.Equal(new Version(2, 0), gateway.HWVersion);
            Assert.Equal(LinesPower.PowerOn, gateway.LinesPower);
            Assert.Equal(Thermometer, gateway.Channels[0].RomCode);
            Assert.Equal("Room", gateway.Channels[0].Label);
            Assert.False(gateway.Channels[0].IsEmpty);
            Assert.True(gateway.Channels[1].IsEmpty);
        }

        [Fact]
        public void PollNow_RefreshesStatusErrorCounterFoundRomCodesAndNewDevice()
        {
            var memory = new ModbusRegisterMemory();
            var r = memory.Registers;
            Thermometer.ToRegisters().CopyTo(r, 0);
            // Offset 9 of a channel's ten-register block is its status; the error counters start
            // at 5000, one per channel.
            r[9] = 2;
            r[5000] = 3;
            // Found ROM codes are five registers each from 1100 (ROM code, then index), so 1105 is
            // entry 1.
            Thermometer.ToRegisters().Concat(new ushort[] { 4 }).ToArray().CopyTo(r, 1105);
            new ushort[] { 0x7FF, 0xFFFF }.Concat(Thermometer.ToRegisters()).ToArray().CopyTo(r, 1010);
            var gateway = Factory.CreateInterpretedOneWireModbus(memory);
            gateway.LoadConfig(CancellationToken.None);

            gateway.GetPoller().PollNow();

            Assert.Equal(ErrorCode.ShortCircuit, gateway.Channels[0].Status);
            Assert.Equal(3, gateway.Channels[0].ErrorCounter);
            Assert.Equal(3, gateway.RawOneWireModbusGateway.ListErrorCounter[0].Value);
            var found = gateway.FoundRomCodes[1];
            Assert.Equal((Thermometer, 4, false), (found.RomCode, found.Index, found.IsEmpty));
            var line1 = gateway.NewDeviceLine1;
            Assert.Equal(Command.GetFindAllCommand(), line1.Command);
            Assert.Equal(CommandResult.CommandOk, line1.CommandResult);
            Assert.Equal(Thermometer, line1.RomCode);
        }

        [Fact]
        public void Commands_AreWrittenToTheirLine_AndBadChannelOrIndexIsRefused()
        {
            var memory = new ModbusRegisterMemory();
            var gateway = Factory.CreateInterpretedOneWireModbus(memory);

            gateway.NewDeviceLine1.Command = Command.GetFindAllCommand();
            gateway.NewDeviceLine2.Command = Command.GetSaveFoundCommand(3, 2);

            Assert.Equal(0x7FF, memory.Registers[1010]);
            Assert.Equal(0x8203, memory.Registers[1020]);
            Assert.Throws<ArgumentException>(() => Command.GetSaveNewCommand(40));
            Assert.Throws<ArgumentException>(() => Command.GetSaveFoundCommand(0, 40));
        }

        [Fact]
        public void SaveAndClearChannels_WriteTheirRegisters_AndErrorCounterResets()
        {
            var memory = new ModbusRegisterMemory();
            var r = memory.Registers;
            Thermometer.ToRegisters().CopyTo(r, 1110);
            r[5003] = 9;
            var gateway = Factory.CreateInterpretedOneWireModbus(memory);
            // PollNow refreshes the found ROM codes even without LoadConfig.
            gateway.GetPoller().PollNow();
            var channel = gateway.FoundRomCodes[2].ToChannel();
            channel.Label = "Boiler";

            gateway.SaveChannel(channel, 5);

            Assert.Equal(Thermometer.ToRegisters(), Range(r, 50, 4));
            // Labels are one character per register from 10000 + 100 × channel, ended by a zero.
            Assert.Equal(new ushort[] { 'B', 'o', 'i', 'l', 'e', 'r', 0 }, Range(r, 10500, 7));
            Assert.Equal(Thermometer, gateway.Channels[5].RomCode);

            gateway.ClearChannel(5);

            // Clearing writes RomCode.Max, the same marker LoadConfig reads as empty.
            Assert.Equal(RomCode.Max.ToRegisters(), Range(r, 50, 4));
            Assert.Throws<ArgumentException>(() => gateway.SaveChannel(channel, 40));
            Assert.Throws<ArgumentException>(() => gateway.ClearChannel(40));

            gateway.RawOneWireModbusGateway.ListErrorCounter[3].Reset();
            Assert.Equal(0, r[5003]);

            var writer = new OneWire.Modbus.GatewayDataWriter(new FailingMaster(memory, 1));
            // Assert.Throws matches the exact type, so the writer must wrap the IOException from
            // the first request in a plain Exception.
            Assert.Throws<Exception>(() => writer.WriteDataOneChannel(gateway.RawOneWireModbusGateway.ListChannelLabel[5], false));
        }

        [Fact]
        public void Settings_AndWholeConfiguration_AreWritten()
        {
            var source = new ModbusRegisterMemory();
            Thermometer.ToRegisters().CopyTo(source.Registers, 0);
            var gateway = Factory.CreateInterpretedOneWireModbus(source);
            gateway.LoadConfig(CancellationToken.None);

            gateway.RS485 = new Port { ModbusAddress = 4, BaudRate = BaudRate.BR9600, StopBits = StopBits.One, Parity = Parity.Even, Delay = 5 };
            gateway.LinesPower = LinesPower.TryPowerOffEveryMinute;

            // The baud rate is stored in hundreds: 9600 → 96.
            Assert.Equal(new ushort[] { 4, 96, 0, 0, 1, 2 }, Range(source.Registers, 1001, 6));
            Assert.Equal((5, 2), (source.Registers[1053], source.Registers[1055]));

            var copy = XmlCopy((InterpretedOneWireModbusGateway)gateway);
            var target = new ModbusRegisterMemory();
            var targetGateway = Factory.CreateInterpretedOneWireModbus(target);
            targetGateway.LoadConfig(CancellationToken.None);
            target.Registers[10] = 0x77;

            targetGateway.SaveConfigFrom(copy, CancellationToken.None);

            Assert.Equal(Thermometer.ToRegisters(), Range(target.Registers, 0, 4));
            // Register 10 keeping 0x77 shows that saving this copy leaves channel 1's ROM
            // registers untouched.
            Assert.Equal(0x77, target.Registers[10]);
        }

        [Fact]
        public void RomCode_ConvertsBetweenTextAndRegisters()
        {
            // Each register holds two bytes of the text, first byte high.
            Assert.Equal(new ushort[] { 0x28FF, 0x1122, 0x3344, 0x5566 }, Thermometer.ToRegisters());
            Assert.Equal("28FF112233445566", RomCode.CreateFromRegisters(Thermometer.ToRegisters()).ToString());
            // Lower-case hex is accepted.
            Assert.True(RomCode.TryParse("28ff112233445566", out var parsed));
            Assert.Equal(Thermometer, parsed);
            Assert.False(RomCode.TryParse("28FF", out _));
            Assert.Throws<ArgumentException>(() => RomCode.Parse("28FF11223344556Z"));
        }
    }
}
