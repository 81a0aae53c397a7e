/*
 * Describes one value: its DataType, a multiplier, unit, min and max bounds, and a map from
 * integer codes to enum labels.
 */
using System.Collections.Generic;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    public interface IValueInstructions
    {
        string Name { get; }
        string Description { get; }
        DataType Type { get; }
        double Multiplier { get; }
        string Unit { get; }
        double Min { get; }
        double Max { get; }
        IReadOnlyDictionary<int, string> Enum { get; }
    }
}
