/*
 * Manages TCP master components using the same flow as the serial controller, with different
 * channel numbers. RegisterTarget stores the parsed description, and Create reads defaults from
 * it: channel 0 for the enabled flag, 6 for parallel polling, and 2, 4 and 5 for response timeout,
 * retry count and inter-request pause. ValidateComponent checks only the three numeric settings,
 * so the parallel-poll flag is never validated. BuildComponent validates in throwing mode before
 * emitting five parameters whose ids equal those channel numbers.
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
/// A class describing a component controller for standard "Modbus-master(TCP)" component.
/// </summary>
internal class ModbusMasterTcpController(
    IRepository repository,
    ITargetRepository targetRepository,
    TargetParser.ITargetParser targetParser,
    IValidationService validationService,
    ITargetValidationService targetValidationService
    ) : MasterControllerBase(repository, targetRepository, targetParser, validationService, targetValidationService)
{
    /// <inheritdoc/>
    public override Type ControllerType => typeof(ModbusMasterTcpController);

    /// <inheritdoc/>
    public override bool ValidateComponent(Guid componentId, bool throwException = false)
    {
        // Errors accumulate in this single exception, which is thrown only in throwing mode.
        ValidateComponentException exception = new()
        {
            PluginName = Constants.MasterTcpPluginName
        };

        // Returns false or throws when the id is unknown or belongs to an aggregate of another
        // type.
        if (Find(componentId) is not ModbusMasterTcp aggregate)
        {
            if (throwException)
            {
                exception.AddError(ParameterValidationResult
                    .Fail(string.Format(ExceptionMessages.ComponentNotFound, componentId)));
                throw exception;
            }

            return false;
        }

        // Set first so that any exception thrown below names the component.
        exception.ComponentName = aggregate.InstanceName;

        // Channel numbers here are 2 for timeout, 5 for pause and 4 for retry count; they differ
        // from the serial controller's numbers.
        ParameterValidationResult result = _validationService.Validate(componentId,
                                        aggregate.ResponseTimeout, (int)ModbusMasterTcpInputId.ResponseTimeout);

        if (!result.IsSuccess)
        {
            // With throwException true every failure is gathered before throwing; with it false
            // the first failure returns false at once.
            if (throwException)
                exception.AddError(result);
            else
                return false;
        }

        result = _validationService.Validate(componentId, aggregate.InterrequestPause, (int)ModbusMasterTcpInputId.InterrequestPause);
        if (!result.IsSuccess)
        {
            if (throwException)
                exception.AddError(result);
            else
                return false;
        }

        result = _validationService.Validate(componentId, aggregate.RetryCount, (int)ModbusMasterTcpInputId.RetryCount);
        if (!result.IsSuccess)
        {
            if (throwException)
                exception.AddError(result);
            else
                return false;
        }

        // Throws only when at least one check failed in throwing mode.
        if (throwException && !exception.NoErrors)
            throw exception;

        return true;
    }

    /// <inheritdoc/>
    protected override IAggregate Create(Guid componentUid, string componentName, string componentPath)
    {
        ModbusMasterTcp aggregate = new(componentUid, componentName, componentPath, GetType());

        // Each bool flag below is true unless the channel default parses as a bool. For example,
        // "False" parses, so the expression is !true || false, which is false; "abc" or null fails
        // to parse and gives true.
        TargetParser.Component? componentTarget = _targetRepository.Get(componentUid);

        // Parsing is_enabled channel -------------------------------------
        aggregate.IsProtocolEnabled = !bool.TryParse(_targetRepository
            .GetChannel(componentUid, (int)ModbusMasterTcpInputId.Enable).DefaultValue, out bool isEnabled)
            || isEnabled;

        // Parsing parallel read channel ----------------------------------
        aggregate.UseParallelPoll = !bool.TryParse(_targetRepository
            .GetChannel(componentUid, (int)ModbusMasterTcpInputId.ParallelPoll).DefaultValue, out bool useParallelPoll)
            || useParallelPoll;

        // Numeric settings are taken from their channel defaults through GetDefaultValue, with "0"
        // passed as the third argument.
        TargetParser.Channel channel = _targetRepository.GetChannel(componentUid, (int)ModbusMasterTcpInputId.ResponseTimeout);
        string propertyValue = GetDefaultValue(componentTarget, channel, "0");
        aggregate.ResponseTimeout = propertyValue;

        channel = _targetRepository.GetChannel(componentUid, (int)ModbusMasterTcpInputId.RetryCount);
        propertyValue = GetDefaultValue(componentTarget, channel, "0");
        aggregate.RetryCount = propertyValue;

        channel = _targetRepository.GetChannel(componentUid, (int)ModbusMasterTcpInputId.InterrequestPause);
        propertyValue = GetDefaultValue(componentTarget, channel, "0");
        aggregate.InterrequestPause = propertyValue;

        return aggregate;
    }

    /// <inheritdoc/>
    protected override void RegisterTarget(Guid componentId, TargetComponent? component)
    {
        // Nothing is registered when the component is null or its content is empty.
        string? xml = component?.Content;

        if (!string.IsNullOrEmpty(xml))
        {
            // Parsing happens only for non-empty XML, and the result replaces nothing else in this
            // method.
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
        // Build requires an existing TCP master aggregate; any other case throws
        // InvalidOperationException.
        if (Find(componentId) is not ModbusMasterTcp modbusMasterTcp)
        {
            throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));
        }

        // The return value is ignored because throwing mode either passes or throws with every
        // collected error.
        ValidateComponent(componentId, true);

        ImmutableArray<BaseParameter> aggregateParameters = CreateModbusMasterBuildedParameters(modbusMasterTcp);

        // The component has no children, so only the flat parameter list is emitted.
        return new BuildedStandardComponent
        {
            UniqueId = componentId,
            Name = modbusMasterTcp.InstanceName,
            Parameters = aggregateParameters,
            Children = ImmutableArray<BuildedNestedComponent>.Empty,
        };
    }

    /// <summary>
    /// Produces five parameters whose ids are the channel numbers 0, 2, 4, 5 and 6 used in Create.
    /// </summary>
    private ImmutableArray<BaseParameter> CreateModbusMasterBuildedParameters(ModbusMasterTcp aggregate)
    {
        List<Parameter> parameters = new()
        {
            new()
            {
                // Bool values are written as "TRUE" or "FALSE" by upper-casing bool.ToString, and
                // the parallel-poll flag below is written the same way.
                Value = aggregate.IsProtocolEnabled.ToString().ToUpper(),
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)ModbusMasterTcpInputId.Enable,
            },
            new()
            {
                Value = aggregate.ResponseTimeout,
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)ModbusMasterTcpInputId.ResponseTimeout,
            },
            new()
            {
                Value = aggregate.RetryCount,
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)ModbusMasterTcpInputId.RetryCount,
            },
            new()
            {
                Value = aggregate.InterrequestPause,
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)ModbusMasterTcpInputId.InterrequestPause,
            },
            new()
            {
                Value = aggregate.UseParallelPoll.ToString().ToUpper(),
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)ModbusMasterTcpInputId.ParallelPoll,
            },
        };

        int i = 0;
        // Copies the list into a BaseParameter array so it can be exposed as
        // ImmutableArray<BaseParameter>.
        BaseParameter[] parametersArray = new BaseParameter[parameters.Count];
        foreach (Parameter param in parameters)
        {
            parametersArray[i] = param;
            i++;
        }

        // Wraps the array without a copy; the array is not used afterwards, so the returned
        // ImmutableArray stays unchanged.
        return ImmutableCollectionsMarshal.AsImmutableArray(parametersArray);
    }
}
