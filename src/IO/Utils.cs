/*
 * Turns a register array into an address-keyed map, so {7, 8} starting at 10 gives 10→7 and 11→8.
 */
using System.Collections.Generic;


namespace Nortaza.Gateway.IO
{
    internal static class Utils
    {
        public static IDictionary<ushort, ushort> RegistersToDictionary(ushort[] regs, ushort startingAddress)
        {
            var registersByAddress = new Dictionary<ushort, ushort>(regs.Length);

            foreach (ushort register in regs)
            {
                registersByAddress.Add(startingAddress, register);
                // The ushort address wraps to 0 past 65535, and a repeated key then makes Add
                // throw.
                startingAddress++;
            }

            return registersByAddress;
        }
    }
}
