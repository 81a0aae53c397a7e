/*
 * Creates the concrete gateway types behind their interfaces, so callers get a usable object even
 * without a connection. Every Modbus gateway gets its master through Decorate, which wraps a given
 * master in RetryModbusMaster and substitutes NullModbusMaster.Instance() for null. The EnOcean
 * BacNet gateway likewise falls back to NullDevice.Instance() when no device is passed, and can
 * also be created from existing configuration data.
 */
using Nortaza.Gateway.EnOcean.BacNet;
using Nortaza.Gateway.EnOcean.Modbus;
using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;
using Nortaza.Gateway.IO;
using Nortaza.Gateway.OneWire.Modbus;
using Nortaza.Gateway.OneWire.Modbus.Interpreted;

namespace Nortaza.Gateway
{
    public class GatewayFactory
    {
        static IModbusMaster Decorate(IModbusMaster modbusMaster)
        {
            // GatewayDataWriter unwraps RetryModbusMaster again, so its writes bypass this retry
            // layer and rely on its own retry loop.
            if (modbusMaster != null) modbusMaster = new RetryModbusMaster(modbusMaster);
            else modbusMaster = NullModbusMaster.Instance();
            return modbusMaster;
        }

        #region EnOcean Modbus gateways

        public IInterpretedEnOceanModbusGateway CreateInterpretedEnOceanModbus(IModbusMaster modbusMaster = null)
        {
            return new InterpretedEnOceanModbusGateway(Decorate(modbusMaster));
        }

        public IRawEnOceanModbusGateway CreateRawEnOceanModbus(IModbusMaster modbusMaster = null)
        {
            return new RawEnOceanModbusGateway(Decorate(modbusMaster));
        }

        #endregion

        #region 1-wire Modbus gateways

        public IInterpretedOneWireModbusGateway CreateInterpretedOneWireModbus(IModbusMaster modbusMaster = null)
        {
            return new InterpretedOneWireModbusGateway(Decorate(modbusMaster));
        }

        public IRawOneWireModbusGateway CreateRawOneWireModbus(IModbusMaster modbusMaster = null)
        {
            return new RawOneWireModbusGateway(Decorate(modbusMaster));
        }

        #endregion

        #region EnOcean & BacNet gateway

        public IEnOceanBacNetGateway CreateEnOceanBacNet(IDevice device = null)
        {
            device = device ?? NullDevice.Instance();
            return new EnOceanBacNetGateway(device);
        }

        public IEnOceanBacNetGateway CreateEnOceanBacNet(EnOceanBacNetGatewayData config,
            IDevice device = null)
        {
            device = device ?? NullDevice.Instance();
            return new EnOceanBacNetGateway(device, config);
        }

        #endregion
    }
}
