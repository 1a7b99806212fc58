namespace Modbus.Domain.Enums
{
    /// <summary>
    /// Represents the different byte/word orders.
    /// </summary>
    internal enum ModbusOrders
    {
        /// <summary>
        /// The values are fixed numbers, so stored or exchanged values depend on them staying the
        /// same.
        /// </summary>
        ORDER_NATIVE = 0, /* native order - no change */
        ORDER_SWAP_BYTES = 1, /* 2 byte values only */
        ORDER_SWAP_WORDS = 2, /* 4 byte values only */
        ORDER_SWAP_ALL = 3 /* 4 byte values only */
    }
}
