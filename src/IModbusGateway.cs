/*
 * Gateway reached through a Modbus master, shared by the raw and interpreted variants.
 */
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway
{
    public interface IModbusGateway:  IGateway
    {
        IModbusMaster ModbusMaster { get; }
    }
}
