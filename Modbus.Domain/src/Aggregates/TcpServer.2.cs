using System.Collections.Immutable;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.ValueObjects;

namespace Modbus.Domain.Aggregates;

internal class TcpServer : AggregateBase
{
    public string SubnetMask { get; set; } = "0.0.0.0";

    public string TcpPort { get; set; } = "502";

    public string MaxConnections { get; set; } = "1";

    public TcpServer(Type controllerType)
    {
        ControllerType = controllerType;
    }

    public TcpServer(Guid componentUId, string instanceName, string componentPath, Type controllerType)
            : base(componentUId, instanceName, componentPath, controllerType)
    {
    }

    public override TcpServer GetSnapshot()
    {
        var snapshot = new TcpServer(ComponentUId, InstanceName, ComponentPath, ControllerType)
        {
            SubnetMask = SubnetMask,
            TcpPort = TcpPort,
            MaxConnections = MaxConnections
        };
        // The links are not constructor arguments, so they are set after creation.
        snapshot.SetParentComponentUId(ParentComponentUId);
        snapshot.SetChildComponentUId(ChildComponentUId);
        return snapshot;
    }
}
