/*
 * Singleton factory that turns interpreter instructions into a OneWireValues list holding one
 * OneWireValue per value instruction, in instruction order.
 */
using Nortaza.Gateway.IO;
using System.Collections.ObjectModel;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    internal class ValuesBuilder
    {
        public static ValuesBuilder Instance { get; } = new ValuesBuilder();

        private ValuesBuilder()
        {
        }

        public OneWireValues CreateNullValues()
        {
            // Builds the list from the database's null instruction set.
            return CreateValues(InterpreterInstructionsDatabase.GetNullInstructions());
        }

        public OneWireValues CreateValues(byte family)
        {
            // The family byte becomes the lookup key as "0x" plus two uppercase hex digits, so
            // family 10 gives "0x0A".
            var instructions = InterpreterInstructionsDatabase.GetInstructions(string.Format("0x{0,0:X2}", family));
            return CreateValues(instructions);
        }

        public OneWireValues CreateValues(IInterpreterInstructions instructions)
        {
            var values = new Collection<IValue>();
            foreach (IValueInstructions valueInstructions in instructions.Values)
            {
                values.Add(CreateValue(valueInstructions));
            }

            return new OneWireValues(values);
        }

        public OneWireValue CreateValue(IValueInstructions instructions)
        {
            return new OneWireValue(instructions);
        }
    }
}
