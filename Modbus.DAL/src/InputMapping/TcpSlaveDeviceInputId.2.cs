/*
 * Numeric ids for TCP slave device inputs; no member uses 2, 5 or 8.
 */
namespace Modbus.DAL.InputMapping;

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
    RetryCount = 11,
}
