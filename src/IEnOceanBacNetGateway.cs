/*
 * Gateway contract for the EnOcean-to-BACnet device: it exposes its data, forwards received
 * telegrams, and saves settings or clears single receive channels.
 */
using Nortaza.Gateway.EnOcean.BacNet;
using System;

namespace Nortaza.Gateway
{
    public interface IEnOceanBacNetGateway : IGateway
    {
        EnOceanBacNetGatewayData Data { get; }

        event EventHandler<RadioEventArgs> RxTelegramReceived;

        void ClearRxChannel(byte chNum);

        void SaveGatewaySettings(GatewaySettings gatewaySettings);

        void SaveRxChannel(RxChannel channel, int chNum);
    }
}
