/*
 * Two enums numbering the input fields of Modbus master settings, one for the serial link and one
 * for TCP.
 */
namespace Modbus.DAL.InputMapping
{
    /// <summary>
    /// Mapping is asigning the each written value for display name
    /// </summary>
    internal enum ModbusMasterSerialInputId
    {
        Enable = 0,
        ResponseTimeout = 2,
        RetryCount = 3,
        InterrequestPause = 4
    }

    /// <summary>
    /// Mapping is asigning the each written value for display name
    /// </summary>
    internal enum ModbusMasterTcpInputId
    {
        Enable = 0,
        ResponseTimeout = 2,
        /// <summary>
        /// RetryCount is 4 here but 3 in the serial enum, so numbers of the two enums must not be
        /// mixed.
        /// </summary>
        RetryCount = 4,
        InterrequestPause = 5,
        ParallelPoll = 6
    }
}
