/*
 * Connects the TCP Modbus master plugin to ModbusMasterTcpController, which it finds in the
 * injected controller list. New components are MasterComponent instances carrying the given id.
 * After the base adds a child, the mapped device list is refreshed. No override of the device
 * filter appears here, so whatever the base decides about mapping applies unchanged.
 */
using EditorModule.Messages;
using EditorModule.Messages.Commands;
using EditorModule.Messages.ModbusMaster.Tcp;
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
    class ModbusMasterTcpMessageAdapter : MessageAdapterBase
    {
        protected internal override string GetPluginName() => Constants.MasterTcpPluginName;

        public ModbusMasterTcpMessageAdapter(IErrorChannel errorChannel, 
                                             IEventHandler eventHandler,
                                             IList<IDomainController> controllers,
                                             ISessionStorageService sessionStorageService) 
            : base(errorChannel, eventHandler, controllers, sessionStorageService)
        {
            RegisterCommandHandlers();
        }

        protected internal override ProjectComponent CreateProjectComponent(Guid id)
        {
            return new MasterComponent() { UniqueId = id };
        }

        protected internal override IDomainController GetController() => GetController<ModbusMasterTcpController>();

        protected internal override void ExecuteAddChild(AddChildComponentToParentCommand command)
        {
            base.ExecuteAddChild(command);
            // Comes after the base call so that the refresh includes the child just added.
            AddMappedDeviceList(command);
        }
    }
}
