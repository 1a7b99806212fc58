/*
 * Aggregate that exposes the mapped slave devices it holds.
 */
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.ValueObjects;

namespace Modbus.Domain.Aggregates
{
    internal interface IMappedDevice : IAggregate
    {
        List<MappedSlaveDevice> Devices { get; }
    }
}
