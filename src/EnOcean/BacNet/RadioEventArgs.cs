/*
 * Event data for a received radio telegram: a receive time and an untyped payload, both fixed at
 * construction.
 */
using System;

namespace Nortaza.Gateway.EnOcean.BacNet
{
    public class RadioEventArgs : EventArgs
    {
        public RadioEventArgs(DateTime time, object data)
        {
            this.Time = time;
            this.Data = data;
        }

        public DateTime Time { get; }
        public object Data { get; }
    }
}
