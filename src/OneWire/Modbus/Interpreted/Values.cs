/*
 * A read-only, indexed and enumerable list of interpreted values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    internal class Values : IValues
    {
        private Collection<IValue> _values;

        public Values(IList<IValue> values)
        {
            // The Collection wraps the given list instead of copying it, so later changes to that
            // list show through here.
            _values = new Collection<IValue>(values);
        }

        public IValue this[int index]
        {
            get { return _values[index]; }
        }

        public int Count
        {
            get { return _values.Count; }
        }

        public IEnumerator<IValue> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
