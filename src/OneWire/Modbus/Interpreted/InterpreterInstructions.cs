/*
 * Reads one interpreter definition from XML: the key, name and description attributes, plus one
 * ValueInstructions per child element. The values are kept both as a mutable collection and as a
 * read-only view for the interface. Writing XML throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
	internal class InterpreterInstructions : IInterpreterInstructions, IXmlSerializable
	{
		#region Fields

		private IReadOnlyList<IValueInstructions> _readOnlyValues;

		private Collection<ValueInstructions> _values;

		#endregion Fields

		#region Constructors

		public InterpreterInstructions() { }

		public InterpreterInstructions(InterpreterInstructions other)
		{
			Key = other.Key;
			Name = other.Name;
			Description = other.Description;

			// Builds a new collection holding a new ValueInstructions for each entry, so the copy
			// does not share the source's list.
			var values = new Collection<ValueInstructions>();
			foreach (ValueInstructions val in other.Values)
			{
				values.Add(new ValueInstructions(val));
			}
			Values = values;
		}

		#endregion Constructors

		#region Properties

		IReadOnlyList<IValueInstructions> IInterpreterInstructions.Values { get { return _readOnlyValues; } }
		public string Key { get; private set; }
		public string Name { get; private set; }
		public string Description { get; private set; }
		public Collection<ValueInstructions> Values
		{
			get { return _values; }
			private set
			{
				// The read-only view wraps this same collection, so it must be rebuilt whenever
				// the collection is replaced; this setter keeps the two paired.
				_readOnlyValues = new ReadOnlyCollection<ValueInstructions>(value);
				_values = value;
			}
		}

		#endregion Properties

		#region Methods

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			Key = reader.GetAttribute("key");
			Name = reader.GetAttribute("name");
			Description = reader.GetAttribute("description");

			// The subtree reader stops at the end of this element; the first Read places it on the
			// element itself, so ReadValues starts at its children.
			XmlReader subtree = reader.ReadSubtree();
			subtree.Read();
			ReadValues(subtree);
		}

		public void WriteXml(XmlWriter writer)
		{
			throw new NotSupportedException();
		}

		private void ReadValues(XmlReader reader)
		{
			var values = new Collection<ValueInstructions>();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					var val = new ValueInstructions();
					val.ReadXml(reader);
					values.Add(val);
				}
			}
			// Assigned even when there are no child elements, which leaves an empty collection
			// rather than null.
			Values = values;
		}

		#endregion Methods
	}
}
