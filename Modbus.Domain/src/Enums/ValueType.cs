/*
 * Data kinds a tag can hold; within this namespace the name hides System.ValueType.
 */
namespace Modbus.Domain.Enums
{
    /// <summary>
    /// Value type of the Tag.
    /// </summary>
    internal enum ValueType
    {
        Int16 = 0,
        Int32,
        Float,
        Double,
        Bool,
        String
    }
}
