using System;

namespace Modbus.Domain.Aggregates
{
    using Base;

    internal class TcpServer : AggregateBase
    {
        public string SubnetMask { get; set; } = "0.0.0.0";
        public string TcpPort { get; set; } = "502";
        public string MaxConnections { get; set; } = "1";

        public TcpServer(Type controllerType)
        {
            ControllerType = controllerType;
        }

        public TcpServer(Guid componentUId, string instanceName, string componentPath, Type controllerType) :
            base(componentUId, instanceName, componentPath, controllerType)
        {
        }

        public override TcpServer GetSnapshot()
        {
            // The snapshot takes its identity through the full constructor, and only the parent
            // and child links are set through setters; all three settings are strings, so copying
            // them shares nothing mutable.
            var snapshot = new TcpServer(ComponentUId, InstanceName, ComponentPath, ControllerType)
            { SubnetMask = SubnetMask, TcpPort = TcpPort, MaxConnections = MaxConnections };
            snapshot.SetParentComponentUId(ParentComponentUId);
            snapshot.AddChildComponentUId(ChildComponentUIdList);

            return snapshot;
        }
    }
}
