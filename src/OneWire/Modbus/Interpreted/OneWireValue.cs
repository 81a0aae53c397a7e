/*
 * A one-wire value that keeps all of Value's conversions unchanged.
 */
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    internal class OneWireValue : Value
    {
        public OneWireValue(IValueInstructions instructions) : base(instructions)
        {
        }
    }
}
