using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Nortaza.Gateway.EnOcean;
using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;
using Nortaza.Gateway.Stubs;
using Xunit;
using static Nortaza.Gateway.Tests.TestHelpers;

namespace Nortaza.Gateway.Tests
{
    public class EnOceanModbusGatewayTests
    {
        static readonly GatewayFactory Factory = new GatewayFactory();

        /// <summary>
        /// Each Rx channel takes ten registers from 400: ID at +0 to +3 in reverse byte order, EEP
        /// at +4 to +6, manufacturer at +7. For example, channel 3 starts at 430.
        /// </summary>
        static void WriteRxChannel(ushort[] registers, int channel, string id, string eep, ushort manufacturer = 0)
        {
            EnOceanID.Parse(id).ToRegisters().CopyTo(registers, 400 + 10 * channel);
            Eep.Parse(eep).ToRegisters().CopyTo(registers, 404 + 10 * channel);
            registers[407 + 10 * channel] = manufacturer;
        }

        [Fact]
        public void LoadConfig_ReadsVersionsPortChannelsAndDevices()
        {
            var memory = new ModbusRegisterMemory();
            var r = memory.Registers;
            // Versions are major * 100 + minor: 102 is 1.2 and 310 is 3.10.
            r[1000] = 102; r[1009] = 310;
            // The baud rate is counted in hundreds, so 192 is 19200. The Settings test confirms
            // this with 384 for 38400.
            r[1001] = 7; r[1002] = 192; r[1005] = 2; r[1006] = 2; r[1053] = 15;
            WriteRxChannel(r, 0, "01-02-03-04", "A5-02-05", 0x002);
            // Labels sit 100 registers apart from 10000. The Save test finds channel 3's label at
            // 10300.
            new ushort[] { 0, 3, 'A', 'B', 'C' }.CopyTo(r, 10000);
            WriteRxChannel(r, 1, "01-02-03-04", "F6-02-01");
            // An all-0xFF ID marks a channel as empty. Clearing a channel writes this same ID
            // back.
            WriteRxChannel(r, 2, "FF-FF-FF-FF", "00-00-00");
            var gateway = Factory.CreateInterpretedEnOceanModbus(memory);

            gateway.LoadConfig(CancellationToken.None);

            Assert.Equal(new Version(1, 2), gateway.SWVersion);
            Assert.Equal(new Version(3, 10), gateway.HWVersion);
            var port = gateway.RS485;
            Assert.Equal((7, BaudRate.BR19200, StopBits.Two, Parity.Even, (ushort)15),
                (port.ModbusAddress, port.BaudRate, port.StopBits, port.Parity, port.Delay));
            var channel = gateway.RxChannels[0];
            Assert.Equal(EnOceanID.Parse("01-02-03-04"), channel.SenderID);
            Assert.Equal(Eep.Parse("A5-02-05"), channel.Eep);
            Assert.Equal(Manufacturer.Thermokon, channel.Manufacturer);
            Assert.Equal("ABC", channel.Label);
            Assert.False(channel.IsEmpty);
            Assert.True(gateway.RxChannels[2].IsEmpty);
            var device = gateway.Devices[0];
            Assert.Equal(EnOceanID.Parse("01-02-03-04"), device.ID);
            // Channels 0 and 1 share a sender ID, so they group under one device.
            Assert.Equal(new[] { 0, 1 }, device.RxChannels.Select(ch => ch.ChannelNumber));

            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            Assert.Throws<OperationCanceledException>(() => gateway.LoadConfig(cancelled.Token));
        }

        class TelegramLog : ITelegramLog<TelegramLogItem>
        {
            public readonly List<TelegramLogItem> Items = new List<TelegramLogItem>();
            public void Write(IEnumerable<TelegramLogItem> items) => Items.AddRange(items);
        }

        [Fact]
        public void PollNow_RefreshesValuesAndRawData_AndLogsTheQueuedTelegram()
        {
            var memory = new ModbusRegisterMemory();
            var r = memory.Registers;
            WriteRxChannel(r, 0, "01-02-03-04", "D2-01-01");
            WriteRxChannel(r, 1, "05-06-07-08", "A5-02-05");
            // Channel 0's signal, counter and status, where 0 reads as ErrorCode.Ok.
            new ushort[] { 60, 5, 0, 0 }.CopyTo(r, 6);
            // Compressed raw data packs two bytes per register, low byte first. 0x2211 gives
            // 0x11,0x22, and RawData is padded to 12 bytes.
            new ushort[] { 0x0201, 0x0403, 0xD2, 0x2211, 0x4433 }.CopyTo(r, 2000);
            // Channel 1's raw data uses one byte per register and is not padded.
            new ushort[] { 1, 2, 3, 4, 0xA5, 0x11, 0x22, 0x33, 0x44 }.CopyTo(r, 2010);
            r[900] = 1;
            // A queued telegram: sender 05-06-07-08, EEP A5-02-05, and last word 1, which is the
            // channel the log item reports.
            new ushort[] { 8, 7, 6, 5, 0xA5, 2, 5, 1 }.CopyTo(r, 911);
            r[960] = 0xFF;
            // 0xFFFF in 1011 is what the asserts read as CommandOK.
            r[1011] = 0xFFFF;
            new ushort[] { 4, 3, 2, 1, 0xA5, 2, 5, 0x002, 70, 3 }.CopyTo(r, 1012);
            // 1030 is offset 30 of the service block, the RS485 Rx counter.
            r[1030] = 11;
            var gateway = Factory.CreateInterpretedEnOceanModbus(memory);
            var log = new TelegramLog();
            gateway.Log = log;
            gateway.LoadConfig(CancellationToken.None);

            gateway.GetPoller().PollNow();

            var compressed = gateway.RxChannels[0];
            Assert.Equal((60, 5, ErrorCode.Ok), (compressed.Signal, compressed.Counter, compressed.Status));
            Assert.Equal(EnOceanID.Parse("04-03-02-01"), compressed.RawSenderID);
            Assert.Equal(0xD2, compressed.RawRorg);
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44, 0, 0, 0, 0, 0, 0, 0, 0 }, compressed.RawData);
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, gateway.RxChannels[1].RawData);
            Assert.Equal(CommandResult.CommandOK, gateway.CommandResult);
            Assert.Equal(11, gateway.RS485.PortCounters.Rx);
            var newDevice = gateway.NewDevice;
            Assert.Equal((EnOceanID.Parse("01-02-03-04"), Eep.Parse("A5-02-05"), Manufacturer.Thermokon, 70, 3),
                (newDevice.SenderID, newDevice.Eep, newDevice.Manufacturer, newDevice.SignalStrength, newDevice.TelegramCounter));
            Assert.True(newDevice.IsFuncTypeKnown);
            var item = Assert.Single(log.Items);
            Assert.Equal((1, MessageDirection.Rx), (item.Channel, item.Direction));
            Assert.Equal(EnOceanID.Parse("05-06-07-08"), item.SenderID);
            Assert.Equal(Eep.Parse("A5-02-05"), item.Eep);

            // Func and type of 9999 make IsFuncTypeKnown false.
            r[1017] = r[1018] = 9999;
            gateway.GetPoller().PollNow();
            Assert.False(newDevice.IsFuncTypeKnown);
        }

        [Fact]
        public void Polling_RaisesVolatileEventsUntilStopped_AndBeginUpdateHoldsEventsBack()
        {
            var gateway = Factory.CreateInterpretedEnOceanModbus(new ModbusRegisterMemory());
            var events = new List<DataRefreshedType>();
            gateway.DataRefreshed += (sender, e) => { lock (events) events.Add(e.EventType); };
            var poller = gateway.GetPoller();

            gateway.BeginUpdate();
            poller.PollNow();
            Assert.Empty(events);
            gateway.EndUpdate();
            // Events held back by BeginUpdate come out as one ConfigData event.
            Assert.Equal(new[] { DataRefreshedType.ConfigData }, events);

            poller.StartPolling();
            // At the default 666 ms interval, 1500 ms covers at least two ticks.
            Thread.Sleep(1500);
            poller.StopPolling();
            // This wait lets a poll already running finish before the list is cleared.
            Thread.Sleep(200);
            lock (events)
            {
                Assert.Contains(DataRefreshedType.VolatileData, events);
                events.Clear();
            }
            Thread.Sleep(1000);
            Assert.Empty(events);
        }

        [Fact]
        public void SaveAndClearChannels_WriteTheirRegisters()
        {
            var memory = new ModbusRegisterMemory();
            var r = memory.Registers;
            // After these four words are loaded, the asserts find FF-AA-BB-80 as TxChannels[2]'s
            // sender, not the sender given in tx.
            new ushort[] { 0x80, 0xBB, 0xAA, 0xFF }.CopyTo(r, 1024);
            var gateway = Factory.CreateInterpretedEnOceanModbus(memory);
            gateway.LoadConfig(CancellationToken.None);
            var rx = new RxChannel { SenderID = EnOceanID.Parse("01-02-03-04"), Eep = Eep.Parse("A5-02-05"), Label = "Hall" };
            var tx = new TxChannel { SenderID = EnOceanID.Parse("01-02-03-04"), DestinationID = EnOceanID.Parse("05-06-07-08") };

            gateway.SaveRxChannel(rx, 3);
            gateway.SaveTxChannel(tx, 2);

            Assert.Equal(new ushort[] { 4, 3, 2, 1, 0xA5, 2, 5 }, Range(r, 430, 7));
            Assert.Equal(new ushort[] { 'H', 'a', 'l', 'l', 0 }, Range(r, 10300, 5));
            Assert.Equal("Hall", gateway.RxChannels[3].Label);
            Assert.Equal(new ushort[] { 0x80, 0xBB, 0xAA, 0xFF, 8, 7, 6, 5 }, Range(r, 5040, 8));
            Assert.Equal(EnOceanID.Parse("FF-AA-BB-80"), gateway.TxChannels[2].SenderID);

            gateway.ClearRxChannel(3);
            gateway.ClearTxChannel(2);

            Assert.Equal(new ushort[] { 0xFF, 0xFF, 0xFF, 0xFF }, Range(r, 430, 4));
            Assert.True(gateway.RxChannels[3].IsEmpty);
            Assert.Equal(new ushort[8], Range(r, 5040, 8));
            // Rx channels 0 to 39 and Tx channels 0 to 59 are accepted. These bounds are refused
            // before any write.
            Assert.Throws<ArgumentException>(() => gateway.SaveRxChannel(rx, 40));
            Assert.Throws<ArgumentException>(() => gateway.SaveTxChannel(tx, 60));
            Assert.Throws<ArgumentException>(() => gateway.ClearRxChannel(40));
            Assert.Throws<ArgumentException>(() => gateway.ClearTxChannel(60));

            // Built straight on a FailingMaster rather than through Factory, whose master retries.
            // Here the first failure reaches the caller.
            var writer = new EnOcean.Modbus.GatewayDataWriter(new FailingMaster(memory, 1));
            Assert.Throws<Exception>(() => writer.WriteDataOneChannel(Factory.CreateRawEnOceanModbus(memory).RxChannelListID[3], false));
        }

        [Fact]
        public void SaveNewAndRemove_SendTheCommandAndReturnItsResult()
        {
            var memory = new ModbusRegisterMemory();
            var r = memory.Registers;
            r[1011] = 0xFFFF;
            var gateway = Factory.CreateInterpretedEnOceanModbus(memory);

            Assert.Equal(CommandResult.CommandOK, gateway.SaveNew(5));
            // Command register: the high byte is the command (0x09 save, 0x0F remove) and the low
            // byte is the channel.
            Assert.Equal(0x0905, r[1010]);
            Assert.Equal(CommandResult.CommandOK, gateway.Remove(5));
            Assert.Equal(0x0F05, r[1010]);
            gateway.SaveNew(6, Eep.Parse("A5-02-05"));
            Assert.Equal(0x0906, r[1010]);
            // The EEP for channel 6 sits at 404 + 60 = 464.
            Assert.Equal(new ushort[] { 0xA5, 2, 5 }, Range(r, 464, 3));
        }

        [Fact]
        public void Settings_WriteTheServiceRegisters()
        {
            var memory = new ModbusRegisterMemory();
            var r = memory.Registers;
            var gateway = Factory.CreateInterpretedEnOceanModbus(memory);

            gateway.RS485 = new Port { ModbusAddress = 3, BaudRate = BaudRate.BR38400, StopBits = StopBits.Two, Parity = Parity.Odd, Delay = 20 };
            gateway.Repeater = Repeater.OnLevel2;
            gateway.LearnMode = 7;
            gateway.CrcSwitch = OnOff.On;

            // Address 3, baud 384, two RS232 words left at zero, stop bits 2, and parity 1 for
            // Odd.
            Assert.Equal(new ushort[] { 3, 384, 0, 0, 2, 1 }, Range(r, 1001, 6));
            Assert.Equal(20, r[1053]);
            // Repeater 2 (OnLevel2), learn mode 7 and CRC switch 1 (On).
            Assert.Equal((2, 7, 1), (r[1060], r[1061], r[1065]));
        }

        [Fact]
        public void WholeConfiguration_SurvivesXml_AndOnlyChangedChannelsAreSaved()
        {
            var source = new ModbusRegisterMemory();
            WriteRxChannel(source.Registers, 0, "01-02-03-04", "A5-02-05", 0x002);
            var gateway = Factory.CreateInterpretedEnOceanModbus(source);
            gateway.LoadConfig(CancellationToken.None);
            var copy = XmlCopy((InterpretedEnOceanModbusGateway)gateway);
            var target = new ModbusRegisterMemory();
            var targetGateway = Factory.CreateInterpretedEnOceanModbus(target);
            targetGateway.LoadConfig(CancellationToken.None);
            // The target gateway's cached data still shows channel 1 equal to the source. The save
            // therefore skips channel 1 and leaves this register alone.
            target.Registers[410] = 0x77;

            targetGateway.SaveConfigFrom(copy, CancellationToken.None);

            Assert.Equal(Range(source.Registers, 400, 8), Range(target.Registers, 400, 8));
            Assert.Equal(0x77, target.Registers[410]);

            var raw = Factory.CreateRawEnOceanModbus(source);
            raw.LoadConfig(CancellationToken.None);
            var rawCopy = Factory.CreateRawEnOceanModbus(new ModbusRegisterMemory());
            rawCopy.GetConfigFrom(raw);
            // GetConfigFrom copies raw data between objects without reading either device.
            Assert.Equal(raw.RxChannelListID[0].ToRegisters(), rawCopy.RxChannelListID[0].ToRegisters());
        }

        [Fact]
        public void FactoryMaster_RetriesTransientFailures_AndSurfacesLastingOnes()
        {
            var memory = new ModbusRegisterMemory();
            memory.Registers[1000] = 102;

            // Two failures are absorbed by retries. int.MaxValue failures surface as IOException.
            var gateway = Factory.CreateInterpretedEnOceanModbus(new FailingMaster(memory, 2));
            gateway.LoadConfig(CancellationToken.None);
            Assert.Equal(new Version(1, 2), gateway.SWVersion);

            var broken = Factory.CreateInterpretedEnOceanModbus(new FailingMaster(memory, int.MaxValue));
            Assert.Throws<IOException>(() => broken.LoadConfig(CancellationToken.None));
        }

        [Fact]
        public void EnOceanIDAndEep_ConvertBetweenTextAndRegisters()
        {
            Assert.Equal(new ushort[] { 4, 3, 2, 1 }, EnOceanID.Parse("01-02-03-04").ToRegisters());
            Assert.Equal("01-02-03-04", new EnOceanID(new ushort[] { 4, 3, 2, 1 }).ToString());
            Assert.Equal(new ushort[] { 0xA5, 2, 5 }, Eep.Parse("A5-02-05").ToRegisters());
            // A func or type of 9999 prints as FF.
            Assert.Equal("F6-FF-FF", new Eep(new ushort[] { 0xF6, 9999, 9999 }).ToString());
            Assert.Throws<ArgumentException>(() => EnOceanID.Parse("01-02-03"));
            Assert.Throws<ArgumentException>(() => Eep.Parse("A5-02-XY"));
        }
    }
}
