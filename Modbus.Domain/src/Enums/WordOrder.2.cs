/*
 * Word half of ModbusOrders; Swap with Native bytes gives ORDER_SWAP_WORDS.
 */
namespace Modbus.Domain.Enums
{
    internal enum WordOrder
    {
        Native,
        Swap
    }
}
