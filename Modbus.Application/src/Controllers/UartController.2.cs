/*
 * Creates UART aggregates whose settings come from the target's channel defaults, and turns those
 * settings back into build parameters. Create handles parity, baud rate, data bits and stop bits
 * in turn. For each one it reads the channel's default internal-type value and stores that value's
 * display name on the aggregate. BuildComponent maps each stored display name back to a value name
 * with GetValueName and emits it under its InputId cast to int.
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

internal class UartController : DomainControllerBase
{
    public UartController(IRepository repository, ITargetRepository targetRepository, ITargetParser targetParser, IValidationService validationService, ITargetValidationService targetValidationService)
        : base(repository, targetRepository, targetParser, validationService, targetValidationService) { }

    public override Type ControllerType => typeof(UartController);

    protected override IAggregate Create(Guid componentUid, string componentName, string componentPath)
    {
        var uart = new Uart(componentUid, componentName, componentPath, GetType());
        // This is null when the target repository has no entry for the id, and that null is passed
        // to every lookup below.
        ImmutableArray<InternalType>? internalTypes = _targetRepository.Get(componentUid)?.InternalTypes;

        // Each of the four settings repeats the same three steps: fetch the channel by its
        // InputId, read its default for the setting's enum type, then convert that default to the
        // display name the aggregate stores. channel and localType are reused from one setting to
        // the next.
        var channel = _targetRepository.GetChannel(componentUid, (int)UartChannelConfig.InputId.Parity);
        var localType = GetInternalTypeDefaultValue(channel, UartChannelConfig.GetEnumTypeName(UartChannelConfig.InputId.Parity), internalTypes);
        uart.Parity = UartChannelConfig.GetDisplayName(UartChannelConfig.InputId.Parity, localType, internalTypes);

        channel = _targetRepository.GetChannel(componentUid, (int)UartChannelConfig.InputId.BaudRate);
        localType = GetInternalTypeDefaultValue(channel, UartChannelConfig.GetEnumTypeName(UartChannelConfig.InputId.BaudRate), internalTypes);
        uart.BaudRate = UartChannelConfig.GetDisplayName(UartChannelConfig.InputId.BaudRate, localType, internalTypes);

        channel = _targetRepository.GetChannel(componentUid, (int)UartChannelConfig.InputId.DataBits);
        localType = GetInternalTypeDefaultValue(channel, UartChannelConfig.GetEnumTypeName(UartChannelConfig.InputId.DataBits), internalTypes);
        uart.DataBits = UartChannelConfig.GetDisplayName(UartChannelConfig.InputId.DataBits, localType, internalTypes);

        channel = _targetRepository.GetChannel(componentUid, (int)UartChannelConfig.InputId.StopBits);
        localType = GetInternalTypeDefaultValue(channel, UartChannelConfig.GetEnumTypeName(UartChannelConfig.InputId.StopBits), internalTypes);
        uart.StopBits = UartChannelConfig.GetDisplayName(UartChannelConfig.InputId.StopBits, localType, internalTypes);

        return uart;
    }

    /// <summary>
    /// Always true, so no UART setting is checked here.
    /// </summary>
    public override bool ValidateComponent(Guid componentId) =>
        true;

    public override BuildedStandardComponent BuildComponent(Guid componentId)
    {
        if (Find(componentId) is not Uart uart)
        {
            throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));
        }

        // GetValueName resolves the stored display names against these internal types, the reverse
        // of the GetDisplayName step in Create.
        var internalTypes = _targetRepository.Get(componentId).InternalTypes;

        // The output order is baud rate, data bits, stop bits, parity, which differs from the
        // order Create reads them in. Each Id comes from the enum, not from the position.
        var parameters = new List<Parameter>()
        {
            new Parameter
            {
                Value = UartChannelConfig.GetValueName(UartChannelConfig.InputId.BaudRate, uart.BaudRate, internalTypes),
                Id = (int)UartChannelConfig.InputId.BaudRate
            },
            new Parameter
            {
                Value = UartChannelConfig.GetValueName(UartChannelConfig.InputId.DataBits, uart.DataBits, internalTypes),
                Id = (int)UartChannelConfig.InputId.DataBits
            },
            new Parameter
            {
                Value = UartChannelConfig.GetValueName(UartChannelConfig.InputId.StopBits, uart.StopBits, internalTypes),
                Id = (int)UartChannelConfig.InputId.StopBits
            },
            new Parameter
            {
                Value = UartChannelConfig.GetValueName(UartChannelConfig.InputId.Parity, uart.Parity, internalTypes),
                Id = (int)UartChannelConfig.InputId.Parity
            }
        };

        var parametersResult = new Parameter[parameters.Count];
        var i = 0;

        // Copies the list into a fresh array so that AsImmutableArray can wrap it without a
        // further copy. The array is not written again afterwards.
        foreach (var e in parameters)
        {
            parametersResult[i] = e;
            i++;
        }

        // A UART has no nested components.
        return new BuildedStandardComponent
        {
            UniqueId = componentId,
            Name = uart.InstanceName,
            Properties = ImmutableCollectionsMarshal.AsImmutableArray(parametersResult),
            Children = ImmutableArray<BuildedNestedComponent>.Empty
        };
    }
}
