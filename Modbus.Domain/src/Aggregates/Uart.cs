/*
 * Holds serial-line settings as strings with the defaults 4800 baud, no parity, 8 data bits and 1
 * stop bit. Its snapshot copies these settings together with the identity and the parent and child
 * identifiers.
 */
namespace Modbus.Domain.Aggregates
{
    internal class Uart : Base.AggregateBase
    {
        public string BaudRate { get; set; } = "4800";
        public string Parity { get; set; } = "None";
        public string DataBits { get; set; } = "8";
        public string StopBits { get; set; } = "1";

        /// <summary>
        /// With no name or path set, Link stays Guid.Empty and the child list stays null.
        /// </summary>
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
            var snapshot = new Uart(ComponentUId, InstanceName, ComponentPath, ControllerType)
            {
                BaudRate = BaudRate,
                DataBits = DataBits,
                StopBits = StopBits,
                Parity = Parity
            };
            snapshot.SetParentComponentUId(ParentComponentUId);
            snapshot.AddChildComponentUId(ChildComponentUIdList);
            return snapshot;
        }
    }
}
