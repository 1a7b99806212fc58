/*
 * Creates and builds a serial port component. Create fills parity, baud rate, data bits and stop
 * bits from the target's defaults and stores each one as a display name. BuildComponent maps those
 * stored names back through UartInputId.GetValueName and emits them as four flat parameters.
 * Validation accepts every component, so a build fails only when the id does not resolve to a Uart
 * or the target record is null.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using EditorModule.MessageSystem.Exceptions;
using EditorModule.Messages;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using Modbus.Application.Properties;
using TargetParser;

namespace Modbus.Application.Controllers;

internal class UartController : DomainControllerBase
{
    public UartController(IRepository repository, ITargetRepository targetRepository, 
        ITargetParser targetParser, IValidationService validationService, ITargetValidationService targetValidationService)
        : base(repository, targetRepository, targetParser, validationService, targetValidationService)
    {
    }

    public override Type ControllerType => typeof(UartController);
    
    /// <summary>
    /// Handles each setting in the order parity, baud rate, data bits, stop bits. The target's
    /// channel for that input id gives an internal type name. GetInternalTypeDefaultValue then
    /// picks that type's default using the setting's enum type name. GetDisplayName turns the value
    /// into the text stored on the component.
    /// </summary>
    protected override IAggregate Create(Guid componentUid, string componentName, string componentPath)
    {
        var component = new Uart(componentUid, componentName, componentPath, GetType());

        // With no target record, the null-conditional passes null internal types on to the helpers
        // instead of throwing here.
        var internalTypes = _targetRepository.Get(componentUid)?.InternalTypes;

        var internalTypeName = _targetRepository.GetChannel(componentUid, (int)UartInputId.InputId.Parity);
        var internalTypeValue = GetInternalTypeDefaultValue(internalTypeName, UartInputId.GetEnumTypeName(UartInputId.InputId.Parity), 
            internalTypes);
        component.Parity = UartInputId.GetDisplayName(UartInputId.InputId.Parity, internalTypeValue, internalTypes);

        internalTypeName =_targetRepository.GetChannel(componentUid, (int)UartInputId.InputId.Baudrate);
        internalTypeValue = GetInternalTypeDefaultValue(internalTypeName, UartInputId.GetEnumTypeName(UartInputId.InputId.Baudrate), 
            internalTypes);
        component.BaudRate = UartInputId.GetDisplayName(UartInputId.InputId.Baudrate, internalTypeValue, internalTypes);

        internalTypeName =_targetRepository.GetChannel(componentUid, (int)UartInputId.InputId.NumDataBits);
        internalTypeValue = GetInternalTypeDefaultValue(internalTypeName, UartInputId.GetEnumTypeName(UartInputId.InputId.NumDataBits), 
            internalTypes);
        component.DataBits = UartInputId.GetDisplayName(UartInputId.InputId.NumDataBits, internalTypeValue, internalTypes);

        internalTypeName =_targetRepository.GetChannel(componentUid, (int)UartInputId.InputId.NumStopBits);
        internalTypeValue = GetInternalTypeDefaultValue(internalTypeName, UartInputId.GetEnumTypeName(UartInputId.InputId.NumStopBits), 
            internalTypes);
        component.StopBits = UartInputId.GetDisplayName(UartInputId.InputId.NumStopBits, internalTypeValue, internalTypes);

        return component;
    }

    /// <summary>
    /// Checks nothing and returns true in both modes, so the throwing call in BuildComponent never
    /// raises.
    /// </summary>
    public override bool ValidateComponent(Guid componentId, bool throwException = false)
    {
        return true;
    }

    /// <inheritdoc />
    public override BuildedStandardComponent BuildComponent(Guid componentId)
    {
        // A missing id or a component of another type throws InvalidOperationException.
        if (Find(componentId) is not Uart device)
        {
            throw new InvalidOperationException(
                string.Format(ExceptionMessages.ComponentNotFound, componentId));
        }

        ValidateComponent(componentId, true);

        // The result of Get is dereferenced directly, so the target record must exist by build
        // time.
        var internalTypes = _targetRepository.Get(componentId).InternalTypes;

        // Each stored display name is mapped back through GetValueName with the target's internal
        // types. The list order is baud rate Id 1, data bits Id 4, stop bits Id 3, parity Id 2,
        // and it is kept as is, not sorted by Id.
        var parameters = new List<Parameter>
        {
            new Parameter
            {
                Value = UartInputId.GetValueName(UartInputId.InputId.Baudrate, device.BaudRate, internalTypes),
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = [],
                Id = (int)UartInputId.InputId.Baudrate,
            },
            new Parameter
            {
                Value = UartInputId.GetValueName(UartInputId.InputId.NumDataBits, device.DataBits, internalTypes),
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = [],
                Id = (int)UartInputId.InputId.NumDataBits,
            },
            new Parameter
            {
                Value = UartInputId.GetValueName(UartInputId.InputId.NumStopBits, device.StopBits, internalTypes),
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = [],
                Id = (int)UartInputId.InputId.NumStopBits,
            },
            new Parameter
            {
                Value = UartInputId.GetValueName(UartInputId.InputId.Parity, device.Parity, internalTypes),
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = [],
                Id = (int)UartInputId.InputId.Parity,
            },
        };

        // Copied into a BaseParameter array in list order and wrapped without copying, so the
        // array must not change later.
        var builded = new BaseParameter[parameters.Count];
        int i = 0;
        foreach (var parameter in parameters)
        {
            builded[i] = parameter;
            ++i;
        }

        // A serial port has no nested components.
        return new BuildedStandardComponent
        {
            UniqueId = componentId,
            Name = device.InstanceName,
            Parameters = ImmutableCollectionsMarshal.AsImmutableArray(builded),
            Children = ImmutableArray<BuildedNestedComponent>.Empty,
        };
    }
}
