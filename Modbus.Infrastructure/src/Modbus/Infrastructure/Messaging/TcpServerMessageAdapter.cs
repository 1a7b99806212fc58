/*
 * Connects the TCP server plugin to TcpServerController, which it selects from the injected
 * controller list. It creates a TcpServerComponent carrying the requested id. All other command
 * handling is inherited from MessageAdapterBase without change, and this adapter does not take
 * part in device mapping.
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
    class TcpServerMessageAdapter : MessageAdapterBase
    {
        protected internal override string GetPluginName() => Constants.TcpServerPluginName;

        public TcpServerMessageAdapter(IErrorChannel errorChannel,
                                       IEventHandler eventHandler,
                                       IList<IDomainController> controllers,
                                       ISessionStorageService sessionStorageService) 
            : base(errorChannel, eventHandler, controllers, sessionStorageService)
        {
            RegisterCommandHandlers();
        }

        protected internal override ProjectComponent CreateProjectComponent(Guid id)
        {
            return new TcpServerComponent() { UniqueId = id };
        }

        protected internal override IDomainController GetController() => GetController<TcpServerController>();
    }
}
