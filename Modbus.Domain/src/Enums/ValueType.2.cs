namespace Modbus.Domain.Enums
{
    /// <summary>
    /// Represents the value types for modbus registers.
    /// </summary>
    internal enum ValueType
    {
        /// <summary>
        /// Shortest register type.
        /// </summary>
        Int16,

        Int32,

        Float,

        Double,

        Bool,

        String
    }
}
