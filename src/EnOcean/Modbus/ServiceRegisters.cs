using System;
using System.Collections.Generic;
using Nortaza.Gateway.IO;
using Nortaza.Gateway.Utils;

namespace Nortaza.Gateway.EnOcean.Modbus
{

    /// <seealso cref="Nortaza.Gateway.EnOcean.Modbus.GatewayData" />
    /// <seealso cref="Nortaza.Gateway.EnOcean.IRawPortsProvider" />
    public class ServiceRegisters : GatewayData, IRawPortsProvider
    {

        /// <summary>
        /// Backing fields for the writable settings. FromRegisters fills them directly so that
        /// reading from the device does not send every value back through the setters.
        /// </summary>
        private ushort _command;
        private ushort _repeater;
        private ushort _learnMode;
        private ushort _crcSwitch;

        /// <summary>
        /// RS485 settings sit at indices 1, 2, 5, 6 and 53, and the RS232 ones at 3, 4, 7, 8 and
        /// 54. The two sets are interleaved, not grouped.
        /// </summary>
        private ushort _rS485ModbusAddress;
        private ushort _rS485BaudRate;
        private ushort _rS485StopBits;
        private ushort _rS485Parity;
        private ushort _rS485Delay;

        private ushort _rS232ModbusAddress;
        private ushort _rS232BaudRate;
        private ushort _rS232StopBits;
        private ushort _rS232Parity;
        private ushort _rS232Delay;

        /// <summary>
        /// Get or set the <see cref="NewDeviceData" /> object to be read or written when a new device is to be taught in to the gateway.
        /// </summary>
        /// <value>
        /// The new device data.
        /// </value>
        public NewDeviceData NewDevice { get; private set; } = new NewDeviceData();

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceRegisters"/> class.
        /// </summary>
        /// <param name="modbusMaster">The modbus master.</param>
        public ServiceRegisters(IModbusMaster modbusMaster) : base(modbusMaster)
        {
            // FromRegisters and ToRegisters index up to 65, so the register array must hold at
            // least 66 values.
            StartAddress = GatewayMap.ServiceRegistersStart;
            NumberOfRegs = GatewayMap.ServiceRegistersLength;
        }

        /// <summary>
        /// Gets the software version.
        /// </summary>
        /// <value>
        /// The software version.
        /// </value>
        public ushort SWVersion { get; internal set; }

        /// <summary>
        /// Gets the hardware version.
        /// </summary>
        /// <value>
        /// The hardware version.
        /// </value>
        public ushort HWVersion { get; internal set; }
        
        /// <summary>
        /// Gets the transceiver identifier.
        /// </summary>
        /// <value>
        /// The transceiver identifier.
        /// </value>
        public ushort[] TransceiverID { get; internal set; } = new ushort[4];

        /// <summary>
        /// Gets the transceiver application.
        /// </summary>
        /// <value>
        /// The transceiver application.
        /// </value>
        public ushort TransceiverApp { get; internal set; }

        /// <summary>
        /// Gets the transceiver API.
        /// </summary>
        /// <value>
        /// The transceiver API.
        /// </value>
        public ushort TransceiverApi { get; internal set; }

        /// <summary>
        /// Gets or sets the modbus address of the slave device that is expected to be connected to the serial interface.
        /// </summary>
        /// <value>
        /// The modbus address.
        /// </value>
        public ushort RS485ModbusAddress
        {
            // Setters write to the device first and update the cached field only afterwards. If
            // Send06 throws, the cached value stays as it was.
            get { return _rS485ModbusAddress; }
            set
            {
                // Write addresses are 1000 plus the index used in FromRegisters and ToRegisters:
                // 1001 is regs[1], and 1053 below is regs[53]. Change both together when moving a
                // register.
                Send06(1001, value);
                _rS485ModbusAddress = value;
            }
        }

        /// <summary>
        /// Gets or sets the term.
        /// Represents the serial interface bit rate.
        /// It has to match the device connected to it.
        /// </summary>
        /// <value>
        /// The baud rate.
        /// </value>
        public ushort RS485BaudRate
        {
            get { return _rS485BaudRate; }
            set
            {
                // Every assignment sends a write, even when the value equals the cached one, and
                // the value goes out as given with no range check here.
                Send06(1002, value);
                _rS485BaudRate = value;
            }
        }

        /// <summary>
        /// Gets or sets the stop of the data packet for the operation of the data packet.
        /// (number of bits constituting the end of the data packet after parity is transmitted)
        /// Normally 1, and 2 on stop bits 2, 2.
        /// </summary>
        /// <value>
        /// The stop bits.
        /// </value>
        public ushort RS485StopBits
        {
            get { return _rS485StopBits; }
            set
            {
                Send06(1005, value);
                _rS485StopBits = value;
            }
        }

        /// <summary>
        /// Gets or sets the parity of the data packet.
        /// None, Odd, Even, Mark,Space
        /// </summary>
        /// <value>
        /// The parity.
        /// </value>
        public ushort RS485Parity
        {
            get { return _rS485Parity; }
            set
            {
                Send06(1006, value);
                _rS485Parity = value;
            }
        }

        /// <summary>Gets or sets the transmit delay time for data packet communication. in ms</summary>
        /// <value>The delay.</value>
        public ushort RS485Delay
        {
            get { return _rS485Delay; }
            set
            {
                // The delay registers sit at 53 and 54, apart from the other serial settings at
                // 1-8.
                Send06(1053, value);
                _rS485Delay = value;
            }
        }

        /// <summary>Gets a value indicating the number of data packets that the serial interface receives.</summary>
        /// <value>The receiving packets count.</value>
        public ushort RS485Rx { get; private set; }

        /// <summary>Gets a value indicating the number of packets sent through the serial interface.</summary>
        /// <value>The sending packets count.</value>
        public ushort RS485Tx { get; private set; }

        /// <summary>Gets a value indicating the number of packet errors.(Parity error, overrun)</summary>
        /// <value>The error packets count.</value>
        public ushort RS485Err { get; private set; }

        /// <summary>
        /// Gets or sets the modbus address of the slave device that is expected to be connected to the serial interface.
        /// </summary>
        /// <value>
        /// The modbus address.
        /// </value>
        public ushort RS232ModbusAddress
        {
            get { return _rS232ModbusAddress; }
            set
            {
                Send06(1003, value);
                _rS232ModbusAddress = value;
            }
        }

        /// <summary>
        /// Gets or sets the term.
        /// Represents the serial interface bit rate.
        /// It has to match the device connected to it.
        /// </summary>
        /// <value>
        /// The baud rate.
        /// </value>
        public ushort RS232BaudRate
        {
            get { return _rS232BaudRate; }
            set
            {
                Send06(1004, value);
                _rS232BaudRate = value;
            }
        }

        /// <summary>
        /// Gets or sets the stop of the data packet for the operation of the data packet.
        /// (number of bits constituting the end of the data packet after parity is transmitted)
        /// Normally 1, and 2 on stop bits 2, 2.
        /// </summary>
        /// <value>
        /// The stop bits.
        /// </value>
        public ushort RS232StopBits
        {
            get { return _rS232StopBits; }
            set
            {
                Send06(1007, value);
                _rS232StopBits = value;
            }
        }

        /// <summary>
        /// Gets or sets the parity of the data packet.
        /// None, Odd, Even, Mark,Space
        /// </summary>
        /// <value>
        /// The parity.
        /// </value>
        public ushort RS232Parity
        {
            get { return _rS232Parity; }
            set
            {
                Send06(1008, value);
                _rS232Parity = value;
            }
        }

        /// <summary>Gets or sets the transmit delay time for data packet communication. in ms</summary>
        /// <value>The delay.</value>
        public ushort RS232Delay
        {
            get { return _rS232Delay; }
            set
            {
                Send06(1054, value);
                _rS232Delay = value;
            }
        }

        /// <summary>Gets a value indicating the number of data packets that the serial interface receives.</summary>
        /// <value>The receiving packets count.</value>
        public ushort RS232Rx { get; private set; }

        /// <summary>Gets a value indicating the number of packets sent through the serial interface.</summary>
        /// <value>The sending packets count.</value>
        public ushort RS232Tx { get; private set; }

        /// <summary>Gets a value indicating the number of packet errors.(Parity error, overrun)</summary>
        /// <value>The error packets count.</value>
        public ushort RS232Err { get; private set; }

        /// <summary>Gets a value indicating the number of data packets that the serial interface receives.</summary>
        /// <value>The receiving packets count.</value>
        public ushort USBRx { get; private set; }

        /// <summary>Gets a value indicating the number of packets sent through the serial interface.</summary>
        /// <value>The sending packets count.</value>
        public ushort USBTx { get; private set; }

        /// <summary>Gets a value indicating the number of packet errors.(Parity error, overrun)</summary>
        /// <value>The error packets count.</value>
        public ushort USBErr { get; private set; }

        /// <summary>Gets or sets the service command to be executed by the gateway.</summary>
        /// <value>The command.</value>
        public ushort Command
        {
            get { return _command; }
            set
            {
                // Setting Command sends the write but leaves CommandResult unchanged.
                // CommandResult is only refreshed by a later FromRegisters.
                Send06(1010, value);
                _command = value;
            }
        }

        /// <summary>
        /// Gets a value indicating the result of executed commands.
        /// </summary>
        /// <value>
        /// The command result.
        /// </value>
        public ushort CommandResult { get; private set; }

        /// <summary>Gets or sets a value indicating whether the transfer of received telegrams through is active.</summary>
        /// <value>True if repeater is active, false if not.</value>
        public ushort Repeater
        {
            get { return _repeater; }
            set
            {
                // Repeater, LearnMode and CrcSwitch keep the raw ushort at 60, 61 and 65. No
                // conversion to bool is done.
                Send06(1060, value);
                _repeater = value;
            }
        }

        /// <summary>Gets or sets a value indicating whether the slave learn mode is active.</summary>
        /// <value>True if learn mode is active, false if not.</value>
        public ushort LearnMode
        {
            get { return _learnMode; }
            set
            {
                Send06(1061, value);
                _learnMode = value;
            }
        }

        /// <summary>Gets or sets a value indicating CRC Check Mode.</summary>
        /// <remarks>Used to set whether the gateway checks the CRC Value of the input telegram.</remarks>
        /// <value>The crc switch.</value>
        public ushort CrcSwitch
        {
            get { return _crcSwitch; }
            set
            {
                Send06(1065, value);
                _crcSwitch = value;
            }
        }

        /// <summary>Gets the starting address.</summary>
        /// <value>The starting address.</value>
        public override ushort StartAddress { get; }

        /// <summary>Gets the number of registers to be read/written.</summary>
        /// <value>The number of registers.</value>
        public override ushort NumberOfRegs { get; }

        /// <summary>Sets the values of all properties from an array of 16-bit unsigned registers of the EnOcean Modbus Gateway.</summary>
        /// <param name="regs">An array of 16-bit unsigned integer values from which to copy the values.</param>
        /// <exception cref="ArgumentException">Thrown when the number of input registers is not the expected one.</exception>
        public override void FromRegisters(ushort[] regs)
        {
            base.FromRegisters(regs);
            // Versions and identifiers have internal setters with no Send06, so changing them
            // locally never writes to the device.
            SWVersion = regs[0];
            HWVersion = regs[9];
            TransceiverID = regs.GetRange(24, 4);
            TransceiverApp = regs[28];
            TransceiverApi = regs[29];
            // Fields, not properties, are assigned here so that reading the block does not issue a
            // Modbus write per setting.
            _rS485ModbusAddress = regs[1];
            _rS485BaudRate = regs[2];
            _rS485StopBits = regs[5];
            _rS485Parity = regs[6];
            _rS485Delay = regs[53];
            // Read-only traffic counters sit at 30-32 for RS485, 40-42 for RS232 and 50-52 for
            // USB, each as receive, send, error.
            RS485Rx = regs[30];
            RS485Tx = regs[31];
            RS485Err = regs[32];
            _rS232ModbusAddress = regs[3];
            _rS232BaudRate = regs[4];
            _rS232StopBits = regs[7];
            _rS232Parity = regs[8];
            _rS232Delay = regs[54];
            RS232Rx = regs[40];
            RS232Tx = regs[41];
            RS232Err = regs[42];
            USBRx = regs[50];
            USBTx = regs[51];
            USBErr = regs[52];
            _command = regs[10];
            CommandResult = regs[11];
            _repeater = regs[60];
            _learnMode = regs[61];
            _crcSwitch = regs[65];
            // NewDevice takes the ten registers 12-21: ID at 12-15, Eep at 16-18, then
            // ManufacturerID, SignalStrength and TelegramCounter at 19-21.
            NewDevice.FromRegisters(regs.GetRange(12, 10));
        }

        /// <summary>Converts the show object to a 16-bit unsigned integer register array as it is found on the EnOcean Modbus Gateway.</summary>
        /// <returns>An array of registers.</returns>
        public override ushort[] ToRegisters()
        {
            var res = base.ToRegisters();
            // Offsets must match FromRegisters exactly, or a round trip moves values between
            // registers.
            res[0] = SWVersion;
            res[9] = HWVersion;
            TransceiverID.CopyTo(res, 24);
            res[28] = TransceiverApp;
            res[29] = TransceiverApi;
            // These getters only return cached fields, so building the array sends nothing to the
            // device.
            res[1] = RS485ModbusAddress;
            res[2] = RS485BaudRate;
            res[5] = RS485StopBits;
            res[6] = RS485Parity;
            res[53] = RS485Delay;
            res[30] = RS485Rx;
            res[31] = RS485Tx;
            res[32] = RS485Err;
            res[3] = RS232ModbusAddress;
            res[4] = RS232BaudRate;
            res[7] = RS232StopBits;
            res[8] = RS232Parity;
            res[54] = RS232Delay;
            res[40] = RS232Rx;
            res[41] = RS232Tx;
            res[42] = RS232Err;
            res[50] = USBRx;
            res[51] = USBTx;
            res[52] = USBErr;
            res[10] = Command;
            res[11] = CommandResult;
            res[60] = Repeater;
            res[61] = LearnMode;
            res[65] = CrcSwitch;
            // NewDevice's ten registers are copied back over 12-21. Indices that neither method
            // names keep whatever the base array holds.
            NewDevice.ToRegisters().CopyTo(res, 12);
            return res;
        }

        private void Send06(ushort addr, ushort data)
        {
            // Modbus function 06 writes a single holding register, and each setter issues exactly
            // one such request.
            ModbusMaster.Send06(addr, data);
        }

        /// <seealso cref="Nortaza.Gateway.EnOcean.Modbus.GatewayData" />
        public class NewDeviceData : GatewayData
        {

            /// <summary>
            /// Initializes a new instance of the <see cref="NewDeviceData"/> class.
            /// </summary>
            public NewDeviceData() : base(NullModbusMaster.Instance())
            {
                // The layout is relative to index 12 of the parent block: ID at 0-3, Eep at 4-6,
                // then ManufacturerID, SignalStrength and TelegramCounter at 7-9.
                StartAddress = GatewayMap.NewDeviceStart;
                NumberOfRegs = GatewayMap.NewDeviceLength;
            }

            /// <summary>
            /// Gets or sets the identifier of the device to be taught in.
            /// </summary>
            /// <value>
            /// The identifier.
            /// </value>
            public ushort[] ID { get; private set; } = new ushort[4];

            /// <summary>
            /// Get or set the type of the device to be taught in.
            /// </summary>
            /// <value>
            /// The eep.
            /// </value>
            public ushort[] Eep { get; private set; } = new ushort[3];

            /// <summary>
            /// Gets the manufacturer identifier.
            /// </summary>
            /// <value>
            /// The manufacturer identifier.
            /// </value>
            public ushort ManufacturerID { get; private set; }

            /// <summary>
            /// Gets the signal strength.
            /// </summary>
            /// <value>
            /// The signal strength.
            /// </value>
            public ushort SignalStrength { get; private set; }

            /// <summary>
            /// Gets the telegram counter.
            /// </summary>
            /// <value>
            /// The telegram counter.
            /// </value>
            public ushort TelegramCounter { get; private set; }

            /// <summary>
            /// Gets the starting address.
            /// </summary>
            /// <value>
            /// The starting address.
            /// </value>
            public override ushort StartAddress { get; }

            /// <summary>
            /// Gets the number of registers to be read/written.
            /// </summary>
            /// <value>
            /// The number of regs.
            /// </value>
            public override ushort NumberOfRegs { get; }

            /// <summary>
            /// Froms the registers.
            /// </summary>
            /// <param name="regs">The regs.</param>
            public override void FromRegisters(ushort[] regs)
            {
                // The base call runs first, so if it throws, no property is changed.
                base.FromRegisters(regs);
                ID = regs.GetRange(0, 4);
                Eep = regs.GetRange(4, 3);
                ManufacturerID = regs[7];
                SignalStrength = regs[8];
                TelegramCounter = regs[9];
            }

            /// <summary>
            /// Converts the show object to a 16-bit unsigned integer register array as it is found on the EnOcean Modbus Gateway.
            /// </summary>
            /// <returns>
            /// An array of registers.
            /// </returns>
            public override ushort[] ToRegisters()
            {
                var res = base.ToRegisters();
                // ID and Eep are only replaced by FromRegisters, which takes four and three
                // registers, so they fit slots 0-3 and 4-6.
                ID.CopyTo(res, 0);
                Eep.CopyTo(res, 4);
                res[7] = ManufacturerID;
                res[8] = SignalStrength;
                res[9] = TelegramCounter;
                return res;
            }
        }


    }

}
