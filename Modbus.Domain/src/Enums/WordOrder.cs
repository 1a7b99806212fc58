/*
 * Order of the two registers within a multi-register value: native or swapped.
 */
namespace Modbus.Domain.Enums
{
    /// <summary>
    /// Modbus Word Order.
    /// </summary>
    internal enum WordOrder
    {
        Native = 0,
        Swap
    }
}
