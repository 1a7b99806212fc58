namespace Modbus.Domain.Enums
{
    /// <summary>
    /// Represents the access type for a modbus item.
    /// </summary>
    internal enum AccessType
    {
        /// <summary>
        /// Read only.
        /// </summary>
        Read,

        Write,

        ReadWrite
    }
}
