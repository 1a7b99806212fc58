/*
 * Numbers the input fields of a serial slave device. The values are sparse, with gaps at 2 to 5
 * and at 8.
 */
namespace Modbus.DAL.InputMapping
{
    /// <summary>
    /// Mapping is asigning the each written value for display name
    /// </summary>
    internal enum SerialSlaveDeviceInputId
    {
        Enable = 0,
        SlaveId = 1,
        PollPeriod = 6,
        ByteWordOrder = 7,
        UseMaster = 9,
        ResponseTimeout = 10,
        RetryCount = 11
    }
}
