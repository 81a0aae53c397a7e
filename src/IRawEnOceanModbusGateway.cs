/*
 * Raw register-level view of an EnOcean-to-Modbus gateway: read-only lists of receive-channel
 * values, IDs, raw data, labels and other per-channel blocks, plus transmit IDs and labels, the
 * receive and transmit telegram queues, a channel iterator and the service registers.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using System.Collections.Generic;

namespace Nortaza.Gateway
{
    public interface IRawEnOceanModbusGateway : IModbusGateway
    {
        IReadOnlyList<RxChannelValues> RxChannelListValues { get; }

        IReadOnlyList<RxChannelID> RxChannelListID { get; }

        RxTelegramQueue RxTelegramQueue { get; }

        RxChannelsIterator RxChannelsIterator { get; }

        TxTelegramQueue TxTelegramQueue { get; }

        ServiceRegisters ServiceRegisters { get; }

        IReadOnlyList<RxChannelRawData> RxChannelListRawData { get; }

        IReadOnlyList<RxChannelPressac> RxChannelListPressac { get; }

        IReadOnlyList<TxChannelID> TxChannelListID { get; }

        IReadOnlyList<RxChannelLabel> RxChannelListLabel { get; }

        IReadOnlyList<TxChannelLabel> TxChannelListLabel { get; }
    }
}
