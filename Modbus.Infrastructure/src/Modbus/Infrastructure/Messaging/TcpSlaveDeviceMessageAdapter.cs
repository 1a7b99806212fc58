/*
 * Connects the TCP slave device plugin to TcpSlaveDeviceController and creates SlaveComponent
 * instances with the requested id. The mapped-device base keeps the mapped device list in step
 * when a component is removed, renamed, saved or opened from a file.
 */
using EditorModule.Messages;
using EditorModule.Messages.Commands.Modbus;
using EditorModule.Messages.ModbusMaster.Tcp;
using EditorModule.MessageSystem;
using Modbus.Application;
using Modbus.Application.Controllers;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Services.Interfaces;
using Modbus.Infrastructure.Messaging.Base;
using System.Collections.Generic;
using System;

namespace Modbus.Infrastructure.Messaging
{
    class TcpSlaveDeviceMessageAdapter : MappedDeviceMessageAdapterBase
    {
        protected internal override string GetPluginName() => Constants.TcpSlaveDevicePluginName;

        public TcpSlaveDeviceMessageAdapter(IErrorChannel errorChannel,
                                            IEventHandler eventHandler,
                                            IList<IDomainController> controllers,
                                            ISessionStorageService sessionStorageService)
            : base(errorChannel, eventHandler, controllers, sessionStorageService)
        {
            // Sends LinkToDeviceCommand through the base flow, which asks for confirmation and
            // then links the device.
            RegisterCommandHandler<LinkToDeviceCommand>(HandleLinkToDevice);
        }

        protected internal override ProjectComponent CreateProjectComponent(Guid id)
        {
            return new SlaveComponent() { UniqueId = id };
        }

        protected internal override IDomainController GetController() => GetController<TcpSlaveDeviceController>();
    }
}
