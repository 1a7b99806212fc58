/*
 * Numeric ids for master settings inputs; no member uses 1 or 3.
 */
namespace Modbus.DAL.InputMapping;
internal enum MasterInputId
{
    Enable = 0,
    ResponseTimeout = 2,
    InterrequestPause = 5,
    RetryCount = 4,
    ParallelPoll = 6,
}
