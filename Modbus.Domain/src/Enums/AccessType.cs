/*
 * How a tag may be accessed; ReadWrite is its own value, not a combination of flags.
 */
namespace Modbus.Domain.Enums
{
    /// <summary>
    /// Access Type of the tag.
    /// </summary>
    internal enum AccessType
    {
        Read = 0,
        Write = 1,
        ReadWrite = 2
    }
}
