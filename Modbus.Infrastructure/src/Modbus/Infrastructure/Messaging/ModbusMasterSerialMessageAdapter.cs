/*
 * Connects the serial Modbus master plugin to its domain controller. The adapter reports the
 * plugin name, builds a MasterComponent carrying the requested id, and picks
 * ModbusMasterSerialController from the injected controller list. Adding a child also refreshes
 * the mapped device list, where every device except a UartDevice is eligible for mapping.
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
using System;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.Aggregates;
using EditorModule.Messages.Commands;

namespace Modbus.Infrastructure.Messaging
{
    class ModbusMasterSerialMessageAdapter : MessageAdapterBase
    {
        protected internal override string GetPluginName() => Constants.MasterSerialPluginName;

        public ModbusMasterSerialMessageAdapter(IErrorChannel errorChannel, 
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

        protected internal override IDomainController GetController() => GetController<ModbusMasterSerialController>();

        protected internal override void ExecuteAddChild(AddChildComponentToParentCommand command)
        {
            base.ExecuteAddChild(command);
            // This runs after the base has added the child, so the list refresh can see the new
            // child.
            AddMappedDeviceList(command);
        }

        protected override bool IsNeedToMapDevice(IAggregate device)
        {
            // This compares exact types, so UartDevice itself is excluded but a subclass of it
            // would still be mapped.
            return device.GetType() != typeof(UartDevice);
        }
    }
}
