/*
 * Device contract: write a byte array and get one back, blocking or through a Task.
 */
using System.Threading.Tasks;

namespace Nortaza.Gateway.IO
{
    public interface IDevice
    {
        byte[] WriteRead(byte[] data);
        Task<byte[]> WriteReadAsync(byte[] data);
    }
}
