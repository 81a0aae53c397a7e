/*
 * One decoded register value: keeps the raw number and a display text built from its ValueFormat.
 * ValuesFactory sets ValueFormat first and then calls SetRaw on every refresh.
 */
using System;
using System.Linq.Dynamic;

namespace Nortaza.Gateway.EnOcean.Modbus.DataInterpretation
{
	public class Value
	{
		public string Name
		{
			get
			{
				return ValueFormat.Label;
			}
		}

		public ValueFormat ValueFormat { get; internal set; }

		private string _text;

		public string Text
		{
			get
			{
				return _text;
			}
		}

		private ushort _raw;

		public ushort Raw
		{
			get
			{
				return _raw;
			}
		}

		internal void SetRaw(ushort value, ushort[] values)
		{
			var vf = ValueFormat;
			// s16, e and b read the register as signed, so 65526 becomes -10; u16 and any other
			// type read it unsigned. A multiplier of exactly 1 prints the bare number, otherwise
			// the product, so -10 with 0.5 gives "-5 " plus the unit. The multiplier receives all
			// registers, so it can depend on neighbouring values.
			switch (vf.Type)
			{
				case "s16": _text = vf.Multiplier(values) != 1 ? $"{(short)value * vf.Multiplier(values)} {vf.Unit}" : $"{(short)value} {vf.Unit}"; break;
				case "e": _text = vf.Multiplier(values) != 1 ? $"{(short)value * vf.Multiplier(values)} {vf.Unit}" : $"{(short)value} {vf.Unit}"; break;
				case "b": _text = vf.Multiplier(values) != 1 ? $"{(short)value * vf.Multiplier(values)} {vf.Unit}" : $"{(short)value} {vf.Unit}"; break;
				case "u16":
				default: _text = vf.Multiplier(values) != 1 ? $"{value * vf.Multiplier(values)} {vf.Unit}" : $"{value} {vf.Unit}"; break;
			}
			this._raw = value;
		}
	}
}
