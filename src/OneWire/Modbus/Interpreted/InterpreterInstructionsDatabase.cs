using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

using Nortaza.Gateway.Properties;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
	/// <summary>
	/// Databáza inštrukcií pre parsovanie surových hodnôt na 16b registroch na výsledné fyzikálne hodnoty.
	/// </summary>
	/// <remarks>
	/// Používa inštrukcie zo zdrojového súboru "Families.xml".
	/// 1) Vytvorí inštancie všetkých inštrukcií načítaním zo zdroja.
	/// Počer a atómovú štruktúru inštrukcií definuje zrojový dokument.
	/// Nakoniec udrží pohľady na kolekciu inštrukcií (aj podľa "Key") viditeľné na public byť.
	/// 2) [from MSDN]Static constructor is called automatically to initialize the class before the first instance is created or any static members are referenced.
	/// 3) [from MSDN]Initializes any static data...[and] Performs any action that needs to be performed once during the lifetime of the program.
	/// 4) [from C# Docs]If a static constructor is present in a class, it is executed before a static or instance method called.
	/// </remarks>
	public static class InterpreterInstructionsDatabase
	{
		public const string NullKey = "null";

		private static readonly Dictionary<byte, InterpreterInstructions> loadedInstancesByteKey;

		private static readonly Dictionary<string, InterpreterInstructions> loadedInstances;

		/// <summary>
		/// Runs once, before first use, and loads every Item from the Families resource under its
		/// key string. A duplicate key throws from Dictionary.Add, which surfaces as a
		/// TypeInitializationException on first access.
		/// </summary>
		static InterpreterInstructionsDatabase()
		{
			// Načítanie Inštrukcií.
			loadedInstancesByteKey = new Dictionary<byte, InterpreterInstructions>();
			loadedInstances = new Dictionary<string, InterpreterInstructions>();
			using (XmlReader reader = XmlReader.Create(new StringReader(Resources.Families)))
			{
				while (reader.ReadToFollowing("Item"))
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						var interpreter = new InterpreterInstructions();
						interpreter.ReadXml(reader);
						loadedInstances.Add(interpreter.Key, interpreter);
						byte byteKey;
						// Keys that parse as hex after removing "0x" are also indexed by byte,
						// e.g. "0x1A" gives 26. Keys such as "null", or values above FF, stay in
						// the string map only.
						if (Byte.TryParse(interpreter.Key.Replace("0x", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byteKey))
						{
							loadedInstancesByteKey.Add(byteKey, interpreter);
						}
					}
				}
			}
		}

		/// <returns>The instance defined under <see cref="NullKey"/> in the DB.</returns>
		public static IInterpreterInstructions GetNullInstructions()
		{
			// Throws KeyNotFoundException if the resource has no "null" item; both lookups fall
			// back to it.
			return loadedInstances[NullKey];
		}

		public static IInterpreterInstructions GetInstructions(string key)
		{
			InterpreterInstructions instructions;
			// An unknown key returns the null instructions instead of throwing.
			if (!loadedInstances.TryGetValue(key, out instructions))
			{
				return GetNullInstructions();
			}
			return instructions;
		}

		public static IInterpreterInstructions GetInstructions(byte key)
		{
			InterpreterInstructions instructions;
			if (!loadedInstancesByteKey.TryGetValue(key, out instructions))
			{
				return GetNullInstructions();
			}

			return instructions;
		}
	}
}
