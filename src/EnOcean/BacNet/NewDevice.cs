/*
 * Holds the new-device record the reader fills from command 3: sender ID, profile parts,
 * manufacturer, signal and telegram counter. FullInfoAvailable is false when the gateway reported
 * no device.
 */
using System;

namespace Nortaza.Gateway.EnOcean.BacNet
{
    public class NewDevice
    {
        public EnOceanID SenderID { get; set; } = Consts.InitSenderID;

        public ushort Rorg { get; set; }

        public ushort Func { get; set; }

        public ushort Type { get; set; }

        public Eep Eep { get; set; } = Consts.InitEep;

        public Manufacturer Manufacturer { get; set; } = Consts.InitManufacturer;

        public bool FullInfoAvailable { get; set; }

        public int Signal { get; set; }

        public int TelegramCounter { get; set; }
    }
}
