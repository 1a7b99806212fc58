/*
 * Connects the UART device plugin to UartDeviceController. It builds serial-namespace
 * UartComponent instances carrying the requested id. It inherits the mapped-device list
 * bookkeeping for remove, rename, save and open from file. Unlike the serial and TCP slave device
 * adapters, it registers no LinkToDeviceCommand handler.
 */
using EditorModule.Messages;
using EditorModule.Messages.ModbusMaster.Serial;
using EditorModule.MessageSystem;
using Modbus.Application;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Controllers;
using Modbus.Application.Services.Interfaces;
using Modbus.Infrastructure.Messaging.Base;
using System.Collections.Generic;

namespace Modbus.Infrastructure.Messaging
{
    class UartDeviceMessageAdapter : MappedDeviceMessageAdapterBase
    {
        protected internal override string GetPluginName() => Constants.UartDevicePluginName;

        public UartDeviceMessageAdapter(IErrorChannel errorChannel,
                                        IEventHandler eventHandler,
                                        IList<IDomainController> controllers,
                                        ISessionStorageService sessionStorageService)
            : base(errorChannel, eventHandler, controllers, sessionStorageService)
        {
        }

        protected internal override ProjectComponent CreateProjectComponent(System.Guid id)
        {
            // The fully qualified name picks the UartComponent type from the serial master message
            // namespace.
            return new EditorModule.Messages.ModbusMaster.Serial.UartComponent() { UniqueId = id };
        }

        protected internal override IDomainController GetController() => GetController<UartDeviceController>();
    }
}
