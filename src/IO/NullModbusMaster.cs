/*
 * Modbus master that touches no hardware: reads return zero-filled arrays of the requested length,
 * and writes do nothing.
 */
namespace Nortaza.Gateway.IO
{
    public class NullModbusMaster : IModbusMaster
    {
        /// <summary>
        /// Each call returns a new instance.
        /// </summary>
        public static NullModbusMaster Instance() => new NullModbusMaster();

        private NullModbusMaster()
        {
        }

        public ushort[] Send03(ushort startAddress, ushort numberOfPoints)
        {
            return new ushort[numberOfPoints];
        }

        public void Send06(ushort registerAddress, ushort data)
        {
        }

        public void Send16(ushort startAddress, ushort[] data)
        {
        }
    }
}
