using Modbus.Domain.Aggregates.Base;

namespace Modbus.Domain.Aggregates
{
    /// <summary>
    /// Represents a Modbus device, extending the <see cref="Uart"/> class to include
    /// device-specific properties and behaviors. This class encapsulates additional
    /// configuration for transmission modes and snapshot generation for device state.
    /// </summary>
    internal class UartDevice : Uart, IDevice
    {
        /// <summary>
        /// Gets or sets the transmission mode used by the Modbus device.
        /// Typically set to "RTU" or "ASCII" depending on the Modbus configuration.
        /// </summary>
        public string TransmissionMode { get; set; } = "RTU";

        /// <summary>
        /// Initializes a new instance of the <see cref="UartDevice"/> class with the specified controller type.
        /// </summary>
        /// <param name="controllerType">The type of controller associated with this Modbus device.</param>
        public UartDevice(Type controllerType) : base(controllerType) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="UartDevice"/> class with
        /// the specified component unique identifier, instance name, component path, and controller type.
        /// </summary>
        /// <param name="componentUId">The unique identifier of the component.</param>
        /// <param name="instanceName">The name of the instance.</param>
        /// <param name="componentPath">The path of the component.</param>
        /// <param name="controllerType">The type of the controller.</param>
        public UartDevice(Guid componentUId, string instanceName, string componentPath, Type controllerType) : 
            base(componentUId, instanceName, componentPath, controllerType) { }

        /// <summary>
        /// Creates and returns a snapshot of the current <see cref="UartDevice"/> instance,
        /// replicating all relevant properties and relationships in a new object.
        /// </summary>
        /// <returns>A new <see cref="UartDevice"/> instance that matches the state of the original.</returns>
        public override UartDevice GetSnapshot()
        {
            // The constructor sets name and path, so the snapshot's Link is recomputed from them
            // and matches the source without being copied.
            var snapshot = new UartDevice(
                componentUId: this.ComponentUId,
                instanceName: this.InstanceName,
                componentPath: this.ComponentPath,
                controllerType: this.ControllerType)
            {
                BaudRate = this.BaudRate,
                DataBits = this.DataBits,
                StopBits = this.StopBits,
                Parity = this.Parity,
                TransmissionMode = this.TransmissionMode
            };

            // Parent and child ids have protected setters, so they cannot go in the initializer
            // and are copied through the setters instead.
            snapshot.SetParentComponentUId(this.ParentComponentUId);
            // Null and Guid.Empty are carried over unchanged, which keeps the "no child" and
            // "child allowed" states distinct in the copy.
            snapshot.SetChildComponentUId(this.ChildComponentUId);

            // Tags are not part of a UartDevice, so nothing beyond these fields needs copying
            // here.
            return snapshot;
        }
    }
}
