/*
 * Distinguishes the slave, slave-device and Modbus master tag services, as reported by ServiceType.
 */
namespace Modbus.Application.Services.Tags
{
    internal enum TagServiceType
    {
        Slave,
        SlaveDevice,
        ModbusMaster,
    }
}
