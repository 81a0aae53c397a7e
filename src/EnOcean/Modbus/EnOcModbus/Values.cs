namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>Value.</summary>
    public class Value
    {
        private string _text;
        private ushort _raw;

        /// <summary>Gets name.</summary>
        public string Name
        {
            get
            {
                return this.ValueFormat.Label;
            }
        }

        /// <summary>Gets format.</summary>
        public ValueFormat ValueFormat { get; internal set; }

        /// <summary>Gets text.</summary>
        public string Text
        {
            get
            {
                return this._text;
            }
        }

        /// <summary>Gets raw value.</summary>
        public ushort Raw
        {
            get
            {
                return this._raw;
            }
        }

        /// <summary>Sets raw value.</summary>
        /// <param name="value">Raw value.</param>
        /// <param name="values">All values.</param>
        internal void SetRaw(ushort value, ushort[] values)
        {
            // The whole register set is passed to Multiplier, so a scale can depend on other
            // registers of the channel.
            ValueFormat vf = this.ValueFormat;
            switch (vf.Type)
            {
                case Formats.Short:
                    {
                        // The register is read as signed 16-bit, so 0xFFFF shows as -1. With a
                        // multiplier of 1 the integer is printed unscaled; otherwise, with 0xFFFE
                        // and a multiplier of 0.5, the text is "-1" followed by the unit.
                        _text = vf.Multiplier(values) == 1 ? (((short)value) + " " + vf.Unit) : (((short)value) * vf.Multiplier(values)) + " " + vf.Unit;
                        break;
                    }

                case Formats.Enum:
                    {
                        _text = vf.Multiplier(values) == 1 ? (((short)value) + " " + vf.Unit) : (((short)value) * vf.Multiplier(values)) + " " + vf.Unit;
                        break;
                    }

                case Formats.Bool:
                    {
                        _text = vf.Multiplier(values) == 1 ? (((short)value) + " " + vf.Unit) : (((short)value) * vf.Multiplier(values)) + " " + vf.Unit;
                        break;
                    }

                // Ushort and any unlisted format print the register unsigned, so 0xFFFF shows as
                // 65535.
                case Formats.Ushort:
                default:
                    {
                        _text = vf.Multiplier(values) == 1 ? (value + " " + vf.Unit) : (value * vf.Multiplier(values)) + " " + vf.Unit;
                        break;
                    }
            }

            // Raw always keeps the unscaled register, whatever the format.
            this._raw = value;
        }
    }

    /// <summary>Collection of values.</summary>
    public class Values<TValue> : ReadOnlyCollection<TValue>
        where TValue : Value
    {
        /// <summary>Initializes a new instance of the <see cref="Values{TValue}"/> class.</summary>
        /// <param name="values">The collection to be represented.</param>
        public Values(IList<TValue> values)
            : base(values)
        {
        }

        /// <summary>Gets label.</summary>
        public string Label { get; internal set; }

        /// <summary>Gets EEP.</summary>
        public Eep Eep { get; internal set; }
    }

    /// <summary>Factory for values.</summary>
    public class ValuesFactory
    {
        private readonly int length;
        private readonly Func<Eep, Format> getFormat;
        /// <summary>
        /// One Values instance is reused for every call, so a result returned earlier changes when
        /// CreateValues runs again.
        /// </summary>
        private Values<Value> lastValues;

        /// <summary>Creates new instance for values of Rx channel.</summary>
        /// <returns>Instance.</returns>
        public static ValuesFactory CreateInstanceRx()
        {
            // An Rx channel decodes 6 registers and a Tx channel decodes 7; regs and every format
            // must match that count.
            return new ValuesFactory(6, Formats.GetFormatRx);
        }

        /// <summary>Creates new instance for values of Tx channel.</summary>
        /// <returns>Instance.</returns>
        public static ValuesFactory CreateInstanceTx()
        {
            return new ValuesFactory(7, Formats.GetFormatTx);
        }

        /// <summary>Initializes a new instance of the <see cref="ValuesFactory"/> class.</summary>
        /// <param name="length">Count of formats.</param>
        /// <param name="getFormat">The function to get format by EEP.</param>
        private ValuesFactory(int length, Func<Eep, Format> getFormat)
        {
            this.length = length;
            this.getFormat = getFormat;
            // The shared instance starts with empty Value objects that have no format until an EEP
            // is applied.
            this.lastValues = this.CreateValues();
        }

        /// <summary>Creates values.</summary>
        /// <param name="eep">EEP.</param>
        /// <param name="regs">Values.</param>
        /// <returns>Values.</returns>
        public Values<Value> CreateValues(Eep eep, ushort[] regs)
        {
            // Length is checked before any Value is touched, so a bad array leaves the previous
            // values intact.
            Utility.CheckLengthThrow(regs, this.length, nameof(regs));

            // Is the old Values object suitable for new values.
            Values<Value> ret = this.lastValues;
            // Formats are reassigned only when the EEP changes; repeated calls with the same EEP
            // keep the existing ValueFormat objects.
            if (this.lastValues.Eep != eep)
            {
                Format f = this.getFormat(eep);
                ret.Label = f.Label;
                ret.Eep = eep;
                for (int i = 0; i < this.length; i++)
                {
                    Value v = ret[i];
                    // The format for the EEP must supply at least one ValueFormat per decoded
                    // register.
                    ValueFormat vf = f.ValueFormats[i];
                    v.ValueFormat = vf;
                }
            }

            // Set raw values.
            for (int i = 0; i < this.length; i++)
            {
                // Each value gets its own register and the full array, because multipliers may
                // read other registers.
                ret[i].SetRaw(regs[i], regs);
            }

            this.lastValues = ret;
            return ret;
        }

        private Values<Value> CreateValues()
        {
            var valueList = new List<Value>();
            for (int i = 0; i < this.length; i++)
            {
                valueList.Add(new Value());
            }

            return new Values<Value>(valueList);
        }
    }
}
