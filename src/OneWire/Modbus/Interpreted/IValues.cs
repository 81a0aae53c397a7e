using System.Collections.Generic;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    /// <summary>
    /// A read-only list of IValue items that adds no members of its own.
    /// </summary>
    public interface IValues : IReadOnlyList<IValue>
    {
    }
}
