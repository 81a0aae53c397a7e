/*
 * Gives Modbus gateways the master they read and write registers through, stored once at
 * construction and exposed read-only.
 */
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway
{
    public abstract class ModbusGateway : Gateway, IModbusGateway
    {
        protected readonly IModbusMaster _modbusMaster;

        protected ModbusGateway(IModbusMaster modbusMaster)
        {
            _modbusMaster = modbusMaster;
        }

        public IModbusMaster ModbusMaster => _modbusMaster;
    }
}
