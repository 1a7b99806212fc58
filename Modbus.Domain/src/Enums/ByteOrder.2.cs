/*
 * Byte half of ModbusOrders; Swap with Native words gives ORDER_SWAP_BYTES.
 */
namespace Modbus.Domain.Enums
{
    internal enum ByteOrder
    {
        Native,
        Swap
    }
}
