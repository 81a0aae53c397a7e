/*
 * Raw register view of a one-wire Modbus gateway: read-only lists of channel values, found ROM
 * codes, error counters and labels, plus service registers.
 */
using Nortaza.Gateway.OneWire.Modbus;
using System.Collections.Generic;

namespace Nortaza.Gateway
{
    public interface IRawOneWireModbusGateway : IModbusGateway
    {
        IReadOnlyList<ChannelValues> ListChannelValues { get; }

        ServiceRegisters ServiceRegisters { get; }

        IReadOnlyList<FoundRomCodeData> ListFoundRomCode { get; }

        IReadOnlyList<ErrorCounter> ListErrorCounter { get; }

        IReadOnlyList<ChannelLabel> ListChannelLabel { get; }
    }
}
