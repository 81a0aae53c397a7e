/*
 * Four-byte EnOcean address with text, register and XML forms. Text is written most-significant
 * byte first as ID3-ID2-ID1-ID0, while registers run ID0..ID3 with one byte per register. XML
 * serialization goes through SerValue, so the hex text is what gets stored and parsed back.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Nortaza.Gateway.EnOcean.Modbus.DataInterpretation
{
	[Serializable]
	public class EnOceanID
	{
		public static readonly EnOceanID Max = new EnOceanID(0xff, 0xff, 0xff, 0xff);
		public static readonly EnOceanID Min = new EnOceanID(0x00, 0x00, 0x00, 0x00);

		[XmlText]
		public string SerValue { get => ToString(); set => FromString(value); }

		[XmlIgnore]
		public byte ID0 { get; private set; }

		[XmlIgnore]
		public byte ID1 { get; private set; }

		[XmlIgnore]
		public byte ID2 { get; private set; }

		[XmlIgnore]
		public byte ID3 { get; private set; }

		public EnOceanID() { }

		public EnOceanID(byte iD0, byte iD1, byte iD2, byte iD3)
		{
			ID0 = iD0; ID1 = iD1; ID2 = iD2; ID3 = iD3;
		}

		public EnOceanID(string id)
		{
			FromString(id);
		}

		public EnOceanID(ushort[] regs)
		{
			FromRegisters(regs);
		}

		public override bool Equals(object obj)
		{
			// Only exact EnOceanID instances can compare equal, and then all four bytes must
			// match.
			if (obj == null || obj.GetType() != typeof(EnOceanID))
			{
				return false;
			}

			EnOceanID ID = (EnOceanID)obj;
			return (ID0 == ID.ID0) && (ID1 == ID.ID1) && (ID2 == ID.ID2) && (ID3 == ID.ID3);
		}

		public override int GetHashCode()
		{
			// Agrees with Equals: equal bytes give equal hashes.
			return ((ID0 << 24) + (ID1 << 16) + (ID2 << 8) + ID3);
		}

		private void FromString(string value)
		{
			// Each hyphen is optional, so "01-23-45-67" and "01234567" both give ID3=0x01,
			// ID2=0x23, ID1=0x45, ID0=0x67.
			Regex regex = new Regex("^([a-fA-F0-9]{2}-?[a-fA-F0-9]{2}-?[a-fA-F0-9]{2}-?[a-fA-F0-9]{2})$");
			if (regex.IsMatch(value) == false)
			{
				string message = "Wrong EnOceanID string. It must be a hexadecimal number from 00-00-00-00 to FF-FF-FF-FF.";
				throw new ArgumentException(message);
			}

			value = value.Replace("-", "");
			ID3 = byte.Parse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
			ID2 = byte.Parse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
			ID1 = byte.Parse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
			ID0 = byte.Parse(value.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
		}

		public override string ToString()
		{
			return string.Format("{0,0:X2}-{1,0:X2}-{2,0:X2}-{3,0:X2}", ID3, ID2, ID1, ID0);
		}

		private void FromRegisters(ushort[] regs)
		{
			// The register count is checked against 4 before indexing, and each register keeps
			// only its low byte.
			Utility.CheckLengthThrow(regs, 4, "regs");
			ID0 = (byte)regs[0];
			ID1 = (byte)regs[1];
			ID2 = (byte)regs[2];
			ID3 = (byte)regs[3];
		}

		public ushort[] ToRegisters()
		{
			// Same order that FromRegisters reads, so the two round-trip.
			return new ushort[] { this.ID0, this.ID1, this.ID2, this.ID3 };
		}

		public static EnOceanID Parse(string value)
		{
			return new EnOceanID(value);
		}

		public static EnOceanID CreateFromRegisters(ushort[] regs)
		{
			Utility.CheckLengthThrow<ushort>(regs, 4, "regs");
			return new EnOceanID()
			{
				ID0 = (byte)regs[0],
				ID1 = (byte)regs[1],
				ID2 = (byte)regs[2],
				ID3 = (byte)regs[3]
			};
		}

		public static bool IsEmpty(EnOceanID enOceanID)
		{
			// Treats the Max (all FF) and Min (all 00) addresses as unset; X2 formatting yields
			// upper-case hex, so the text comparison matches.
			return (enOceanID.ToString() == "FF-FF-FF-FF")
				|| (enOceanID.ToString() == "00-00-00-00");
		}
	}
}
