/*
 * Modbus function 03 reads registers, 06 writes one, and 16 writes a block.
 */
namespace Nortaza.Gateway.IO
{
    public interface IModbusMaster
    {
        ushort[] Send03(ushort startAddress, ushort numberOfPoints);
        void Send06(ushort registerAddress, ushort data);
        void Send16(ushort startAddress, ushort[] data);
    }
}
