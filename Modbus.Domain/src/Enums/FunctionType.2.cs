namespace Modbus.Domain.Enums
{
    /// <summary>
    /// Represents a function type.
    /// </summary>
    internal enum FunctionType
    {
        /// <summary>
        /// Default value for a function not yet chosen.
        /// </summary>
        NotSet,

        // read-only
        ReadHold,

        ReadInput,

        // Write only
        WriteSingle,

        WriteMultiple
    }
}
