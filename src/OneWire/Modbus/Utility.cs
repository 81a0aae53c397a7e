/*
 * Argument checks for channel numbers and indexes, throwing ArgumentException for anything outside
 * 0 to 39.
 */
using Nortaza.Gateway.Utils;
using System;

namespace Nortaza.Gateway.OneWire.Modbus
{
    public static class Utility
    {
        public static void CheckChannelNumberThrow(int chNumber)
        {
            int maxChannel = 39; // 0, 39 => 40 channels
            // Both ends are inclusive, so 0 and 39 pass while -1 and 40 throw.
            if (chNumber < 0 || chNumber > maxChannel)
            {
                var message = string.Format("Channel must be a number between 0 and {0}.", maxChannel);
                throw new ArgumentException(message, "chNumber");
            }
        }

        public static void CheckIndexNumberThrow(int index)
        {
            // Same range as the channel check, reported under the index parameter name with its
            // own message.
            int limit = 39; // 0, 39 => 40 channels
            if (index < 0 || index > limit)
            {
                var message = string.Format("Index must be a number between 0 and {0}.", limit);
                throw new ArgumentException(message, "index");
            }
        }
    }
}
