/*
 * Connects the UART plugin to UartController, found in the injected controller list. It creates a
 * UartComponent carrying the requested id. It uses the plain message adapter base, so it does none
 * of the mapped-device list bookkeeping or link confirmation.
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
    class UartMessageAdapter : MessageAdapterBase
    {
        protected internal override string GetPluginName() => Constants.UartPluginName;

        public UartMessageAdapter(IErrorChannel errorChannel,
                                  IEventHandler eventHandler,
                                  IList<IDomainController> controllers,
                                  ISessionStorageService sessionStorageService) 
            : base(errorChannel, eventHandler, controllers, sessionStorageService)
        {
            RegisterCommandHandlers();
        }

        protected internal override ProjectComponent CreateProjectComponent(Guid id)
        {
            return new UartComponent() { UniqueId = id };
        }

        protected internal override IDomainController GetController() => GetController<UartController>();
    }
}
