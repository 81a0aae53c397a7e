// Stand-in for the EnOcean and 1-Wire Modbus gateway hardware, which we do not have:
// an IModbusMaster over a plain memory of 65536 holding registers, with no device logic.
// Whatever the gateway should hold, the caller writes into Registers first.
using System;
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway.Stubs
{
    public class ModbusRegisterMemory : IModbusMaster
    {
        public ushort[] Registers { get; } = new ushort[65536];

        public ushort[] Send03(ushort startAddress, ushort numberOfPoints)
        {
            var data = new ushort[numberOfPoints];
            Array.Copy(Registers, startAddress, data, 0, numberOfPoints);
            return data;
        }

        public void Send06(ushort registerAddress, ushort data)
        {
            Registers[registerAddress] = data;
        }

        public void Send16(ushort startAddress, ushort[] data)
        {
            data.CopyTo(Registers, startAddress);
        }
    }
}
