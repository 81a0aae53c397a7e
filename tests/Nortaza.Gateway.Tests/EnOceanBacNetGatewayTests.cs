using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Nortaza.Gateway.EnOcean;
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.Gateway.Stubs;
using Xunit;
using static Nortaza.Gateway.Tests.TestHelpers;

namespace Nortaza.Gateway.Tests
{
    public class EnOceanBacNetGatewayTests
    {
        static readonly GatewayFactory Factory = new GatewayFactory();

        // A 64-byte reply holding the given bytes from the given position on.
        static byte[] Reply(int start, params byte[] bytes)
        {
            var reply = new byte[64];
            bytes.CopyTo(reply, start);
            return reply;
        }

        // Channel reply: ID (ID0..ID3), EEP, manufacturer, V1, status, signal, counter, elapsed, string index.
        static byte[] ChannelReply(byte counter, byte eventByte = 0)
        {
            // The ID bytes come in reverse order: 4,3,2,1 is read as 01-02-03-04. 215 is read as
            // V1.
            var reply = Reply(2, 4, 3, 2, 1, 0xA5, 0x02, 0x05, 0x00, 0x02, 0x00, 215);
            // Signal 60 is read as -60. Index 7 at byte 29 is the string index that the {8,1,7}
            // reply answers with "Hall".
            reply[23] = 0; reply[24] = 60; reply[26] = counter; reply[28] = 9; reply[29] = 7;
            // A non-zero event byte makes the next poll read that channel; see the event-chain
            // test.
            reply[63] = eventByte;
            return reply;
        }

        [Fact]
        public void LoadConfig_ReadsGatewayIdNewDeviceSettingsAndChannels()
        {
            var device = new HidDeviceStandIn();
            // Bytes 1 to 4 are versions 1.2 and 3.4. The next twelve bytes form the device ID.
            device.SetReply(new byte[] { 0 }, Reply(1, 1, 2, 3, 4, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C));
            // The manufacturer bytes 0x00,0x02 are what the asserts read as Thermokon. 7 is the
            // counter, and 50 becomes signal -50.
            device.SetReply(new byte[] { 3 }, Reply(1, 4, 3, 2, 1, 0xA5, 0x02, 0x05, 0x00, 0x02, 0, 0, 7, 50));
            // Multi-byte fields are big-endian: 0,0,0x03,0xE8 is OffsetId 1000 and 0x01,0xF4 is
            // Timeout 500.
            device.SetReply(new byte[] { 7 }, Reply(1, 2, 0, 0, 0, 2, 3, 12, 0, 0, 0x03, 0xE8, 5, 1, 0x01, 0xF4, 3));
            device.SetReply(new byte[] { 1, 1 }, ChannelReply(1));
            device.SetReply(new byte[] { 8, 1, 7 }, Reply(3, 4, (byte)'H', (byte)'a', (byte)'l', (byte)'l'));
            var gateway = Factory.CreateEnOceanBacNet(device);

            gateway.LoadConfig(CancellationToken.None);

            var id = gateway.Data.GatewayID;
            Assert.Equal((new Version(1, 2), new Version(3, 4)), (id.SWVersion, id.HWVersion));
            Assert.Equal("0102-0304-0506-0708-090A-0B0C", id.DeviceID);
            var newDevice = gateway.Data.NewDevice;
            Assert.True(newDevice.FullInfoAvailable);
            Assert.Equal((EnOceanID.Parse("01-02-03-04"), Eep.Parse("A5-02-05"), Manufacturer.Thermokon, -50, 7),
                (newDevice.SenderID, newDevice.Eep, newDevice.Manufacturer, newDevice.Signal, newDevice.TelegramCounter));
            var settings = gateway.Data.GatewaySettings;
            Assert.Equal((BaudRate.BR19200, COV.Local, Repeater.OnLevel2, 12, 1000u, 500),
                (settings.BaudRate, settings.COVMode, settings.Repeater, settings.MstpAddress, settings.OffsetId, settings.Timeout));
            var channel = gateway.Data.RxChannels[0];
            Assert.Equal((EnOceanID.Parse("01-02-03-04"), Eep.Parse("A5-02-05"), Manufacturer.Thermokon),
                (channel.SenderID, channel.Eep, channel.Manufacturer));
            Assert.Equal((215, -60, 1, "Hall"), (channel.V1, channel.Signal, channel.Counter, channel.Name));
            Assert.False(channel.IsEmpty);
            // Channel numbers are 1-based, so RxChannels[0] is channel 1.
            var read = GatewayDataReader.GetHidReader(device).Read(gateway.Data.RxChannels.Take(1)).Single();
            Assert.Equal((1, EnOceanID.Parse("01-02-03-04")), (read.ChannelNumber, read.SenderID));

            // The older newDevice reference is asserted afterwards, so LoadConfig must refresh the
            // same NewDevice object rather than replace it.
            device.SetReply(new byte[] { 3 }, Reply(1, 4, 3, 2, 1, 0xF6, 15, 15, 0x27, 0x0F));
            gateway.LoadConfig(CancellationToken.None);
            Assert.False(newDevice.FullInfoAvailable);
            Assert.Equal((9999, 9999, Eep.Parse("F6-FF-FF")), (newDevice.Func, newDevice.Type, newDevice.Eep));
        }

        [Fact]
        public void PollNow_RaisesRxTelegramReceivedOnACounterChange_AndFollowsTheEventChain()
        {
            var device = new HidDeviceStandIn();
            device.SetReply(new byte[] { 1, 1 }, ChannelReply(1));
            device.SetReply(new byte[] { 1, 5 }, ChannelReply(1));
            var gateway = Factory.CreateEnOceanBacNet(device);
            var received = new List<RadioEventArgs>();
            gateway.RxTelegramReceived += (sender, e) => received.Add(e);
            var poller = gateway.GetPoller();

            // The first poll only records the counter, so it raises nothing.
            poller.PollNow();
            Assert.Empty(received);

            device.SetReply(new byte[] { 1, 1 }, ChannelReply(2, eventByte: 5));
            // Cleared so that only the second poll's requests are checked.
            device.Requests.Clear();
            poller.PollNow();

            var telegram = Assert.Single(received);
            Assert.Equal(2, ((RxChannel)telegram.Data).Counter);
            var channelRequests = device.Requests.Where(r => r[0] == 1).Select(r => r[1]);
            // Channel 1 is read first, then channel 5, which its event byte named.
            Assert.Equal(new byte[] { 1, 5 }, channelRequests);
        }

        [Fact]
        public void SaveAndClear_SendTheirCommands_AndChannelsOutside1To40AreRefused()
        {
            var device = new HidDeviceStandIn();
            var gateway = Factory.CreateEnOceanBacNet(device);
            var settings = new GatewaySettings { BaudRate = BaudRate.BR38400, COVMode = COV.Global, MstpAddress = 9, OffsetId = 0x01020304, Timeout = 300 };
            var channel = new RxChannel { SenderID = EnOceanID.Parse("01-02-03-04"), Eep = Eep.Parse("A5-02-05"), Manufacturer = Manufacturer.Thermokon };

            gateway.SaveGatewaySettings(settings);
            gateway.SaveRxChannel(channel, 3);

            // 9 is the MSTP address, 1,2,3,4 is OffsetId big-endian, and 0x01,0x2C is Timeout 300.
            Assert.Equal(new byte[] { 6, 3, 0, 0, 0, 3, 1, 9, 1, 2, 3, 4, 0, 0, 0x01, 0x2C }, device.Requests[0].Take(16));
            Assert.Equal(BaudRate.BR38400, gateway.Data.GatewaySettings.BaudRate);
            Assert.Equal(new byte[] { 4, 3, 1, 4, 3, 2, 1, 0xA5, 0x02, 0x05, 0x00, 0x02 }, device.Requests[1].Take(12));
            // Channel 3 lands at index 2 because numbering is 1-based.
            Assert.Equal(EnOceanID.Parse("01-02-03-04"), gateway.Data.RxChannels[2].SenderID);

            gateway.ClearRxChannel(3);

            Assert.Equal(new byte[] { 5, 3 }, device.Requests[2]);
            Assert.True(gateway.Data.RxChannels[2].IsEmpty);
            Assert.ThrowsAny<ArgumentException>(() => gateway.SaveRxChannel(channel, 0));
            Assert.ThrowsAny<ArgumentException>(() => gateway.SaveRxChannel(channel, 41));
            Assert.ThrowsAny<ArgumentException>(() => gateway.ClearRxChannel(0));
            Assert.ThrowsAny<ArgumentException>(() => gateway.ClearRxChannel(41));
            // Refused channel numbers send nothing, so the count stays at the three requests
            // above.
            Assert.Equal(3, device.Requests.Count);
        }

        [Fact]
        public void SaveConfigFrom_SendsTheSettingsAndOnlyTheChannelsThatDiffer()
        {
            var config = new EnOceanBacNetGatewayData();
            config.GatewaySettings.MstpAddress = 21;
            config.RxChannels[1].SenderID = EnOceanID.Parse("01-02-03-04");
            var source = Factory.CreateEnOceanBacNet(XmlCopy(config), new HidDeviceStandIn());
            var device = new HidDeviceStandIn();
            var gateway = Factory.CreateEnOceanBacNet(device);

            gateway.SaveConfigFrom(source, CancellationToken.None);

            // The settings are always sent. Of the channels, only channel 2 differs from the
            // target's empty ones.
            Assert.Equal(2, device.Requests.Count);
            Assert.Equal(new byte[] { 6, 21 }, new[] { device.Requests[0][0], device.Requests[0][7] });
            Assert.Equal(new byte[] { 4, 2, 1, 4, 3, 2, 1 }, device.Requests[1].Take(7));
            Assert.Equal(EnOceanID.Parse("01-02-03-04"), gateway.Data.RxChannels[1].SenderID);
        }
    }
}
