/*
 * Named, keyed instruction set carrying an ordered read-only list of per-value instructions.
 */
using System.Collections.Generic;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    public interface IInterpreterInstructions
    {
        string Key { get; }
        string Name { get; }
        string Description { get; }
        IReadOnlyList<IValueInstructions> Values { get; }
    }
}
