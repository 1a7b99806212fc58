/*
 * Stores serial framing settings (baud rate, parity, data bits and stop bits) as strings
 * defaulting to 4800, None, 8 and 1. GetSnapshot builds a new instance with the same identity
 * through the full constructor, then copies the four settings and the parent and child links.
 */
using System.Diagnostics.CodeAnalysis;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.ValueObjects;

namespace Modbus.Domain.Aggregates;

internal class Uart : AggregateBase
{
    /// <summary>
    /// The settings are kept as text; nothing here parses or validates them.
    /// </summary>
    public string BaudRate { get; set; } = "4800";
    public string Parity { get; set; } = "None";
    public string DataBits { get; set; } = "8";
    public string StopBits { get; set; } = "1";

    public Uart(Type controllerType)
    {
        ControllerType = controllerType;
    }
    
    public Uart(Guid componentUId, string instanceName, string componentPath, Type controllerType)
            : base(componentUId, instanceName, componentPath, controllerType)
    {
    }

    public override Uart GetSnapshot()
    {
        var snapshot = new Uart(ComponentUId, InstanceName,ComponentPath, ControllerType)
                {
                    BaudRate     = BaudRate,
                    DataBits     = DataBits,
                    StopBits     = StopBits,
                    Parity       = Parity
                };
        snapshot.SetParentComponentUId(ParentComponentUId);
        snapshot.SetChildComponentUId(ChildComponentUId);
        return snapshot;
    }
}
