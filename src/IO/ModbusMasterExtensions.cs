/*
 * Adds chunked register reads and an empty-checked block write to any IModbusMaster.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using Nortaza.Gateway.Utils;


namespace Nortaza.Gateway.IO
{
    public static class ModbusMasterExtensions
    {
        static readonly object locker = new object();

        public static ushort[] Send03LargeBlock(
            this IModbusMaster modbusMaster,
            ushort startAddress, ushort numberOfPoints)
        {
            // The lock is static, so reads through every master are serialized; the recursive call
            // re-enters it on the same thread.
            lock (locker)
            {
                ushort[] rslt;

                // Reads in blocks of at most 125 registers: 300 registers from address 0 become
                // reads of 125 at 0, 125 at 125 and 50 at 250, appended in that order.
                if (numberOfPoints <= 125)
                {
                    rslt = modbusMaster.Send03(startAddress, numberOfPoints);
                }
                else
                {
                    rslt = modbusMaster.Send03(startAddress, 125);
                    
                    startAddress += 125;
                    numberOfPoints -= 125;

                    rslt = rslt.Concat(modbusMaster.Send03LargeBlock(startAddress, numberOfPoints));
                }

                return rslt;
            }
        }

        public static void SendRegisters(this IModbusMaster modbusMaster, IRegisterSource registers)
        {
            // An empty register set sends nothing.
            if(registers.Registers.Length >= 1)
            {
                modbusMaster.Send16(registers.StartAddress, registers.Registers);
            }
        }
    }
}
