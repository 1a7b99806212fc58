/*
 * Numbers the input fields of a TCP slave device, using the serial slave enum's numbers for shared
 * fields and adding IpAddress 3 and Port 4.
 */
namespace Modbus.DAL.InputMapping
{
    /// <summary>
    /// Mapping is asigning the each written value for display name
    /// </summary>
    internal enum TcpSlaveDeviceInputId
    {
        Enable = 0,
        SlaveId = 1,
        IpAddress = 3,
        Port = 4,
        PollPeriod = 6,
        ByteWordOrder = 7,
        UseMaster = 9,
        ResponseTimeout = 10,
        RetryCount = 11
    }
}
