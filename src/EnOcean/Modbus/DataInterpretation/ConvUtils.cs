/*
 * Helpers that convert between Modbus register arrays (one ushort per element) and gateway values:
 * EnOcean IDs, labels, strings, enums and versions. They also group radio channels into devices.
 * Every method is static and keeps no state, so calls can come in any order. A version travels in
 * one register as major*100+minor and as text "V<major>.<two-digit minor>", and the register, text
 * and Version forms convert into each other.
 */
using Nortaza.Gateway.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Nortaza.Gateway.EnOcean.Modbus.DataInterpretation
{
	public static class ConvUtils
	{
		/// <summary>
		/// Keeps only the low byte of each register, so 0x0141 becomes 0x41; the output has as many
		/// elements as the input.
		/// </summary>
		public static byte[] CastUInt16ToUInt8Array(ushort[] array)
		{
			int len = array.Length;
			byte[] resultArray = new byte[len];
			for (int i = 0; i < len; i++)
			{
				resultArray[i] = (byte)array[i];
			}
			return resultArray;
		}

		/// <summary>
		/// Creates device model from given list of rx and tx channels
		/// </summary>
		public static List<Device> GetDeviceList(System.Collections.Generic.IReadOnlyList<RxChannel> rxChannels, System.Collections.Generic.IReadOnlyList<TxChannel> txChannels)
		{
			List<Device> ret = new List<Device>();
			int seq = 0;

			// Rx channels are grouped by SenderID in order of first appearance, and each group
			// becomes a Device numbered by seq. The working copies are consumed, so each channel
			// lands in one device. For example, rx senders A,B,A and tx destinations B,C give
			// device 0 = A with two rx, device 1 = B with one rx and one tx, and device 2 = C with
			// tx only.
			List<RxChannel> rxChannels2 = new List<RxChannel>(rxChannels);
			while (rxChannels2.Count > 0)
			{
				EnOceanID addr = rxChannels2[0].SenderID;
				List<RxChannel> rxItem = new List<RxChannel>(rxChannels2.Where(ch => ch.SenderID.Equals(addr)));
				foreach (RxChannel item in rxItem)
				{
					rxChannels2.Remove(item);
				}
				ret.Add(new Device(seq++)
				{
					ID = addr,
					RxChannels = rxItem
				});
			}

			// Tx channels whose DestinationID matches an existing device attach to it; matching
			// uses EnOceanID.Equals, which compares the four bytes.
			List<TxChannel> txChannels2 = new List<TxChannel>(txChannels);
			foreach (Device device in ret)
			{
				device.TxChannels = new List<TxChannel>(txChannels2.Where(ch => ch.DestinationID.Equals(device.ID)));
				foreach (TxChannel item in device.TxChannels)
				{
					txChannels2.Remove(item);
				}
			}

			// Tx channels left over, with no rx device of the same ID, form tx-only devices
			// numbered on after the rx ones.
			while (txChannels2.Count > 0)
			{
				EnOceanID addr = txChannels2[0].DestinationID;
				List<TxChannel> txItem = new List<TxChannel>(txChannels2.Where(ch => ch.DestinationID.Equals(addr)));
				foreach (TxChannel item in txItem)
				{
					txChannels2.Remove(item);
				}
				ret.Add(new Device(seq++)
				{
					ID = addr,
					TxChannels = txItem
				});
			}

			return ret;
		}

		/// <summary>
		/// True only for FF-FF-FF-xx where xx lies in 01..7F; FF-FF-FF-01 passes, while FF-FF-FF-00
		/// and FF-FF-FF-80 fail.
		/// </summary>
		public static bool IsBaseID(EnOceanID id)
		{
			if (id.ID3 != 0xFF)
			{
				return false;
			}
			if (id.ID2 != 0xFF)
			{
				return false;
			}
			if (id.ID1 != 0xFF)
			{
				return false;
			}
			if (id.ID0 < 0x01 || id.ID0 > 0x7f)
			{
				return false;
			}
			return true;
		}

		public static string LabelToStr(Label value)
		{
			// Each register holds one UTF-16 character; the characters selected by value.Length
			// form the text.
			ushort[] tmp = value.Characters.GetRange(0, value.Length);
			int len = tmp.Length;
			char[] word = new char[len];
			for (int i = 0; i < len; i++)
			{
				word[i] = (char)tmp[i];
			}
			return new string(word);
		}

		public static T NumToEnum<T>(ushort value)
		{
			return NumToEnum<T>((int)value);
		}

		/// <summary>
		/// Accepts only types whose direct base is System.Enum. Enum.ToObject also returns values
		/// that have no named member, such as 7 for an enum with members 0..2.
		/// </summary>
		private static T NumToEnum<T>(int value)
		{
			if (typeof(T).BaseType != typeof(Enum))
			{
				throw new ArgumentException("T must be of type System.Enum.");
			}

			return (T)Enum.ToObject(typeof(T), value);
		}

		/// <summary>
		/// Yields the enum's zero value even when the enum defines no member for it.
		/// </summary>
		public static T InitEnum<T>()
		{
			return NumToEnum<T>(0);
		}

		public static IEnumerable<T> GetEnumElementsFromZeroUp<T>()
		{
			Type t = typeof(T);
			if (!t.IsEnum)
			{
				throw new InvalidOperationException("The type parametr must be an Enum.");
			}

			// The cast through int needs an int-based enum; negative members are dropped, so
			// members {-1, 0, 3} yield 0 and 3.
			return t.GetEnumValues().Cast<int>().Where(n => n >= 0).Cast<T>();
		}

		/// <summary>
		/// Usage is "RemoveDiacritism(mytext);".
		/// </summary>
		/// <param name="Text">Text to be diacritics removed from.</param>
		/// <returns>Text without diacritics.</returns>
		public static string RemoveDiacritism(string Text)
		{
			// Null comes back as null. Otherwise FormD decomposition splits accented letters into
			// a base letter plus non-spacing marks. The marks are dropped and the rest is
			// recomposed, so "é" becomes "e".
			if (null == Text)
			{
				return Text;
			}
			// this only works if the diac chars are single chars
			var normalized = Text.Normalize(NormalizationForm.FormD);

			var sb = new StringBuilder();

			for (int i = 0; i < normalized.Length; i++)
			{
				if (CharUnicodeInfo.GetUnicodeCategory(normalized[i]) != UnicodeCategory.NonSpacingMark)
				{
					sb.Append(normalized[i]);
				}
			}

			return sb.ToString().Normalize(NormalizationForm.FormC);
		}

		public static string SignalStrengthToStr(ushort value)
		{
			// Prints the register as a negative dBm reading, so 85 gives " - 85 dBm".
			return string.Format(" - {0} dBm", value);
		}

		public static ushort[] StrToUInt16Array(string value)
		{
			// Null yields an empty array. Otherwise surrounding whitespace is trimmed and each
			// UTF-16 code unit becomes one register, so " AB " gives {65, 66}.
			if (null == value)
			{
				return new ushort[] { };
			}

			value = value.Trim();
			char[] tmp = value.ToCharArray();
			int len = tmp.Length;
			ushort[] array = new ushort[len];
			for (int i = 0; i < len; i++)
			{
				array[i] = tmp[i];
			}
			return array;
		}

		public static Version VersionFormRegs(ushort value)
		{
			// The register packs major*100+minor, so 213 gives 2.13 and 5 gives 0.5.
			return new Version(value / 100, value % 100);
		}

		public static Version VersionFromStr(string value)
		{
			// Drops the leading character (the "V" that VersionToStr writes), so "V2.05" parses to
			// major 2, minor 5.
			value = value.Remove(0, 1);
			return Version.Parse(value);
		}

		public static ushort VersionToRegs(Version value)
		{
			// Reverse of VersionFormRegs: 2.13 gives 213.
			return (ushort)(value.Major * 100 + value.Minor);
		}

		public static string VersionToStr(Version value)
		{
			// The minor is zero-padded to two digits, so 2.5 gives "V2.05", which VersionFromStr
			// reads back.
			return string.Format("V{0}.{1:D2}", value.Major, value.Minor);
		}
	}
}
