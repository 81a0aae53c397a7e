/*
 * Loads value descriptors for EEP profiles from embedded XML resources and caches them per EEP
 * text. Received (Rx) profiles have six values and transmitted (Tx) profiles seven. On a cache
 * miss, GetFormatRx/GetFormatTx parse the profile element and build a Format with one ValueFormat
 * per V1..Vn child. Any failure falls back to the Eep.Null format, which the static constructor
 * loads first. Cached Format objects are shared by every caller. Manufacturer_pokus likewise maps
 * manufacturer IDs from a resource to names.
 */
using Nortaza.Gateway.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Nortaza.Gateway.EnOcean.Modbus.DataInterpretation
{
	public class Manufacturer_pokus
	{
		public ushort ID { get; }

		public string Name { get; }

		public static Manufacturer_pokus Default { get; }

		private static readonly Dictionary<ushort, Manufacturer_pokus> manufacturers;

		static Manufacturer_pokus()
		{
			// Unknown IDs resolve to this default. Each root child of the resource needs an id in
			// hexadecimal and a name; a repeated id makes ToDictionary throw during type
			// initialization.
			Default = new Manufacturer_pokus(0x00, "Undefined");
			manufacturers = XDocument.Parse(Resources.manufacturers)
				.Root.Elements()
				.Select(man => new Manufacturer_pokus(
					id: Convert.ToUInt16((string)man.Element("id"), 16),
					name: (string)man.Element("name")
				))
				.ToDictionary(m => m.ID);
		}

		public static Manufacturer_pokus GetInstance(ushort id)
		{
			if (!manufacturers.TryGetValue(id, out Manufacturer_pokus manufacturer))
			{
				return Default;
			}
			return manufacturer;
		}

		public Manufacturer_pokus(ushort iD, string name)
		{
			ID = iD;
			Name = name;
		}
	}

	internal static class Formats
	{
		public const string SByte = "s8";
		public const string Byte = "u8";
		public const string Ushort = "u16";
		public const string Short = "s16";
		public const string Enum = "e";
		public const string Bool = "b";

		private static readonly XDocument xmlRxValues;
		private static readonly XDocument xmlTxValues;

		static Formats()
		{
			loadedFormatsRx = new Dictionary<string, Format>();
			loadedFormatsTx = new Dictionary<string, Format>();

			xmlRxValues = XDocument.Parse(Resources.RxProfiles);
			xmlTxValues = XDocument.Parse(Resources.TxProfiles);

			// The Null entries must load, and load successfully, before any other lookup, because
			// the fallback in GetFormatRx/GetFormatTx reads them from the cache.
			GetFormatRx(Eep.Null);
			GetFormatTx(Eep.Null);
		}

		public static Format GetFormatRx(Eep eep)
		{
			string sEep = eep.ToString();
			// Keyed by the EEP's text. A profile that fails to read is cached with the Null
			// format, so later calls do not retry it.
			if (!loadedFormatsRx.TryGetValue(sEep, out Format format))
			{
				try
				{
					format = ReadFormatRx(sEep);
				}
				catch (Exception)
				{
					// There is an error in xml descriptor - load default instead.
					format = loadedFormatsRx[Eep.Null.ToString()];
				}
				loadedFormatsRx.Add(sEep, format);
			}
			return format;
		}

		public static Format GetFormatTx(Eep eep)
		{
			string sEep = eep.ToString();
			if (!loadedFormatsTx.TryGetValue(sEep, out Format format))
			{
				try
				{
					format = ReadFormatTx(sEep);
				}
				catch (Exception)
				{
					// There is an error in xml descriptor - load default instead.
					format = loadedFormatsTx[Eep.Null.ToString()];
				}
				loadedFormatsTx.Add(sEep, format);
			}
			return format;
		}

		/// <summary>
		/// A storage of loaded known descriptors
		/// </summary>
		private static readonly Dictionary<string, Format> loadedFormatsRx;

		/// <summary>
		/// A storage of loaded known descriptors
		/// </summary>
		private static readonly Dictionary<string, Format> loadedFormatsTx;

		private static Format ReadFormatRx(string eep)
		{
			string sEep = eep;
			if (!loadedFormatsRx.TryGetValue(sEep, out Format format))
			{
				// First throws when no profile carries this eep attribute, which sends the caller
				// to its fallback.
				var formatEl = xmlRxValues.Root.Elements().First(e => e.Attribute("eep").Value == sEep);
				format = new Format
				{
					Eep = formatEl.Attribute("eep").Value.Trim(),
					Label = formatEl.Attribute("label").Value.Trim()
				};
				var vfs = new List<ValueFormat>(6);
				// Rx profiles must define V1..V6; a missing element or attribute throws, and the
				// whole profile then falls back.
				for (int i = 1; i <= 6; i++)
				{
					var vf = ReadValueFormat(formatEl.Element("V" + i));
					vfs.Add(vf);
				}
				format.ValueFormats = new ReadOnlyCollection<ValueFormat>(vfs);
			}
			return format;
		}

		private static Format ReadFormatTx(string eep)
		{
			string sEep = eep;
			if (!loadedFormatsTx.TryGetValue(sEep, out Format format))
			{
				var formatEl = xmlTxValues.Root.Elements().First(e => e.Attribute("eep").Value == sEep);
				format = new Format
				{
					Eep = formatEl.Attribute("eep").Value.Trim(),
					Label = formatEl.Attribute("label").Value.Trim()
				};
				var vfs = new List<ValueFormat>(7);
				// Tx profiles carry seven values, V1..V7, matching ValuesFactory.CreateInstanceTx.
				for (int i = 1; i <= 7; i++)
				{
					var vf = ReadValueFormat(formatEl.Element("V" + i));
					vfs.Add(vf);
				}
				format.ValueFormats = new ReadOnlyCollection<ValueFormat>(vfs);
			}
			return format;
		}

		private static Dictionary<ushort, string> ReadEnum(string text)
		{
			var val = new Dictionary<ushort, string>();
			// The text "0" means no enumeration and yields null. Otherwise "0:Off;1:On" maps 0 to
			// "Off" and 1 to "On". A repeated key or an item without a colon throws.
			if (text == "0")
			{
				val = null;
			}
			else
			{
				string[] items = text.Split(';');
				foreach (var item in items)
				{
					string[] pair = item.Split(':');
					ushort v = ushort.Parse(pair[0]);
					string s = pair[1];
					val.Add(v, s);
				}
			}
			return val;
		}

		private static Func<ushort[], double> ReadMultiplier(string text)
		{
			Func<ushort[], double> ret;
			try
			{
				// The expression names the register array "vals", which is rewritten to Dynamic
				// LINQ's "it". It is compiled to a delegate that receives the whole register
				// array; a plain "0.1" compiles to a constant factor.
				ret = System.Linq.Dynamic.DynamicExpression.ParseLambda<ushort[], double>(
					text.Replace("vals", "it")).Compile();
			}
			catch (Exception)
			{
				throw;
			}
			return ret;
		}

		private static string ReadUnit(string text)
		{
			// The unit "0" means no unit and becomes an empty string.
			if (text == "0")
			{
				return "";
			}
			return text;
		}

		private static ValueFormat ReadValueFormat(XElement value)
		{
			// Every attribute is required; a missing one throws, and that profile falls back to
			// the Null format.
			var vf = new ValueFormat()
			{
				Label = value.Attribute("label").Value.Trim(),
				Type = value.Attribute("type").Value.Trim(),
				Min = (double)value.Attribute("min"),
				Max = (double)value.Attribute("max"),
				Enum = ReadEnum(value.Attribute("enum").Value.Trim()),
				Multiplier = ReadMultiplier(value.Attribute("multiplier").Value.Trim()),
				Unit = ReadUnit(value.Attribute("unit").Value.Trim())
			};

			return vf;
		}
	}

	public class Format
	{
		public string Eep;
		public string Label;
		public ReadOnlyCollection<ValueFormat> ValueFormats;
		public Format()
		{
		}
	}

	/// <summary>
	/// Describes how one register is shown. Type picks a signed or unsigned reading in
	/// Value.SetRaw, Multiplier scales it, and Unit is appended. Enum is null when the profile
	/// gives none.
	/// </summary>
	public class ValueFormat
	{
		public string Label;
		public string Type;
		public double Min;
		public double Max;
		public Dictionary<ushort, string> Enum;
		public Func<ushort[], double> Multiplier;
		public string Unit;
		public ValueFormat()
		{
		}
	}
}
