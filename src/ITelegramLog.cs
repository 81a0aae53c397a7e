/*
 * Sink that accepts a batch of telegram log items of any type.
 */
using System.Collections.Generic;

namespace Nortaza.Gateway
{
    public interface ITelegramLog<T>
    {
        void Write(IEnumerable<T> items);
    }
}
