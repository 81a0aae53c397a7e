/*
 * Holds a three-byte EEP value as Rorg, Func and Type. It converts that value between bytes,
 * hexadecimal text such as "A5-02-05" and a three-register array. SerValue routes XML text through
 * ToString and FromString, so XML serialization writes the value as one text node instead of the
 * three byte properties, which are marked XmlIgnore. Equality and hashing use only the three
 * bytes.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;


namespace Nortaza.Gateway.EnOcean
{
    [Serializable]
    public class Eep
    {
		public static readonly Eep Max = new Eep(255, 255, 255);
		public static readonly Eep Min = new Eep(0, 0, 0);
        /// <summary>
        /// Unlike Min, each read returns a new instance, though its bytes equal Min's.
        /// </summary>
        public static Eep Null => new Eep(0, 0, 0);

        public static Eep Parse(string value)
        {
            return new Eep(value);
        }

		[XmlText]
		public string SerValue
		{
			get { return this.ToString(); }
			set { this.FromString(value); }
		}

		[XmlIgnore]
		public byte Rorg { get; private set; }
		[XmlIgnore]
		public byte Func { get; private set; }
		[XmlIgnore]
		public byte Type { get; private set; }

		public Eep()
		{ }

		public Eep(Eep eep)
			: this(eep.Rorg, eep.Func, eep.Type)
		{ }

		public Eep(byte rorg, byte func, byte type)
		{
			this.Rorg = rorg;
			this.Func = func;
			this.Type = type;
		}
			
		public Eep(string eep)
		{
			this.FromString(eep);
		}

		public Eep(ushort[] regs)
		{
			this.FromRegisters(regs);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			var eep = (Eep)obj;

			return this.Rorg == eep.Rorg && this.Func == eep.Func && this.Type == eep.Type;
		}

        public override int GetHashCode()
        {
            // Packs the bytes into separate bit ranges, so A5-02-05 gives 0xA50205 and different
            // values never share a hash.
            return (Rorg << 16) + (Func << 8) + Type;
        }

        private void FromString(string value)
		{
			// Dashes are optional and may be mixed, so "A50205", "A5-0205" and "A5-02-05" all
			// pass; any other length or character throws.
			if (!new Regex("^([a-fA-F0-9]{2}-?[a-fA-F0-9]{2}-?[a-fA-F0-9]{2})$").IsMatch(value))
			{
				throw new ArgumentException("Wrong Eep string. It must be a hexadecimal number from 00-00-00 to FF-FF-FF.");
			}

			value = value.Replace("-", "");

			this.Rorg = byte.Parse(value.Substring(0, 2), NumberStyles.HexNumber);
			this.Func = byte.Parse(value.Substring(2, 2), NumberStyles.HexNumber);
			this.Type = byte.Parse(value.Substring(4, 2), NumberStyles.HexNumber);
		}

		public override string ToString()
		{
			return string.Format("{0,0:X2}-{1,0:X2}-{2,0:X2}", this.Rorg, this.Func, this.Type);
		}

		private void FromRegisters(ushort[] regs)
		{
            Utility.CheckLengthThrow(regs, 3, nameof(regs));

            this.Rorg = (byte)regs[0];
			// A register holding 9999 becomes 0xFF, and any other value keeps only its low byte,
			// so 0x0102 gives 0x02; Rorg gets no 9999 handling.
			this.Func = regs[1] == 9999 ? (byte)0xFF : (byte)regs[1];
			this.Type = regs[2] == 9999 ? (byte)0xFF : (byte)regs[2];
		}

		public ushort[] ToRegisters()
		{
			// 0xFF is written back as 255, not 9999.
			return new ushort[] { this.Rorg, this.Func, this.Type };
		}
	}
}
