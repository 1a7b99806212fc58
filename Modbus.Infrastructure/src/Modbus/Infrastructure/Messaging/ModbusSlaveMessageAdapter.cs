/*
 * Connects the Modbus slave plugin to ModbusSlaveController, which it takes from the injected
 * controller list. It creates a ModBusSlaveComponent carrying the requested id. Everything else,
 * such as adding, removing, saving and renaming, is inherited unchanged from MessageAdapterBase.
 */
using EditorModule.Messages;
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
    class ModbusSlaveMessageAdapter : MessageAdapterBase
    {
        protected internal override string GetPluginName() => Constants.SlavePluginName;

        public ModbusSlaveMessageAdapter(IErrorChannel errorChannel,
                                         IEventHandler eventHandler,
                                         IList<IDomainController> controllers,
                                         ISessionStorageService sessionStorageService) 
            : base(errorChannel, eventHandler, controllers, sessionStorageService)
        {
            RegisterCommandHandlers();
        }

        protected internal override ProjectComponent CreateProjectComponent(Guid id)
        {
            // Only the UniqueId is set here; any other state the component needs comes from
            // elsewhere.
            return new ModBusSlaveComponent() { UniqueId = id };
        }

        protected internal override IDomainController GetController() => GetController<ModbusSlaveController>();
    }
}
