/*
 * Pairs a raw register value with its readable text, converting in both directions by the
 * instruction's data type, multiplier and unit.
 */
using Nortaza.Gateway.IO;
using System;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    internal partial class Value : IValue
    {
        private object _raw;
        private object _interpreted;

        public Value(IValueInstructions instructions)
        {
            ValueInstructions = instructions;
        }

        public string Name
        {
            get { return ValueInstructions.Name; }
        }

        public object Raw
        {
            get { return _raw; }
            set
            {
                // The conversion runs before either field is stored, so input that fails to
                // convert leaves both old values in place.
                _interpreted = RawToInterpreted(value);
                _raw = value;
            }
        }

        public object Interpreted
        {
            get { return _interpreted; }
            set
            {
                _raw = InterpretedToRaw(value);
                _interpreted = value;
            }
        }

        public IValueInstructions ValueInstructions { get; }

        protected virtual object RawToInterpreted(object raw)
        {
            var instr = ValueInstructions;
            // The int conversion runs for every type, the default branch included, so raw must be
            // convertible even when it is only printed.
            var val = Convert.ToInt32(raw);
            double valWithMultiplier;
            var s = "";
            switch (instr.Type)
            {
                case DataType.Bool:
                    s = (val != 0).ToString();
                    break;
                case DataType.Int16:
                    // Casting to Int16 reads the register as signed, so raw 65526 becomes -10; the
                    // product is cut to a whole Int16 before printing.
                    valWithMultiplier = (Int16)val * instr.Multiplier;
                    s = ((Int16)valWithMultiplier).ToString();
                    break;
                case DataType.UInt16:
                    valWithMultiplier = val * instr.Multiplier;
                    s = ((UInt16)valWithMultiplier).ToString();
                    break;
                case DataType.Double:
                    valWithMultiplier = (Int16)val * instr.Multiplier;
                    s = valWithMultiplier.ToString();
                    break;
                default:
                    s = raw.ToString();
                    break;
            }

            var unit = instr.Unit;
            // A non-empty unit is joined after one space; a null or empty unit adds nothing.
            unit = unit != null && unit.Length > 0 ? " " + unit : unit;
            return s + unit;
        }

        protected virtual object InterpretedToRaw(object interpreted)
        {
            var instr = ValueInstructions;
            // Only the text before the first space is parsed, which drops the unit
            // RawToInterpreted appended.
            var s = Convert.ToString(interpreted).Split(' ')[0];
            switch (instr.Type)
            {
                case DataType.Bool:
                    return (ushort)(bool.Parse(s) ? 1 : 0);
                case DataType.Int16:
                case DataType.UInt16:
                case DataType.Double:
                    // Dividing by the multiplier undoes RawToInterpreted, and passing through int
                    // lets negatives wrap: "-10" with multiplier 1 gives 65526, which the Int16
                    // branch reads back as -10.
                    return (ushort)(int)Math.Round(double.Parse(s) / instr.Multiplier);
                default:
                    return interpreted;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} = {1}", Name, Interpreted);
        }
    }
}
