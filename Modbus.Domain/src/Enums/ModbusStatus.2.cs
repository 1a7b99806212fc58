namespace Modbus.Domain.Enums
{
    /// <summary>
    /// Defines the possible statuses for Modbus communication.
    /// </summary>
    internal enum ModbusStatus
    {
        /// <summary>
        /// First member, so a default ModbusStatus is OK.
        /// </summary>
        OK,
        ERROR,
        NOT_INIT,
        WATCHDOG
    }
}
