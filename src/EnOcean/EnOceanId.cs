/*
 * Holds a four-byte EnOcean ID and converts it between bytes, dash-separated hexadecimal text and
 * a four-register array. The text form lists ID3 first and ID0 last, while the register form lists
 * ID0 first, so "01-02-03-04" yields registers {4, 3, 2, 1}. SerValue makes XML serialization use
 * the text form. Equality compares the four bytes of objects of exactly this type, and the ==
 * operator adds null handling on top of Equals.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;


namespace Nortaza.Gateway.EnOcean
{
    [Serializable]
    public class EnOceanID
    {
        public static readonly EnOceanID Max = new EnOceanID(255, 255, 255, 255);
		public static readonly EnOceanID Min = new EnOceanID(0, 0, 0, 0);

        public static EnOceanID Parse(string value)
        {
            return new EnOceanID(value);
        }

        public static EnOceanID CreateFromRegisters(ushort[] regs)
        {
            Utility.CheckLengthThrow(regs, 4, nameof(regs));

			// Only the low byte of each register is kept, and regs[0] becomes ID0.
			return new EnOceanID()
            {
                ID0 = (byte)regs[0],
                ID1 = (byte)regs[1],
                ID2 = (byte)regs[2],
                ID3 = (byte)regs[3],
            };
        }

        /// <summary>
        /// Compares the text form, so an ID counts as empty when all four bytes are 0xFF or all
        /// four are 0x00.
        /// </summary>
        public static bool IsEmpty(EnOceanID enOceanID)
        {
            return (enOceanID.ToString() == "FF-FF-FF-FF") ||
                   (enOceanID.ToString() == "00-00-00-00");
        }

		[XmlText]
		public string SerValue
		{
			get { return this.ToString(); }
			set { this.FromString(value); }
		}

		[XmlIgnore]
		public byte ID0 { get; private set; }
		[XmlIgnore]
		public byte ID1 { get; private set; }
		[XmlIgnore]
		public byte ID2 { get; private set; }
		[XmlIgnore]
		public byte ID3 { get; private set; } 

		public EnOceanID()
		{ }

		public EnOceanID(byte iD0, byte iD1, byte iD2, byte iD3)
        {
            this.ID0 = iD0;
            this.ID1 = iD1;
            this.ID2 = iD2;
            this.ID3 = iD3;
        }

		public EnOceanID(string id)
        {
            this.FromString(id);
        }

		public EnOceanID(ushort[] regs)
		{
			this.FromRegisters(regs);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			// An instance of a derived type never equals an EnOceanID here.
			if (obj.GetType() != typeof(EnOceanID)) 
			{
				return false;
			}

			var enOceanId = (EnOceanID)obj;

			return this.ID0 == enOceanId.ID0 &&
				   this.ID1 == enOceanId.ID1 &&
				   this.ID2 == enOceanId.ID2 &&
				   this.ID3 == enOceanId.ID3;
		}

        public override int GetHashCode()
        {
            // Packs the bytes in register order with ID0 highest, so distinct IDs never collide;
            // an ID0 of 0x80 or more makes the hash negative.
            return (ID0 << 24) + (ID1 << 16) + (ID2 << 8) + ID3;
        }

        private void FromString(string value)
		{
			// Accepts eight hex digits with an optional dash between each pair.
			if (!new Regex("^([a-fA-F0-9]{2}-?[a-fA-F0-9]{2}-?[a-fA-F0-9]{2}-?[a-fA-F0-9]{2})$").IsMatch(value))
			{
				throw new ArgumentException("Wrong EnOceanID string. It must be a hexadecimal number from 00-00-00-00 to FF-FF-FF-FF.");
			}

			value = value.Replace("-", "");

			// The first pair of the text is the most significant byte, ID3.
			this.ID3 = byte.Parse(value.Substring(0, 2), NumberStyles.HexNumber);
			this.ID2 = byte.Parse(value.Substring(2, 2), NumberStyles.HexNumber);
			this.ID1 = byte.Parse(value.Substring(4, 2), NumberStyles.HexNumber);
			this.ID0 = byte.Parse(value.Substring(6, 2), NumberStyles.HexNumber);
		}

        public override string ToString()
        {
            return string.Format("{0,0:X2}-{1,0:X2}-{2,0:X2}-{3,0:X2}", this.ID3, this.ID2, this.ID1, this.ID0);
        }

		private void FromRegisters(ushort[] regs)
		{
            Utility.CheckLengthThrow(regs, 4, nameof(regs));

			this.ID0 = (byte)regs[0];
			this.ID1 = (byte)regs[1];
			this.ID2 = (byte)regs[2];
			this.ID3 = (byte)regs[3];
		}

		public ushort[] ToRegisters()
		{
			return new ushort[] { this.ID0, this.ID1, this.ID2, this.ID3 };
		}

		public static bool operator ==(EnOceanID left, EnOceanID right)
		{
			// Two null references are equal, and a null left against a non-null right is not.
			if (ReferenceEquals(left, null))
			{
				return ReferenceEquals(right, null);
			}

			return left.Equals(right);
		}

		public static bool operator !=(EnOceanID left, EnOceanID right)
		{
			return !(left == right);
		}
	}
}
