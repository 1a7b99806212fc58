/*
 * Builds UART device output the same way UartController does: the four serial settings are
 * resolved through GetValueName against the target's internal types and emitted under their
 * InputId values. Create only constructs the aggregate and sets no channel defaults, and both
 * validation hooks accept everything.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using EditorModule.Messages;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using TargetParser;
using Component = TargetParser.Component;

namespace Modbus.Application.Controllers;

internal class UartDeviceController : DomainControllerBase
{
    public UartDeviceController(IRepository repository, ITargetRepository targetRepository, ITargetParser targetParser, IValidationService validationService, ITargetValidationService targetValidationService) 
        : base(repository, targetRepository, targetParser, validationService, targetValidationService) { }

    public override Type ControllerType => typeof(UartDeviceController);

    /// <summary>
    /// The device's baud rate, data bits, stop bits and parity keep whatever the UartDevice
    /// constructor gives them.
    /// </summary>
    protected override IAggregate Create(Guid componentUid, string componentName, string componentPath) => 
        new UartDevice(componentUid, componentName, componentPath, GetType());

    /// <summary>
    /// Always true, so no device setting is checked here.
    /// </summary>
    public override bool ValidateComponent(Guid componentId) => 
        true;

    public override BuildedStandardComponent BuildComponent(Guid componentId)
    {
        if (Find(componentId) is not UartDevice device)
        {
            throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));
        }

        var internalTypes = _targetRepository.Get(componentId).InternalTypes;

        var parameters = new List<Parameter>()
        {
            new Parameter
            {
                Value = UartChannelConfig.GetValueName(UartChannelConfig.InputId.BaudRate, device.BaudRate, internalTypes),
                Id = (int)UartChannelConfig.InputId.BaudRate
            },
            new Parameter
            {
                Value = UartChannelConfig.GetValueName(UartChannelConfig.InputId.DataBits, device.DataBits, internalTypes),
                Id = (int)UartChannelConfig.InputId.DataBits
            },
            new Parameter
            {
                Value = UartChannelConfig.GetValueName(UartChannelConfig.InputId.StopBits, device.StopBits, internalTypes),
                Id = (int)UartChannelConfig.InputId.StopBits
            },
            new Parameter
            {
                Value = UartChannelConfig.GetValueName(UartChannelConfig.InputId.Parity, device.Parity, internalTypes),
                Id = (int)UartChannelConfig.InputId.Parity
            }
        };

        var parametersResult = new Parameter[parameters.Count];
        var i = 0;

        // The fresh array is wrapped below without copying and is not written afterwards.
        foreach (var e in parameters)
        {
            parametersResult[i] = e;
            i++;
        }

        // A UART device has no nested components.
        return new BuildedStandardComponent
        {
            UniqueId = componentId,
            Name = device.InstanceName,
            Properties = ImmutableCollectionsMarshal.AsImmutableArray(parametersResult),
            Children = ImmutableArray<BuildedNestedComponent>.Empty
        };
    }

    /// <summary>
    /// Overrides the target check with an empty body, so no target validation runs for this
    /// controller.
    /// </summary>
    public override void ValidateTarget(Component component) { }
}
