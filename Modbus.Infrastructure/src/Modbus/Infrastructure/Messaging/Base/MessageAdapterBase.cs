/*
 * Serves as the shared base for plugin message adapters. Each Handle method takes an editor
 * command, runs the matching virtual Execute step against the controller from GetController, and
 * replies on the command's return channel. Exceptions become a SystemErrorResult on that channel
 * or a message on the shared error channel. Subclasses supply the plugin name, the controller and
 * the component factory. Parent/child work resolves other controllers from the injected list by a
 * component's ControllerType or link, locks the controller whose aggregate it edits, and saves
 * every aggregate it changes, so links and gateway device lists stay in step.
 */
using Modbus.Application;
using Modbus.Application.Controllers;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Services.Interfaces;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.ValueObjects;
using EditorModule.MessageSystem;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Events;
using ModbusMaster = EditorModule.Messages.ModbusMaster;
using UniformResourceName;
using ExceptionMessages = Modbus.Application.Properties.ExceptionMessages;

namespace Modbus.Infrastructure.Messaging.Base;

/// <summary>
/// All fields come from the primary constructor and are exposed read-only to subclasses, which add
/// the plugin-specific parts through the abstract members below.
/// </summary>
internal abstract class MessageAdapterBase(
    IErrorChannel errorChannel,
    IEventHandler eventHandler,
    IList<IDomainController> controllers,
    ISessionStorageService sessionStorageService) : MessageConsumer
{
    protected readonly IEventHandler _eventHandler = eventHandler;
    protected readonly IErrorChannel _errorChannel = errorChannel;
    /// <summary>
    /// Searched by exact ControllerType equality; when several entries share a type, FirstOrDefault
    /// returns the earliest one.
    /// </summary>
    protected readonly IList<IDomainController> _controllers = controllers;
    protected readonly ISessionStorageService _sessionStorageService = sessionStorageService;

    protected internal abstract string GetPluginName();

    protected internal abstract ProjectComponent CreateProjectComponent(Guid id);

    protected internal abstract IDomainController GetController();

    /// <summary>
    /// Built from GetPluginName on every read; the error events below build the same URN for their
    /// SenderPluginUrn, so both agree as long as the name does not change.
    /// </summary>
    public sealed override Urn PluginUrn => Urn.FromNss(GetPluginName());

    /// <summary>
    /// Called from each adapter's constructor: joins every handler below to its command type and
    /// forwards the controller's validation events.
    /// </summary>
    protected void RegisterCommandHandlers()
    {
        RegisterCommandHandler<CreateComponentCommand>(HandleCreate);
        RegisterCommandHandler<AddChildComponentToParentCommand>(HandleAddChild);
        RegisterCommandHandler<RenameComponentCommand>(HandleRenameComponent);
        RegisterCommandHandler<RemoveComponentCommand>(HandleRemoveComponent);
        RegisterCommandHandler<ResetCommand>(HandleReset);
        RegisterCommandHandler<SaveComponentCommand>(HandleSave);
        RegisterCommandHandler<RollbackComponentChangesCommand>(HandleRollback);
        RegisterCommandHandler<OpenComponentFromFileCommand>(HandleOpenFromFile);
        RegisterCommandHandler<BuildComponentCommand>(HandleBuildComponent);
        RegisterCommandHandler<VerifyComponentCommand>(HandleVerifyComponent);
        SubscribeToValidationEvents();
    }

    private void SubscribeToValidationEvents()
    {
        GetController().ComponentErrorDetected += SendComponentErrorDetectedEvent;
        GetController().ComponentErrorFixed += SendComponentErrorFixedEvent;
    }

    /// <summary>
    /// Both event senders are virtual and take only the component id; HandleRollback and
    /// HandleVerifyComponent call them after validating through GetController.
    /// </summary>
    protected internal virtual void SendComponentErrorFixedEvent(Guid id)
    {
        _eventHandler.Send(new ComponentErrorFixedEvent
        {
            SenderPluginUrn = Urn.FromNss(GetPluginName()),
            ComponentUId = id
        });
    }

    protected internal virtual void SendComponentErrorDetectedEvent(Guid id)
    {
        _eventHandler.Send(new ComponentErrorDetectedEvent
        {
            SenderPluginUrn = Urn.FromNss(GetPluginName()),
            ComponentUId = id
        });
    }

    /// <summary>
    /// ControllerType is compared to typeof(T) by exact equality, so a controller registered under
    /// a base or derived type is not found. A missing entry throws InvalidOperationException naming
    /// T.
    /// </summary>
    protected internal T GetController<T>() where T : class, IDomainController
    {
        return (T)(_controllers.FirstOrDefault(x => x.ControllerType == typeof(T))
            ?? throw new InvalidOperationException(string.Format(ExceptionMessages.ControllerOfTypeNotFound,
                typeof(T).Name)));
    }

    protected internal IDomainController GetControllerByType(ProjectComponent component)
    {
        // Patterns are tried top to bottom and the first match wins, so a component type deriving
        // from one listed earlier resolves to that earlier controller. ModbusMasterComponent and
        // ModbusSlaveComponent resolve to the same TCP controllers as their Tcp counterparts. Any
        // unlisted type throws.
        return component switch
        {
            ModBusSlaveComponent => GetController<ModbusSlaveController>(),
            TcpServerComponent => GetController<TcpServerController>(),
            UartComponent => GetController<UartController>(),
            ModbusMaster.Tcp.MasterComponent => GetController<ModbusMasterTcpController>(),
            ModbusMaster.Tcp.SlaveComponent => GetController<TcpSlaveDeviceController>(),
            ModbusMaster.ModbusMasterComponent => GetController<ModbusMasterTcpController>(),
            ModbusMaster.ModbusSlaveComponent => GetController<TcpSlaveDeviceController>(),
            ModbusMaster.Serial.MasterComponent => GetController<ModbusMasterSerialController>(),
            ModbusMaster.Serial.SlaveComponent => GetController<SerialSlaveDeviceController>(),
            ModbusMaster.Serial.UartComponent => GetController<UartDeviceController>(),
            _ => throw new InvalidOperationException("No controller found for component type " +
                                                     component.GetType().Name)
        };
    }

    /// <summary>
    /// Two lookups: the component must first be found in this adapter's own controller, and its
    /// ControllerType then picks the owning controller from _controllers. An id unknown to the own
    /// controller throws even if another controller holds it.
    /// </summary>
    protected internal virtual IDomainController GetControllerByComponentId(Guid componentId)
    {
        var controller = GetController();
        var component = controller.Find(componentId) ?? throw new InvalidOperationException(
            string.Format(ExceptionMessages.ControllerNotFoundForComponent, componentId));
        return _controllers.FirstOrDefault(x => x.ControllerType == component.ControllerType)
            ?? throw new InvalidOperationException($"No controller found for component id {componentId}");
    }

    /// <summary>
    /// Same two-step resolution as GetControllerByComponentId, but keyed by a link, which is how
    /// parent and child references are stored.
    /// </summary>
    protected internal IDomainController GetControllerByLink(Guid id)
    {
        var controller = GetController();
        var component = controller.FindByLink(id) ?? throw new InvalidOperationException(
            string.Format(ExceptionMessages.ControllerNotFoundForComponent, id));
        return _controllers.FirstOrDefault(x => x.ControllerType == component.ControllerType)
            ?? throw new InvalidOperationException(string.Format(ExceptionMessages.ControllerNotFoundForComponent, id));
    }

    /// <summary>
    /// Failures reach the requester as a SystemErrorResult on the same return channel.
    /// </summary>
    internal async Task HandleCreate(CreateComponentCommand command)
    {
        try
        {
            var result = ExecuteCreate(command);
            await command.Header.ReturnChannel.Send(result);
        }
        catch (Exception e)
        {
            await command.Header.ReturnChannel.Send(new SystemErrorResult(e));
        }
    }

    /// <summary>
    /// Selects what UpdateMappedDeviceList does at the resolved index. FindIndex only reports the
    /// index, while Add has no case there and reaches the throwing default branch.
    /// </summary>
    public enum UpdateMode
    {
        FindIndex,
        Remove,
        Update,
        Add
    }
    
    internal async Task HandleAddChild(AddChildComponentToParentCommand command)
    {
        try
        {
            ExecuteAddChild(command);
            await command.Header.ReturnChannel.Send(SuccessfulResult.Instance);
        }
        catch (Exception e)
        {
            await command.Header.ReturnChannel.Send(new SystemErrorResult(e));
        }
    }

    internal async Task HandleRenameComponent(RenameComponentCommand command)
    {
        try
        {
            var result = ExecuteRenameComponent(command);
            await command.Header.ReturnChannel.Send(result);
        }
        catch (Exception e)
        {
            await command.Header.ReturnChannel.Send(new SystemErrorResult(e));
        }
    }

    internal async Task HandleRemoveComponent(RemoveComponentCommand command)
    {
        try
        {
            ExecuteRemoveComponent(command);
            await command.Header.ReturnChannel.Send(SuccessfulResult.Instance);
        }
        catch (Exception e)
        {
            await command.Header.ReturnChannel.Send(new SystemErrorResult(e));
        }
    }

    /// <summary>
    /// Unlike the handlers around it, this one catches nothing: an exception from ExecuteReset
    /// propagates to whoever awaits this Task, and no reply is sent.
    /// </summary>
    internal async Task HandleReset(ResetCommand command)
    {
        ExecuteReset(command);
        await command.Header.ReturnChannel.Send(SuccessfulResult.Instance);
    }

    internal async Task HandleSave(SaveComponentCommand command)
    {
        // A false result from Save sends an InvalidOperationException to the shared error channel
        // instead, and the return channel gets no message in that case.
        if (ExecuteSave(command))
        {
            await command.Header.ReturnChannel.Send(SuccessfulResult.Instance);
        }
        else
        {
            await _errorChannel.Send(new InvalidOperationException(ExceptionMessages.SaveComponentError));
        }
    }

    internal async Task HandleRollback(RollbackComponentChangesCommand command)
    {
        // Rollback runs first so that validation sees the restored state. The result carries a
        // bare ProjectComponent holding only the id.
        ExecuteRollback(command);

        var result = new RollbackComponentChangesResult
        {
            Component = new ProjectComponent { UniqueId = command.ComponentUId }
        };
        // A validation exception is reported on the shared error channel but does not stop the
        // result from being sent below.
        try
        {
            if (GetController().ValidateComponent(command.ComponentUId, false))
            {
                SendComponentErrorFixedEvent(command.ComponentUId);
            }
            else
            {
                SendComponentErrorDetectedEvent(command.ComponentUId);
            }
        }
        catch (Exception)
        {
            await _errorChannel.Send(new InvalidOperationException(ExceptionMessages.VerifyComponentAfterRollbackError));
        }

        await command.Header.ReturnChannel.Send(result);
    }

    internal async Task HandleOpenFromFile(OpenComponentFromFileCommand command)
    {
        try
        {
            // Open must run first because CreateProjectComponent and GetTargetConnectionGroups
            // look up the component it loads under the same id.
            ExecuteOpenFromFile(command);
            var component = CreateProjectComponent(command.ComponentUId);
            var connectionGroups = GetController().GetTargetConnectionGroups(command.ComponentUId);
            var result = new OpenComponentFromFileResult
            {
                Component = component,
                TargetConnectionGroups = connectionGroups
            };
            await command.Header.ReturnChannel.Send(result);
        }
        catch (Exception e)
        {
            await command.Header.ReturnChannel.Send(new SystemErrorResult(e));
        }
    }

    internal async Task HandleBuildComponent(BuildComponentCommand command)
    {
        try
        {
            var result = ExecuteBuildComponent(command);
            await command.Header.ReturnChannel.Send(result);
        }
        catch (ValidateComponentException ex)
        {
            // Validation failures are converted into a user-facing project result, while every
            // other exception is reported as a system error.
            await command.Header.ReturnChannel.Send(ex.CreateUserProjectResult());
        }
        catch (Exception e)
        {
            await command.Header.ReturnChannel.Send(new SystemErrorResult(e));
        }
    }

    internal async Task HandleVerifyComponent(VerifyComponentCommand command)
    {
        try
        {
            var result = ExecuteVerifyComponent(command);
            // Success is acknowledged before any event is raised. A failed check raises
            // ComponentErrorDetected and a passing one ComponentErrorFixed, as in HandleRollback.
            // If validation throws, no reply is sent and only the shared error channel is told.
            await command.Header.ReturnChannel.Send(SuccessfulResult.Instance);
            if (!result)
            {
                SendComponentErrorDetectedEvent(command.ComponentUId);
            }
            else
            {
                SendComponentErrorFixedEvent(command.ComponentUId);
            }
        }
        catch (Exception)
        {
            await _errorChannel.Send(new InvalidOperationException(ExceptionMessages.VerifyComponentError));
        }
    }

    protected virtual CreateComponentResult ExecuteCreate(CreateComponentCommand command)
    {
        var controller = GetController();
        // Create returns the file names for the result. The component must then exist in the
        // controller, because the next two calls look it up by the same id.
        var fileNames = controller.Create(command);
        var newComponent = CreateProjectComponent(command.ComponentUId);
        var connectionGroups = controller.GetTargetConnectionGroups(command.ComponentUId);

        return new CreateComponentResult()
        {
            Component = newComponent,
            FileNames = fileNames,
            TargetConnectionGroups = connectionGroups
        };
    }

    protected internal virtual void ExecuteAddChild(AddChildComponentToParentCommand command)
    {
        // Parent and child can belong to different controllers, so the parent's controller is
        // resolved through the parent id and the child's through its runtime type.
        var parentDomainController = GetControllerByComponentId(command.ParentComponentUId);
        var childDomainController = GetControllerByType(command.ChildComponent);
        var parent = parentDomainController.Find(command.ParentComponentUId);
        var child = childDomainController.Find(command.ChildComponent.UniqueId);
        // When the child is not found, no link is made, yet both components are still saved. When
        // only the parent is missing, the child's parent link is set to null and nothing is added.
        lock (parentDomainController)
        {
            if (child != null)
            {
                child.SetParentComponentUId(parent?.Link);
                parent?.AddChildComponentUId(child.Link);
            }
        }

        parentDomainController.Save(command.ParentComponentUId);
        childDomainController.Save(command.ChildComponent.UniqueId);
    }

    protected internal
        virtual RenameComponentResult ExecuteRenameComponent(RenameComponentCommand command)
    {
        var controller = GetController();
        var comp = controller.Find(command.ComponentUId) ?? throw new InvalidOperationException(
            string.Format(ExceptionMessages.ComponentNotFound, command.ComponentUId));
        // Read before Rename because the parent's child list holds the link as it was; comp.Link
        // read after Rename supplies the value that replaces it.
        var oldLink = comp.Link;
        var names = controller.Rename(command.ComponentUId, command.NewName,
            out var hasUnsavedChanges);
        var result =
            new RenameComponentResult
            {
                ComponentUId = command.ComponentUId,
                NewName = command.NewName,
                FileNames = names,
                HasUnsavedChanges = hasUnsavedChanges
            };
        
        // Every child found by link is re-pointed to comp.Link as read after Rename and saved
        // through its own controller, under a lock on this adapter's controller. Links that
        // resolve to nothing are skipped.
        if (comp.ChildComponentUIdList != null)
        {
            lock (controller)
            {
                foreach (var childLink in comp.ChildComponentUIdList)
                {
                    var childController = GetControllerByLink(childLink);
                    var child = childController.FindByLink(childLink);
                    if (child != null)
                    {
                        child.SetParentComponentUId(comp.Link);
                        childController.Save(child.ComponentUId!);
                    }
                }
            }
        }
        
        // Null and Guid.Empty both mean no parent. Otherwise the parent swaps the old link for the
        // new one under a lock on its controller and is saved; a missing parent is skipped.
        if (comp.ParentComponentUId is not null && comp.ParentComponentUId != Guid.Empty)
        {
            var parentController = GetControllerByLink(comp.ParentComponentUId.Value);
            lock (parentController)
            {
                var parent = parentController.FindByLink(comp.ParentComponentUId.Value);
                if (parent is not null)
                {
                    parent.RemoveChildComponentUId(oldLink);
                    parent.AddChildComponentUId(comp.Link);
                    parentController.Save(parent.ComponentUId!);
                }
            }
        }
        return result;
    }
    
    protected internal virtual void ExecuteRemoveComponent(RemoveComponentCommand command)
    {
        var domainController = GetController();
        var comp = domainController.Find(command.ComponentUId) ?? throw new InvalidOperationException(
            string.Format(ExceptionMessages.ComponentNotFound, command.ComponentUId));        

        // Descendants go first while comp can still list them, then the parent drops comp.Link,
        // and only then are comp and its session entry removed.
        RemoveChilds(comp);     
        
        if (comp.ParentComponentUId is not null && comp.ParentComponentUId != Guid.Empty)
        {
            var parentController = GetControllerByLink(comp.ParentComponentUId.Value);
            lock (parentController)
            {
                var parent = parentController.FindByLink(comp.ParentComponentUId.Value);
                if (parent is not null)
                {
                    parent.RemoveChildComponentUId(comp.Link);
                    parentController.Save(parent.ComponentUId!);
                }
            }
        }

        domainController.Remove(command.ComponentUId);
        _sessionStorageService.Remove(command.ComponentUId);
    }
    
    /// <summary>
    /// Depth-first: for A with child B and grandchild C, C is removed before B. The aggregate
    /// passed in is never removed here. Links that find no component are skipped, but
    /// GetControllerByLink throws first if this adapter's controller cannot resolve the link.
    /// </summary>
    protected internal void RemoveChilds(IAggregate aggregate)
    {
        if (aggregate.ChildComponentUIdList != null)
        {
            foreach (var id in aggregate.ChildComponentUIdList)
            {
                var childController = GetControllerByLink(id);
                var comp = childController.FindByLink(id);
                if (comp != null)
                {
                    RemoveChilds(comp);
                    childController.RemoveByLink(id);
                    _sessionStorageService.Remove(comp.ComponentUId);
                }
            }
        }
    }

    protected internal virtual void ExecuteReset(ResetCommand command)
    {
        GetController().Reset();
    }

    protected internal virtual bool ExecuteSave(SaveComponentCommand command)
    {
        return GetController().Save(command.ComponentUId);
    }

    protected internal virtual void ExecuteRollback(RollbackComponentChangesCommand command)
    {
        GetController().Rollback(command.ComponentUId);
    }

    protected internal virtual void ExecuteOpenFromFile(OpenComponentFromFileCommand command)
    {
        GetController().Open(command);
    }

    protected internal virtual BuildComponentResult ExecuteBuildComponent(BuildComponentCommand command)
    {
        var components = GetController().BuildComponent(command.ComponentUId);
        return new BuildComponentResult
        {
            BuildedComponent = components
        };
    }

    protected internal virtual bool ExecuteVerifyComponent(VerifyComponentCommand command)
    {
        return GetController().ValidateComponent(command.ComponentUId, false);
    }

    /// <summary>
    /// Hook for subclasses to leave some children out of the gateway's device list; by default
    /// every child is mapped.
    /// </summary>
    protected virtual bool IsNeedToMapDevice(IAggregate device)
    {
        return true;
    }
    
    /// <summary>
    /// Wraps the child in a new MappedSlaveDevice built from its current state and appends it to
    /// the parent's Devices. The parent must implement IMappedDevice or this throws. No duplicate
    /// check is made, so two calls for the same child append two entries.
    /// </summary>
    protected void AddMappedDeviceList(AddChildComponentToParentCommand command)
    {
        var domainController = GetControllerByComponentId(command.ParentComponentUId);

        // The lookup, append and save all run under a lock on the parent's controller, the same
        // object UpdateMappedDeviceList locks, so the two never edit one list at once.
        lock (domainController)
        {
            var device = GetControllerByType(command.ChildComponent)
                             .Find(command.ChildComponent.UniqueId)
                         ?? throw new InvalidOperationException(
                             string.Format(ExceptionMessages.ComponentNotFound, command.ChildComponent.UniqueId));

            if (IsNeedToMapDevice(device))
            {
                var mappedDevice = new MappedSlaveDevice(device);

                var gateway = domainController
                .Find(command.ParentComponentUId) as IMappedDevice
                      ?? throw new InvalidOperationException(
                          string.Format(ExceptionMessages.ComponentNotFound, command.ParentComponentUId));

                gateway.Devices.Add(mappedDevice);
                domainController.Save(command.ParentComponentUId);
            }
        }
    }

    /// <summary>
    /// Returns the index used, or -1 when the device is not in its parent's list, in which case
    /// nothing changes. With the default -1, the index is found by matching Link. For example, a
    /// device at position 2 with Remove deletes entry 2, saves the parent and returns 2. A
    /// non-negative index the caller supplies is used without a lookup.
    /// </summary>
    public int UpdateMappedDeviceList(Guid slaveDeviceGuid, UpdateMode updateMode, int deviceIndex = -1)
    {
        var slaveController = GetController();
        var slaveDevice = slaveController.Find(slaveDeviceGuid)
                          ?? throw new InvalidOperationException(
                              string.Format(ExceptionMessages.ComponentNotFound, slaveDeviceGuid));
        
        // The slave must already have a parent link; a null ParentComponentUId throws at Value.
        var mappedDeviceController = GetControllerByLink(slaveDevice.ParentComponentUId!.Value);
        lock (mappedDeviceController)
        {
            var mappedDevice = mappedDeviceController
                                   .FindByLink(slaveDevice.ParentComponentUId!.Value) as IMappedDevice
                               ?? throw new InvalidOperationException(
                                   string.Format(ExceptionMessages.ComponentNotFound,
                                       slaveDevice.ParentComponentUId));

            if (deviceIndex < 0)
            {
                deviceIndex = mappedDevice.Devices.FindIndex(x => x.Id == slaveDevice.Link);
            }

            if (deviceIndex >= 0)
            {
                switch (updateMode)
                {
                    case UpdateMode.FindIndex:
                        break;
                    case UpdateMode.Remove:
                        mappedDevice.Devices.RemoveAt(deviceIndex);
                        mappedDeviceController.Save(mappedDevice.ComponentUId!);
                        break;
                    case UpdateMode.Update:
                        // The entry is replaced with a fresh snapshot of the slave's current state
                        // rather than edited in place, and the parent is saved.
                        mappedDevice.Devices[deviceIndex] = new MappedSlaveDevice(slaveDevice);
                        mappedDeviceController.Save(mappedDevice.ComponentUId!);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(updateMode), updateMode, null);
                }
            }
        }

        return deviceIndex;
    }
}
