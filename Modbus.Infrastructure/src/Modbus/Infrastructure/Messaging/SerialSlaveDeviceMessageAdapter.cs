/*
 * Connects the serial slave device plugin to SerialSlaveDeviceController. Because it derives from
 * the mapped-device base, removing, renaming, saving or opening a component also keeps the mapped
 * device list in step. Its components are SlaveComponent instances carrying the requested id.
 */
using EditorModule.Messages;
using EditorModule.Messages.Commands.Modbus;
using EditorModule.Messages.ModbusMaster.Serial;
using EditorModule.MessageSystem;
using Modbus.Application;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Controllers;
using Modbus.Application.Services.Interfaces;
using Modbus.Infrastructure.Messaging.Base;
using System.Collections.Generic;
using System;

namespace Modbus.Infrastructure.Messaging
{
    class SerialSlaveDeviceMessageAdapter : MappedDeviceMessageAdapterBase
    {
        protected internal override string GetPluginName() => Constants.SerialSlaveDevicePluginName;

        public SerialSlaveDeviceMessageAdapter(IErrorChannel errorChannel,
                                               IEventHandler eventHandler,
                                               IList<IDomainController> controllers,
                                               ISessionStorageService sessionStorageService)
            : base(errorChannel, eventHandler, controllers, sessionStorageService)
        {
            // Routes LinkToDeviceCommand to the base handler. That handler asks the user to
            // confirm tag import on the UI thread before linking the device.
            RegisterCommandHandler<LinkToDeviceCommand>(HandleLinkToDevice);
        }

        protected internal override ProjectComponent CreateProjectComponent(Guid id)
        {
            return new SlaveComponent() { UniqueId = id };
        }

        protected internal override IDomainController GetController() => GetController<SerialSlaveDeviceController>();
    }
}
