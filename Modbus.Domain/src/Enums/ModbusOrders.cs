/*
 * The four byte-and-word order pairs, stored as one value and combined and split by
 * SetByteWordOrder.
 */
namespace Modbus.Domain.Enums
{
    /// <summary>
    /// Various combinations of Word and Byte Orders.
    /// </summary>
    internal enum ModbusOrders
    {
        ORDER_NATIVE = 0, //Default Order.
        ORDER_SWAP_BYTES,
        ORDER_SWAP_WORDS,
        ORDER_SWAP_ALL
    }
}
