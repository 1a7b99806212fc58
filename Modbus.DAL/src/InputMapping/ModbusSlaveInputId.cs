/*
 * Numbers the input fields of Modbus slave settings; ProtocolEnabled is 4 although listed after
 * ResponseDelay.
 */
namespace Modbus.DAL.InputMapping
{
    /// <summary>
    /// Mapping is asigning the each written value for display name
    /// </summary>
    internal enum ModbusSlaveInputId
    {
        SlaveId = 1,
        ByteWordOrders = 2,
        WatchdogMs = 3,
        ResponseDelay = 5,
        ProtocolEnabled = 4
    }
}
