/*
 * Holds the interpreted values of one channel and feeds them raw registers.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using Nortaza.Gateway.IO;
using System.Collections;
using System.Collections.Generic;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    internal class OneWireValues : Values
    {
        public OneWireValues(IList<IValue> values) : base(values)
        {
        }

        internal void UpdateData(ushort[] rawValues)
        {
            Nortaza.Gateway.EnOcean.Modbus.Utility.CheckLengthThrow(rawValues, 5, "rawValues");
            // Registers are assigned in enumeration order, so the first value gets rawValues[0],
            // and each Raw assignment re-runs the text conversion.
            var index = 0;
            foreach (var value in this)
            {
                value.Raw = rawValues[index++];
            }
        }
    }
}
