namespace Modbus.Application.Services.Tags;

/// <summary>
/// Тип сервиса тегов.
/// </summary>
internal enum TagServiceType
{
    /// <summary>
    /// Slave.
    /// </summary>
    Slave,

    /// <summary>
    /// SlaveDevice.
    /// </summary>
    SlaveDevice
}
