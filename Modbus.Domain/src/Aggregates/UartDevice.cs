/*
 * Extends the serial settings with a transmission mode that defaults to "RTU".
 */
namespace Modbus.Domain.Aggregates
{
    internal class UartDevice : Uart, Base.IDevice
    {
        public string TransmissionMode { get; set; } = "RTU";

        public UartDevice(Type controllerType)
            : base(controllerType)
        {

        }

        public UartDevice(Guid componentUId, string instanceName, string componentPath, Type controllerType)
            : base(componentUId, instanceName, componentPath, controllerType)
        {

        }

        /// <summary>
        /// The snapshot is built here in full because Uart.GetSnapshot would create a plain Uart
        /// and drop TransmissionMode.
        /// </summary>
        public override UartDevice GetSnapshot()
        {
            var snapshot = new UartDevice(ComponentUId, InstanceName, ComponentPath, ControllerType)
            {
                BaudRate = BaudRate,
                DataBits = DataBits,
                StopBits = StopBits,
                Parity = Parity,
                TransmissionMode = TransmissionMode
            };
            snapshot.SetParentComponentUId(ParentComponentUId);
            snapshot.AddChildComponentUId(ChildComponentUIdList);
            return snapshot;
        }
    }
}
