/*
 * Distinguishes the slave and slave-device tag services, as reported by ServiceType.
 */
namespace Modbus.Application.Services.Tags
{
    internal enum TagServiceType
    {
        Slave,
        SlaveDevice,
    }
}
