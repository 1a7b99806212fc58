/*
 * States of a device or tag value; NOT_INIT means no value has been read yet, and WATCHDOG means a
 * reinitialisation was requested.
 */
namespace Modbus.Domain.Enums
{
    /// <summary>
    /// Modbus Status.
    /// </summary>
    internal enum ModbusStatus
    {
        OK = 0,
        ERROR = 1,
        /// <summary>
        /// No Value.
        /// </summary>
        NOT_INIT = 2,
        /// <summary>
        /// Reinit requested.
        /// </summary>
        WATCHDOG = 3
    }
}
