/*
 * Order of the two bytes within a register: native or swapped.
 */
namespace Modbus.Domain.Enums
{
    /// <summary>
    /// Modbus Byte Order.
    /// </summary>
    internal enum ByteOrder
    {
        Native = 0,
        Swap
    }
}
