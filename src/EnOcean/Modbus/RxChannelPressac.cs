using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;
using System;

namespace Nortaza.Gateway.EnOcean.Modbus
{
    /// <summary>
    /// Properties have private setters and change only through FromRegisters.
    /// </summary>
    public class RxChannelPressac : ChannelData
    {
        public ushort[] SenderID { get; private set; } = new ushort[4];
        public ushort TelegramType { get; private set; }
        public ushort PowerFail { get; private set; }
        public ushort Divisor { get; private set; }
        public ushort Reserved5 { get; private set; }
        public ushort[] Values { get; private set; } = new ushort[3];
        public ushort Reserved9 { get; private set; }

        public RxChannelPressac(int channelNumber)
            : base(NullModbusMaster.Instance(), channelNumber)
        {
            // Channel n starts at RxPressacDataStart + n × RxPressacChannelLength.
            StartAddress = (ushort)(GatewayMap.RxPressacDataStart + GatewayMap.RxPressacChannelLength * ChannelNumber);
            NumberOfRegs = GatewayMap.RxPressacChannelLength;
        }
        
        public override ushort StartAddress { get; }
        public override ushort NumberOfRegs { get; }

        public override void FromRegisters(ushort[] regs)
        {
            base.FromRegisters(regs);

            // The sender ID occupies only two registers here, although the initial array holds
            // four.
            SenderID = regs.GetRange(0, 2);     //ChannelNumber * 10 								    Returns the sender Id received from the channel. Null if not set.
            TelegramType = regs[2];             //ChannelNumber * 10 + 2H                               Returns the telegram type received from the channel. Undefined if not set.
            PowerFail = regs[3];                //ChannelNumber * 10 + 3H                               Returns the power fail received from the channel. Undefined if not set.
            Divisor = regs[4];                  //ChannelNumber * 10 + 4H                               Returns the divisor received from the channel. Undefined if not indicated in the received telegram or not set.
            Reserved5 = regs[5];                //ChannelNumber * 10 + 5H                               Returns the reserved field value received from the channel. Undefined if not indicated in the received telegram or not set.
            Values = regs.GetRange(6, 3);       //ChannelNumber * 10 + 6H										Returns the values indicated in the telegram received from the channel. Undefined if not set.
            Reserved9 = regs[9];                //ChannelNumber * 10 + 9H                               Returns the reserved field value received from the channel. Undefined if not indicated in the received telegram or not set.
        }

        public override ushort[] ToRegisters()
        {
            var regs = base.ToRegisters();
            // TelegramType and PowerFail are assigned after this copy, so they overwrite the last
            // two elements of a four-element SenderID, such as the initial one.
            this.SenderID.CopyTo(regs, 0);
            regs[2] = this.TelegramType;
            regs[3] = this.PowerFail;
            regs[4] = this.Divisor;
            regs[5] = this.Reserved5;
            this.Values.CopyTo(regs, 6);
            regs[9] = this.Reserved9;

            return regs;
        }
    }
}
