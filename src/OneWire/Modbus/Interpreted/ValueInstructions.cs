/*
 * Reads one value's description from the attributes of an XML element and keeps it twice: as raw
 * strings on the public properties and as typed fields exposed only through IValueInstructions.
 * ReadXml fills the strings and then Convert parses them. Each typed field keeps its default when
 * its attribute is missing. Writing XML is not supported, so instances come only from
 * deserialization or the copy constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    class ValueInstructions : IValueInstructions, IXmlSerializable
    {
        /// <summary>
        /// Defaults used when an attribute is absent: Double, a multiplier of 1, the full double
        /// range and an empty enum map.
        /// </summary>
        private DataType _type = DataType.Double;
        private double _multiplier = 1.0;
        private double _min = double.MinValue;
        private double _max = double.MaxValue;
        private IReadOnlyDictionary<int, string> _enum = new Dictionary<int, string>();

        public ValueInstructions()
        { }

        /// <summary>
        /// Copies both the raw strings and the parsed fields; the enum map is shared by reference,
        /// not rebuilt.
        /// </summary>
        public ValueInstructions(ValueInstructions other)
        {
            Name = other.Name;
            Description = other.Description;
            Type = other.Type;
            Multiplier = other.Multiplier;
            Unit = other.Unit;
            Min = other.Min;
            Max = other.Max;
            Enum = other.Enum;
            _type = other._type;
            _multiplier = other._multiplier;
            _min = other._min;
            _max = other._max;
            _enum = other._enum;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Type { get; private set; }
        public string Multiplier { get; private set; }
        public string Unit { get; private set; }
        public string Min { get; private set; }
        public string Max { get; private set; }
        public string Enum { get; private set; }

        /// <summary>
        /// Explicit implementations, so the parsed values are reached only through the interface,
        /// while the same-named public properties return the raw text.
        /// </summary>
        DataType IValueInstructions.Type => _type;
        double IValueInstructions.Multiplier => _multiplier;
        double IValueInstructions.Min => _min;
        double IValueInstructions.Max => _max;
        IReadOnlyDictionary<int, string> IValueInstructions.Enum => _enum;

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Name = reader.GetAttribute("name");
            Description = reader.GetAttribute("description");
            Type = reader.GetAttribute("type");
            Multiplier = reader.GetAttribute("multiplier");
            Unit = reader.GetAttribute("unit");
            Min = reader.GetAttribute("min");
            Max = reader.GetAttribute("max");
            Enum = reader.GetAttribute("enum");

            Convert();
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new NotSupportedException();
        }

        private void Convert()
        {
            // An unknown type string leaves the type as Double instead of failing.
            if (Type != null && DataTypeMappings.TryGetValue(Type, out DataType type))
            {
                _type = type;
            }

            if (Multiplier != null)
            {
                // Invariant culture means "0.5" parses and "0,5" throws FormatException; the same
                // holds for Min and Max.
                _multiplier = double.Parse(Multiplier, CultureInfo.InvariantCulture);
            }

            if (Min != null)
            {
                _min = double.Parse(Min, CultureInfo.InvariantCulture);
            }

            if (Max != null)
            {
                _max = double.Parse(Max, CultureInfo.InvariantCulture);
            }

            // The enum text is pairs such as "0:Off;1:On", which gives {0: "Off", 1: "On"}, and
            // "0" means no entries. A repeated key makes Add throw, and a pair without a colon
            // fails on parts[1].
            if (Enum != null && Enum != "0")
            {
                var enums = new Dictionary<int, string>();
                foreach (var keyValue in Enum.Split(';'))
                {
                    var parts = keyValue.Split(':');
                    enums.Add(int.Parse(parts[0], CultureInfo.InvariantCulture), parts[1]);
                }
                _enum = enums;
            }
        }

        /// <summary>
        /// Maps attribute type names to DataType; the 8-bit names share the 16-bit types.
        /// </summary>
        static readonly Dictionary<string, DataType> DataTypeMappings = new Dictionary<string, DataType>
        {
            ["bool"] = DataType.Bool,
            ["s8"] = DataType.Int16,
            ["u8"] = DataType.UInt16,
            ["s16"] = DataType.Int16,
            ["u16"] = DataType.UInt16,
            ["double"] = DataType.Double,
            ["enum"] = DataType.Enum,
        };
    }
}
