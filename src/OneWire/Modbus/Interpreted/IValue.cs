namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    /// <summary>
    /// Raw and Interpreted are plain objects, so readers must cast them. ValueInstructions carries
    /// the DataType.
    /// </summary>
    public interface IValue
    {
        /// <summary>
        /// Name of value instruction. Max 10 characters.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Value from sensor.
        /// </summary>
        object Raw { get; set; }

        /// <summary>
        /// Interpreted value.
        /// </summary>
        object Interpreted { get; set; }

        /// <summary>
        /// Instruction on this value.
        /// </summary>
        IValueInstructions ValueInstructions { get; }
    }
}
