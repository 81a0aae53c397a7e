/*
 * Device that ignores the data written to it and answers every call with 64 zero bytes.
 */
using System.Threading.Tasks;


namespace Nortaza.Gateway.IO
{
    public class NullDevice : IDevice
    {
        private readonly int answerLength = 64;

        public static NullDevice Instance()
        {
            return new NullDevice();
        }

        private NullDevice()
        { }

        public byte[] WriteRead(byte[] data)
        {
            return new byte[answerLength];
        }

        public async Task<byte[]> WriteReadAsync(byte[] data)
        {
            // Runs the synchronous answer on the thread pool.
            return await Task.Run(() => WriteRead(data));
        }
    }
}
