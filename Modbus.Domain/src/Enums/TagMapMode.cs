/*
 * Whether a device's tags were set here or imported from the configurator.
 */
namespace Modbus.Domain.Enums
{
    internal enum TagMapMode
    {
        Default,
        ImportedFromConfigurator
    }
}
