/*
 * Creates and builds a serial field device component with five line settings: parity, baud rate,
 * data bits, stop bits and transmission mode. Create seeds each setting from the target's default
 * for its channel and stores a display name. BuildComponent converts the stored names back with
 * UartDeviceInputId.GetValueName and returns them as flat parameters with no nested components.
 * Every component passes validation, so a build fails only when the id does not resolve to a
 * UartDevice or the target record is null.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using EditorModule.MessageSystem.Exceptions;
using EditorModule.Messages;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using TargetParser;

namespace Modbus.Application.Controllers;

internal class UartDeviceController : DomainControllerBase
{
    public UartDeviceController(IRepository repository, ITargetRepository targetRepository, 
        ITargetParser targetParser, IValidationService validationService, ITargetValidationService targetValidationService)
        : base(repository, targetRepository, targetParser, validationService, targetValidationService)
    {
    }

    public override Type ControllerType => typeof(UartDeviceController);

    /// <summary>
    /// Each setting goes through the same three steps as for the serial port, with transmission
    /// mode handled last. First the channel name comes from the target. Then the default value for
    /// that type is found via the setting's enum type name. Last, that value is turned into the
    /// display name stored on the device.
    /// </summary>
    protected override IAggregate Create(Guid componentUid, string componentName, string componentPath)
    {
        var component = new UartDevice(componentUid, componentName, componentPath, GetType());

        // With no target record, internalTypes is null and is passed on as null rather than
        // throwing here.
        var internalTypes = _targetRepository.Get(componentUid)?.InternalTypes;

        var internalTypeName = _targetRepository.GetChannel(componentUid, (int)UartDeviceInputId.InputId.Parity);
        var internalTypeValue = GetInternalTypeDefaultValue(internalTypeName, UartDeviceInputId.GetEnumTypeName(UartDeviceInputId.InputId.Parity), 
            internalTypes);
        component.Parity = UartDeviceInputId.GetDisplayName(UartDeviceInputId.InputId.Parity, internalTypeValue, internalTypes);

        internalTypeName =_targetRepository.GetChannel(componentUid, (int)UartDeviceInputId.InputId.Baudrate);
        internalTypeValue = GetInternalTypeDefaultValue(internalTypeName, UartDeviceInputId.GetEnumTypeName(UartDeviceInputId.InputId.Baudrate), 
            internalTypes);
        component.BaudRate = UartDeviceInputId.GetDisplayName(UartDeviceInputId.InputId.Baudrate, internalTypeValue, internalTypes);

        internalTypeName =_targetRepository.GetChannel(componentUid, (int)UartDeviceInputId.InputId.NumDataBits);
        internalTypeValue = GetInternalTypeDefaultValue(internalTypeName, UartDeviceInputId.GetEnumTypeName(UartDeviceInputId.InputId.NumDataBits), 
            internalTypes);
        component.DataBits = UartDeviceInputId.GetDisplayName(UartDeviceInputId.InputId.NumDataBits, internalTypeValue, internalTypes);

        internalTypeName =_targetRepository.GetChannel(componentUid, (int)UartDeviceInputId.InputId.NumStopBits);
        internalTypeValue = GetInternalTypeDefaultValue(internalTypeName, UartDeviceInputId.GetEnumTypeName(UartDeviceInputId.InputId.NumStopBits), 
            internalTypes);
        component.StopBits = UartDeviceInputId.GetDisplayName(UartDeviceInputId.InputId.NumStopBits, internalTypeValue, internalTypes);
        
        // Transmission mode is the one setting this component carries that the serial port
        // component does not.
        internalTypeName =_targetRepository.GetChannel(componentUid, (int)UartDeviceInputId.InputId.TransmissionMode);
        internalTypeValue = GetInternalTypeDefaultValue(internalTypeName, UartDeviceInputId.GetEnumTypeName(UartDeviceInputId.InputId.TransmissionMode), 
            internalTypes);
        component.TransmissionMode = UartDeviceInputId.GetDisplayName(UartDeviceInputId.InputId.TransmissionMode, internalTypeValue, internalTypes);
        return component;
    }

    /// <summary>
    /// Always true in both modes, so the throwing call in BuildComponent never raises.
    /// </summary>
    public override bool ValidateComponent(Guid componentId, bool throwException = false)
    {
        return true;
    }

    /// <inheritdoc />
    public override BuildedStandardComponent BuildComponent(Guid componentId)
    {
        // A missing id or a component of another type throws InvalidOperationException before
        // anything is built.
        if (Find(componentId) is not UartDevice device)
        {
            throw new InvalidOperationException(
                string.Format(ExceptionMessages.ComponentNotFound, componentId));
        }

        ValidateComponent(componentId, true);

        // Dereferenced directly, so a null target record throws here.
        var internalTypes = _targetRepository.Get(componentId).InternalTypes;

        // Ids in list order are baud rate 1, data bits 4, stop bits 3, parity 2 and transmission
        // mode 5. The first four use the same ids as the serial port component, and the order is
        // kept, not sorted by Id.
        var parameters = new List<Parameter>
        {
            new Parameter
            {
                Value = UartDeviceInputId.GetValueName(UartDeviceInputId.InputId.Baudrate, device.BaudRate, internalTypes),
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = [],
                Id = (int)UartDeviceInputId.InputId.Baudrate,
            },
            new Parameter
            {
                Value = UartDeviceInputId.GetValueName(UartDeviceInputId.InputId.NumDataBits, device.DataBits, internalTypes),
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = [],
                Id = (int)UartDeviceInputId.InputId.NumDataBits,
            },
            new Parameter
            {
                Value = UartDeviceInputId.GetValueName(UartDeviceInputId.InputId.NumStopBits, device.StopBits, internalTypes),
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = [],
                Id = (int)UartDeviceInputId.InputId.NumStopBits,
            },
            new Parameter
            {
                Value = UartDeviceInputId.GetValueName(UartDeviceInputId.InputId.Parity, device.Parity, internalTypes),
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = [],
                Id = (int)UartDeviceInputId.InputId.Parity,
            },
            new Parameter
            {
                Value = UartDeviceInputId.GetValueName(UartDeviceInputId.InputId.TransmissionMode, device.TransmissionMode, internalTypes),
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = [],
                Id = (int)UartDeviceInputId.InputId.TransmissionMode,
            },
        };

        // Copied into a BaseParameter array in list order; AsImmutableArray wraps it without
        // copying, so the array must not be written to afterwards.
        var builded = new BaseParameter[parameters.Count];
        int i = 0;
        foreach (var parameter in parameters)
        {
            builded[i] = parameter;
            ++i;
        }

        // No children are built for this component.
        return new BuildedStandardComponent
        {
            UniqueId = componentId,
            Name = device.InstanceName,
            Parameters = ImmutableCollectionsMarshal.AsImmutableArray(builded),
            Children = ImmutableArray<BuildedNestedComponent>.Empty,
        };
    }
}
