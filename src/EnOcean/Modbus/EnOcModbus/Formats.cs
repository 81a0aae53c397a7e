/*
 * Loads the Rx and Tx value-format definitions from two XML resources, parsed once in the static
 * constructor, and caches one Format per EEP string in two concurrent dictionaries. GetFormatRx
 * and GetFormatTx check the cache, read the matching XML element on a miss, and fall back to the
 * Eep.Null format on any exception. Each Rx format holds six ValueFormats and each Tx format
 * seven. Each ValueFormat is built from one child element's attributes, and its multiplier
 * expression is compiled into a delegate.
 */
namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Linq.Dynamic.Core;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using Nortaza.Gateway.Properties;

    internal static class Formats
    {
        private static readonly XDocument xmlRxValues;
        private static readonly XDocument xmlTxValues;
        /// <summary>
        /// Keyed by Eep.ToString(). Entries can be the Null fallback stored under another EEP's
        /// key.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Format> loadedFormatsRx = new ConcurrentDictionary<string, Format>();
        private static readonly ConcurrentDictionary<string, Format> loadedFormatsTx = new ConcurrentDictionary<string, Format>();
        /// <summary>
        /// Codes matched against each value element's type attribute; Value.SetRaw switches on
        /// Short, Enum, Bool and Ushort and treats anything else like Ushort.
        /// </summary>
        public const string SByte = "s8";
        public const string Byte = "u8";
        public const string Ushort = "u16";
        public const string Short = "s16";
        public const string Enum = "e";
        public const string Bool = "b";

        static Formats()
        {
            // Parse the profile definitions.
            xmlRxValues = XDocument.Parse(Resources.RxProfiles);
            xmlTxValues = XDocument.Parse(Resources.TxProfiles);

            // Check presence of default values.
            GetFormatRx(Eep.Null);
            GetFormatTx(Eep.Null);
        }

        public static Format GetFormatRx(Eep eep)
        {
            string sEep = eep.ToString();
            // Two threads missing the same key at once may both read the XML; the later write
            // replaces the earlier entry.
            if (!loadedFormatsRx.TryGetValue(sEep, out var format))
            {
                try
                {
                    format = ReadFormatRx(sEep);
                }
                catch (Exception)
                {
                    // Any failure while reading falls back to the Null format: no element with
                    // that eep, a missing attribute or element, a bad number or an unparsable
                    // multiplier.
                    format = loadedFormatsRx[Eep.Null.ToString()];
                }

                // The fallback is cached under the requested key, so a failing EEP is not read
                // from the XML again.
                loadedFormatsRx[sEep] = format;
            }

            return format;
        }

        public static Format GetFormatTx(Eep eep)
        {
            string sEep = eep.ToString();
            if (!loadedFormatsTx.TryGetValue(sEep, out var format))
            {
                try
                {
                    format = ReadFormatTx(sEep);
                }
                catch (Exception)
                {
                    format = loadedFormatsTx[Eep.Null.ToString()];
                }

                loadedFormatsTx[sEep] = format;
            }

            return format;
        }

        private static Format ReadFormatRx(string eep)
        {
            if (!loadedFormatsRx.TryGetValue(eep, out var format))
            {
                // First throws InvalidOperationException when no element matches, and an element
                // without an eep attribute throws NullReferenceException; GetFormatRx catches
                // both.
                XElement xelm = (from e in xmlRxValues.Root.Elements()
                                 where e.Attribute("eep").Value == eep
                                 select e).First();

                format = new Format()
                {
                    Eep = xelm.Attribute("eep").Value.Trim(),
                    Label = xelm.Attribute("label").Value.Trim()
                };

                var valueFormats = new List<ValueFormat>(6);
                // Reads elements V1 to V6. A missing one passes null to ReadValueFormat, which
                // throws.
                for (int i = 1; i <= 6; i++)
                {
                    var valueFormat = ReadValueFormat(xelm.Element("V" + i));
                    valueFormats.Add(valueFormat);
                }

                format.ValueFormats = new ReadOnlyCollection<ValueFormat>(valueFormats);
            }

            return format;
        }

        private static Format ReadFormatTx(string eep)
        {
            if (!loadedFormatsTx.TryGetValue(eep, out var format))
            {
                XElement xelm = (from e in xmlTxValues.Root.Elements()
                                 where e.Attribute("eep").Value == eep
                                 select e).First();

                format = new Format()
                {
                    Eep = xelm.Attribute("eep").Value.Trim(),
                    Label = xelm.Attribute("label").Value.Trim()
                };

                var valueFormats = new List<ValueFormat>(7);
                // Tx formats have seven values, V1 to V7, matching the length used by
                // ValuesFactory.CreateInstanceTx.
                for (int i = 1; i <= 7; i++)
                {
                    var valueFormat = ReadValueFormat(xelm.Element("V" + i));
                    valueFormats.Add(valueFormat);
                }

                format.ValueFormats = new ReadOnlyCollection<ValueFormat>(valueFormats);
            }

            return format;
        }

        private static Dictionary<ushort, string> ReadEnum(string text)
        {
            var enums = new Dictionary<ushort, string>();
            // The text "0" means no enumeration, and null is returned.
            if (text == "0")
            {
                // No enum.
                enums = null;
            }
            else
            {
                // Expects "key:name" pairs separated by ';', for example "0:Off;1:On" gives {0:
                // "Off", 1: "On"}. An empty entry or a non-numeric key makes ushort.Parse throw,
                // and a duplicate key makes Add throw. Text after a second ':' is dropped.
                string[] keyValues = text.Split(';');
                foreach (var keyValue in keyValues)
                {
                    string[] parts = keyValue.Split(':');
                    ushort key = ushort.Parse(parts[0]);
                    string value = parts[1];
                    enums.Add(key, value);
                }
            }

            return enums;
        }

        private static Func<ushort[], double> ReadMultiplier(string text)
        {
            try
            {
                // "vals" in the XML text becomes "it", the implicit parameter that Dynamic LINQ
                // binds to the ushort[] argument. The replace hits every occurrence, including any
                // inside a longer identifier. A constant such as "0.1" yields 0.1 for any register
                // vector.
                return DynamicExpressionParser.ParseLambda<ushort[], double>(null, false, text.Replace("vals", "it")).Compile();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static string ReadUnit(string text)
        {
            // "0" means no unit, and the empty string is returned.
            if (text == "0")
            {
                return string.Empty;
            }

            return text;
        }

        private static ValueFormat ReadValueFormat(XElement value)
        {
            // A missing label, type, enum, multiplier or unit attribute throws
            // NullReferenceException. A missing min or max makes the explicit double conversion
            // throw. Either way the read fails and the caller falls back to the Null format.
            return new ValueFormat()
            {
                Label = value.Attribute("label").Value.Trim(),
                Type = value.Attribute("type").Value.Trim(),
                Min = (double)value.Attribute("min"),
                Max = (double)value.Attribute("max"),
                Enum = ReadEnum(value.Attribute("enum").Value.Trim()),
                Multiplier = ReadMultiplier(value.Attribute("multiplier").Value.Trim()),
                Unit = ReadUnit(value.Attribute("unit").Value.Trim())
            };
        }
    }

    /// <summary>Represents a format of values.</summary>
    public class Format
    {
        /// <summary>Eep</summary>
        public string Eep;

        /// <summary>Label</summary>
        public string Label;

        /// <summary>Collection of formats of particular values.</summary>
        public ReadOnlyCollection<ValueFormat> ValueFormats;
    }

    /// <summary>Represents a format of a value.</summary>
    public class ValueFormat
    {
        /// <summary>Label</summary>
        public string Label;

        /// <summary>Integer type of data</summary>
        public string Type;

        /// <summary>Minimum value.</summary>
        public double Min;

        /// <summary>Maximum value.</summary>
        public double Max;

        /// <summary>Names of enumerated values by raw value, or null if the value is not an enumeration.</summary>
        public Dictionary<ushort, string> Enum;

        /// <summary>Delegate to multiply value with appropriate coefficient.
        /// Argument is whole vector of values, yet is this value determining for multiplication coefficient.</summary>
        public Func<ushort[], double> Multiplier;

        /// <summary>Unit.</summary>
        public string Unit;
    }
}
