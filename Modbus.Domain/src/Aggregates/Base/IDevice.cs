/*
 * Marks device aggregates and redeclares ParentComponentUId and Link, keeping Link out of
 * comparisons.
 */
namespace Modbus.Domain.Aggregates.Base
{
    internal interface IDevice : IAggregate
    {
        Guid? ParentComponentUId { get; }
        [DoNotCompare]
        Guid Link { get; set; }
    }
}
