namespace Nortaza.Gateway.EnOcean.Modbus
{
    /// <summary>
    /// Implements communication ports.
    /// On EnOcModbus registers are already available in GatewayMemory. On EnOcClouds registers
    /// are created in GatewayMemory based on config.
    /// </summary>
    public interface IRawPortsProvider
    {
        /// <summary>
        /// All values are raw 16-bit register contents, not enums.
        /// </summary>
        ushort RS485ModbusAddress { get; set; }
        ushort RS485BaudRate { get; set; }
        ushort RS485StopBits { get; set; }
        ushort RS485Parity { get; set; }
        ushort RS485Delay { get; set; }
        /// <summary>
        /// The Rx, Tx and Err counters are read-only. Only the serial settings are writable, and
        /// USB has none.
        /// </summary>
        ushort RS485Rx { get; }
        ushort RS485Tx { get; }
        ushort RS485Err { get; }

        ushort RS232ModbusAddress { get; set; }
        ushort RS232BaudRate { get; set; }
        ushort RS232StopBits { get; set; }
        ushort RS232Parity { get; set; }
        ushort RS232Delay { get; set; }
        ushort RS232Rx { get; }
        ushort RS232Tx { get; }
        ushort RS232Err { get; }

        ushort USBRx { get; }
        ushort USBTx { get; }
        ushort USBErr { get; }
    }
}
