using System.Threading;
using Nortaza.Gateway.EnOcean;
using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;
using Nortaza.Gateway.Stubs;
using Xunit;

namespace Nortaza.Gateway.Tests
{
    public class InterpretationTests
    {
        [Fact]
        public void EnOceanRxValues_AreInterpretedByTheChannelsProfile_OrByTheNullProfile()
        {
            var memory = new ModbusRegisterMemory();
            // The transceiver ID sits in registers 1024–1027 lowest byte first, so 04,03,02,FF
            // reads back as FF-02-03-04.
            new ushort[] { 0x04, 0x03, 0x02, 0xFF }.CopyTo(memory.Registers, 1024);
            // Channel 0's profile bytes start at 404 and channel 1's at 414, so channel blocks are
            // ten registers apart, like the values at 0 and 10.
            new ushort[] { 0xA5, 0x02, 0x05 }.CopyTo(memory.Registers, 404);
            // Raw 215 is shown as 21.5 °C, one decimal step per unit.
            memory.Registers[0] = 215;
            new ushort[] { 0xA5, 0x7E, 0x7E }.CopyTo(memory.Registers, 414);
            memory.Registers[10] = 7;
            memory.Registers[11] = 40000;
            var gateway = new GatewayFactory().CreateInterpretedEnOceanModbus(memory);

            gateway.LoadConfig(CancellationToken.None);
            gateway.GetPoller().PollNow();

            Assert.Equal(EnOceanID.Parse("FF-02-03-04"), gateway.Transceiver.ID);
            var temperature = gateway.RxChannels[0].ValuesI;
            Assert.Equal("Temperature sensor, range 0 °C to +40 °C", temperature.Label);
            Assert.Equal("Temperature", temperature[0].Name);
            // Interpolation formats 21.5 with the current culture, matching how the gateway
            // formats the text.
            Assert.Equal($"{21.5} °C", temperature[0].Text);
            var unknown = gateway.RxChannels[1].ValuesI;
            Assert.Equal("Unknown profile", unknown.Label);
            Assert.Equal("Value 1", unknown[0].Name);
            Assert.Equal(7, unknown[0].Raw);
            // 40000 stays positive, so raw values are unsigned; with no unit the text ends in the
            // separating space.
            Assert.Equal("40000 ", unknown[1].Text);
        }

        [Fact]
        public void OneWireValues_AreInterpretedByTheRomCodesFamily_AndConvertBackToRaw()
        {
            var memory = new ModbusRegisterMemory();
            // ROM code 2811… has family 28, so register 4 is read as a temperature in sixteenths:
            // 401 / 16 = 25.0625 °C.
            new ushort[] { 0x2811, 0x2233, 0x4455, 0x6677, 401 }.CopyTo(memory.Registers, 0);
            var gateway = new GatewayFactory().CreateInterpretedOneWireModbus(memory);

            gateway.LoadConfig(CancellationToken.None);
            gateway.GetPoller().PollNow();

            var value = gateway.Channels[0].ValuesI[0];
            Assert.Single(gateway.Channels[0].ValuesI);
            Assert.Equal("Temp", value.Name);
            Assert.Equal($"{25.0625} °C", value.Interpreted);
            var text = value.Interpreted;
            // Clearing Raw first proves that assigning the text converts it back to 401, rather
            // than leaving the old value.
            value.Raw = (ushort)0;
            value.Interpreted = text;
            Assert.Equal((ushort)401, value.Raw);

            // 0xFF5E as a signed 16-bit value is -162, and -162 / 16 = -10.125 °C.
            memory.Registers[4] = 0xFF5E;
            gateway.GetPoller().PollNow();
            Assert.Equal($"{-10.125} °C", gateway.Channels[0].ValuesI[0].Interpreted);
        }

        [Fact]
        public void Manufacturer_IsLookedUpInTheManufacturersResource()
        {
            Assert.Equal("Thermokon", Manufacturer_pokus.GetInstance(0x002).Name);
            // A code missing from the resource returns the shared Default instance, not a new
            // object.
            Assert.Same(Manufacturer_pokus.Default, Manufacturer_pokus.GetInstance(0x7F0));
        }
    }
}
