/*
 * Builds display values for a telegram's registers, with one ValuesFactory per direction: six
 * values for Rx and seven for Tx, formatted through Formats. The factory owns a single Values
 * collection made in its constructor and rewrites it on every CreateValues call. A returned
 * collection therefore changes on the next call and is shared by everything that kept it.
 */
using System;
using System.Collections.Generic;

namespace Nortaza.Gateway.EnOcean.Modbus.DataInterpretation
{
#pragma warning disable

	public class Values<TValue> : System.Collections.ObjectModel.ReadOnlyCollection<TValue>
		where TValue : Value
	{
		public Values(IList<TValue> values) : base(values)
		{
		}

		public string Label { get; internal set; }

		public Eep Eep { get; internal set; }
	}

	public class ValuesFactory
	{
		private readonly int length;
		private readonly Func<Eep, Format> getFormat;

		public static ValuesFactory CreateInstanceRx()
		{
			return new ValuesFactory(6, Formats.GetFormatRx);
		}

		public static ValuesFactory CreateInstanceTx()
		{
			return new ValuesFactory(7, Formats.GetFormatTx);
		}

		private Values<Value> lastValues;

		private ValuesFactory(int length, Func<Eep, Format> getFormat)
		{
			this.length = length;
			this.getFormat = getFormat;
			lastValues = CreateValues();
		}

		public Values<Value> CreateValues(Eep eep, ushort[] regs)
		{
			// The length of regs is checked against this factory's value count before any
			// indexing.
			Utility.CheckLengthThrow(regs, length, "regs");

			var vals = lastValues;

			// Descriptors are reapplied only when eep is not the very object applied last time;
			// otherwise the previous formats stay and only the raw values refresh.
			if (!ReferenceEquals(lastValues.Eep, eep))
			{

				// the EEP has change, reinitialize values description
				var format = getFormat(eep);
				vals.Label = format.Label;
				vals.Eep = eep;
				for (int i = 0; i < length; i++)
				{
					Value value = vals[i];
					ValueFormat valueFormat = format.ValueFormats[i];
					value.ValueFormat = valueFormat;
				}
			}

			for (int i = 0; i < length; i++)
			{
				vals[i].SetRaw(regs[i], regs);
			}

			lastValues = vals;

			return vals;
		}

		private Values<Value> CreateValues()
		{
			// Placeholder values with no format yet; the first CreateValues call assigns their
			// formats.
			var vals = new List<Value>();
			for (int i = 0; i < length; i++)
			{
				vals.Add(new Value());
			}
			return new Values<Value>(vals);
		}
	}
}
