/*
 * Wraps another Modbus master and repeats any call that throws, with growing pauses, before
 * letting the last exception through.
 */
using System;
using System.Threading;


namespace Nortaza.Gateway.IO
{
    class RetryModbusMaster : IModbusMaster
    {
        internal readonly IModbusMaster WrappedModbusMaster;

        private const int retriesMax = 3;
        private const int sleepTime = 20;

        public RetryModbusMaster(IModbusMaster modbusMaster)
        {
            this.WrappedModbusMaster = modbusMaster;
        }

        public ushort[] Send03(ushort startAddress, ushort numberOfPoints)
        {
            ushort[] rslt = new ushort[] { };

            try
            {
                // The lambda assigns rslt, so only a successful attempt's result is returned.
                Execute(() => rslt = WrappedModbusMaster.Send03(startAddress, numberOfPoints));
            }
            catch (Exception)
            {
                throw;
            }

            return rslt;
        }

        public void Send06(ushort registerAddress, ushort data)
        {
            try
            {
                Execute(() => WrappedModbusMaster.Send06(registerAddress, data));
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Send16(ushort startAddress, ushort[] data)
        {
            try
            {
                Execute(() => WrappedModbusMaster.Send16(startAddress, data));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Makes up to four attempts. After the first three failures it sleeps 20, 60 and 120 ms,
        /// since each pause adds 20 times the retry count to the previous one, and a fourth failure
        /// is rethrown. Any exception type triggers a retry, and the sleep blocks the calling
        /// thread.
        /// </summary>
        public void Execute(Action action)
        {
            int retries = 0;
            int msSleep = 0;

            while (true)
            {
                try
                {
                    action.Invoke();
                    break;
                }
                catch (Exception)
                {
                    retries++;
                    if (retries > retriesMax)
                        throw;

                    msSleep += (sleepTime * retries);
                    Thread.Sleep(msSleep);
                }
            }
        }
    }
}
