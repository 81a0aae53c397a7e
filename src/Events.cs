/*
 * Carries which kind of gateway data was refreshed, configuration or volatile, as event arguments;
 * the two static properties build a new instance on every access.
 */
using System;

namespace Nortaza.Gateway
{
    public class DataRefreshedEventArgs : EventArgs
    {
        public static DataRefreshedEventArgs Config => new DataRefreshedEventArgs(DataRefreshedType.ConfigData);
        public static DataRefreshedEventArgs Volatile => new DataRefreshedEventArgs(DataRefreshedType.VolatileData);

        public DataRefreshedEventArgs(DataRefreshedType eventType)
        {
            EventType = eventType;
        }

        public DataRefreshedType EventType { get; }
    }
}
