/*
 * Numeric ids 1 to 5 for slave settings inputs, declared out of order.
 */
namespace Modbus.DAL.InputMapping;
internal enum SlaveInputId
{
    SlaveId = 1,
    ByteWordOrders = 2,
    WatchdogMs = 3,
    ResponseDelay = 5,
    ProtocolEnabled = 4,
}
