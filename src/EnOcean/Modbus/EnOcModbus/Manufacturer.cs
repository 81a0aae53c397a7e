/*
 * Maps manufacturer IDs to names read once from an XML resource. GetInstance returns the matching
 * entry, or the shared Default (ID 0, "Undefined") for an unknown ID.
 */
namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Nortaza.Gateway.Properties;

    /// <summary>Manufacturer.</summary>
    public class Manufacturer_pokus
    {
        private static readonly Dictionary<ushort, Manufacturer_pokus> manufacturers;

        static Manufacturer_pokus()
        {
            // Default is not added to the dictionary. ID 0 reaches Default only when the XML has
            // no entry with that ID.
            Default = new Manufacturer_pokus(0, "Undefined");
            XDocument xdoc = XDocument.Parse(Resources.manufacturers);
            // Each root child's id element is parsed as hexadecimal, so "1A" becomes 26. Duplicate
            // IDs make ToDictionary throw and fail type initialization.
            manufacturers = (from man in xdoc.Root.Elements()
                             select new Manufacturer_pokus(Convert.ToUInt16((string)man.Element("id"), 16), (string)man.Element("name"))).ToDictionary(
                man => man.ID);
        }

        /// <summary>Initializes a new instance of the <see cref="Manufacturer_pokus"/> class.</summary>
        /// <param name="iD">Identificator.</param>
        /// <param name="name">name.</param>
        public Manufacturer_pokus(ushort iD, string name)
        {
            this.ID = iD;
            this.Name = name;
        }

        /// <summary>Gets the default manufacturer.</summary>
        public static Manufacturer_pokus Default { get; }

        /// <summary>Gets identificator.</summary>
        public ushort ID { get; }

        /// <summary>Gets name.</summary>
        public string Name { get; }

        /// <summary>Gets instance for identificator.</summary>
        /// <param name="id">Identificator.</param>
        /// <returns>Instance for identificator.</returns>
        public static Manufacturer_pokus GetInstance(ushort id)
        {
            if (!manufacturers.TryGetValue(id, out var man))
            {
                return Manufacturer_pokus.Default;
            }

            return man;
        }
    }
}
