/*
 * Manages serial master components. RegisterTarget parses a component's description XML and stores
 * it in the target repository. Create then reads channel defaults from that description: channel 0
 * for the enabled flag, and channels 2, 3 and 4 for response timeout, retry count and
 * inter-request pause. ValidateComponent checks those three values through the validation service
 * using the same channel numbers. BuildComponent runs that validation in throwing mode and then
 * emits a parameter list whose ids equal the channel numbers. The channel ids must therefore stay
 * aligned across Create, ValidateComponent and the parameter builder.
 */
using EditorModule.Messages;
using Modbus.Application.Common.Validation;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace Modbus.Application.Controllers;

/// <summary>
/// A class describing a controller for a COM-port of the standard "Modbus-master (Serial)".
/// </summary>
internal class ModbusMasterSerialController(
    IRepository repository,
    ITargetRepository targetRepository,
    TargetParser.ITargetParser targetParser,
    IValidationService validationService,
    ITargetValidationService targetValidationService
    ) : MasterControllerBase(repository, targetRepository, targetParser, validationService, targetValidationService)
{
    /// <inheritdoc/>
    public override Type ControllerType => typeof(ModbusMasterSerialController);

    /// <inheritdoc/>
    public override bool ValidateComponent(Guid componentId, bool throwException = false)
    {
        // One exception object collects every failed check, and it is thrown only when
        // throwException is true.
        ValidateComponentException exception = new()
        {
            PluginName = Constants.MasterSerialPluginName
        };

        // A missing id and an aggregate of another type are both treated as not found.
        if (Find(componentId) is not ModbusMasterSerial aggregate)
        {
            if (throwException)
            {
                exception.AddError(ParameterValidationResult
                    .Fail(string.Format(ExceptionMessages.ComponentNotFound, componentId)));
                throw exception;
            }

            return false;
        }

        // The name is set before any check, so every error thrown later carries the component
        // name.
        exception.ComponentName = aggregate.InstanceName;

        // The last argument is the channel number the value belongs to: 2 for timeout, then 4 for
        // pause and 3 for retry count, matching the channels read in Create.
        ParameterValidationResult result = _validationService.Validate(componentId,
                                        aggregate.ResponseTimeout, (int)ModbusMasterSerialInputId.ResponseTimeout);

        if (!result.IsSuccess)
        {
            // In throwing mode a failure is recorded and checking goes on; in non-throwing mode
            // the first failure ends the call with false.
            if (throwException)
                exception.AddError(result);
            else
                return false;
        }

        result = _validationService.Validate(componentId, aggregate.InterrequestPause, (int)ModbusMasterSerialInputId.InterrequestPause);
        if (!result.IsSuccess)
        {
            if (throwException)
                exception.AddError(result);
            else
                return false;
        }

        result = _validationService.Validate(componentId, aggregate.RetryCount, (int)ModbusMasterSerialInputId.RetryCount);
        if (!result.IsSuccess)
        {
            if (throwException)
                exception.AddError(result);
            else
                return false;
        }

        // For example, an invalid timeout and an invalid retry count with throwException true give
        // one exception holding two errors.
        if (throwException && !exception.NoErrors)
            throw exception;

        // True here means all three values passed.
        return true;
    }

    /// <inheritdoc/>
    protected override IAggregate Create(Guid componentUid, string componentName, string componentPath)
    {
        ModbusMasterSerial aggregate = new(componentUid, componentName, componentPath, GetType());

        // The description may be null; it is handed to GetDefaultValue together with each channel.
        TargetParser.Component? componentTarget = _targetRepository.Get(componentUid);

        // Parsing is_enabled channel -------------------------------------
        if (bool.TryParse(_targetRepository.GetChannel(componentUid, (int)ModbusMasterSerialInputId.Enable).DefaultValue, out bool isEnabled))
            aggregate.IsProtocolEnabled = isEnabled;
        else
            aggregate.IsProtocolEnabled = true;

        // Each setting is taken from its channel through GetDefaultValue, with "0" passed as the
        // third argument.
        TargetParser.Channel channel = _targetRepository.GetChannel(componentUid, (int)ModbusMasterSerialInputId.ResponseTimeout);
        string propertyValue = GetDefaultValue(componentTarget, channel, "0");
        aggregate.ResponseTimeout = propertyValue;

        channel = _targetRepository.GetChannel(componentUid, (int)ModbusMasterSerialInputId.RetryCount);
        propertyValue = GetDefaultValue(componentTarget, channel, "0");
        aggregate.RetryCount = propertyValue;

        channel = _targetRepository.GetChannel(componentUid, (int)ModbusMasterSerialInputId.InterrequestPause);
        propertyValue = GetDefaultValue(componentTarget, channel, "0");
        aggregate.InterrequestPause = propertyValue;

        return aggregate;
    }

    /// <inheritdoc/>
    protected override void RegisterTarget(Guid componentId, TargetComponent? component)
    {
        // A null component or empty content registers nothing, so later channel lookups for this
        // id rely on an earlier registration.
        string? xml = component?.Content;

        if (!string.IsNullOrEmpty(xml))
        {
            TargetParser.Component target = _targetParser.ParseComponent(xml);

            _targetRepository.Register(componentId, target);
        }
    }

    /// <inheritdoc/>
    public override void ValidateTarget(TargetParser.Component component)
    {
    }

    /// <inheritdoc/>
    public override BuildedStandardComponent BuildComponent(Guid componentId)
    {
        if (Find(componentId) is not ModbusMasterSerial modbusMasterSerial)
        {
            throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));
        }

        // Throws ValidateComponentException with all collected errors when any value is invalid,
        // so parameters are never built from invalid values.
        ValidateComponent(componentId, true);

        ImmutableArray<BaseParameter> aggregateParameters = CreateModbusMasterBuildedParameters(modbusMasterSerial);

        // The serial master has no nested components, so Children is empty.
        return new BuildedStandardComponent
        {
            UniqueId = componentId,
            Parameters = aggregateParameters,
            Name = modbusMasterSerial.InstanceName,
            Children = ImmutableArray<BuildedNestedComponent>.Empty,
        };
    }

    /// <summary>
    /// Builds one parameter per setting, with ids equal to the channel numbers used in Create and
    /// ValidateComponent.
    /// </summary>
    private ImmutableArray<BaseParameter> CreateModbusMasterBuildedParameters(ModbusMasterSerial aggregate)
    {
        List<Parameter> parameters = new()
        {
            new()
            {
                // bool.ToString gives "True" or "False", which is upper-cased here to "TRUE" or
                // "FALSE".
                Value = aggregate.IsProtocolEnabled.ToString().ToUpper(),
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)ModbusMasterSerialInputId.Enable,
            },
            new()
            {
                Value = aggregate.ResponseTimeout,
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)ModbusMasterSerialInputId.ResponseTimeout,
            },
            new()
            {
                Value = aggregate.RetryCount,
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)ModbusMasterSerialInputId.RetryCount,
            },
            new()
            {
                Value = aggregate.InterrequestPause,
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)ModbusMasterSerialInputId.InterrequestPause,
            },
        };

        int i = 0;
        // The list is copied into an array typed by the base class so it can back an
        // ImmutableArray<BaseParameter>.
        BaseParameter[] parametersArray = new BaseParameter[parameters.Count];
        foreach (Parameter param in parameters)
        {
            parametersArray[i] = param;
            i++;
        }

        // Wraps the array without copying it; the array is local and is not touched afterwards, so
        // the returned ImmutableArray does not change.
        return ImmutableCollectionsMarshal.AsImmutableArray(parametersArray);
    }
}
