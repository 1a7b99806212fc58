/*
 * Checks and builds a slave endpoint component from a ModbusSlave aggregate. ValidateComponent
 * runs per-setting checks and then tag-address checks. BuildComponent turns the aggregate into a
 * BuildedStandardComponent: its parameters carry numeric Ids, and its children hold one nested
 * component per tag. Each validation call is given the same number as the Id under which that
 * value is later emitted. BuildComponent always validates in throwing mode before it builds
 * anything.
 */
using EditorModule.Messages;
using LanguageServerGateway.Contract;
using Modbus.Application.Common.Converters;
using Modbus.Application.Common.Parsers;
using Modbus.Application.Common.Validation;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.Application.Services.Tags;
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using TargetParser;

namespace Modbus.Application.Controllers;

/// <summary>
/// Controller upravljający Modbus Slave komponentem.
/// </summary>
/// <param name="repository">Repositorium.</param>
/// <param name="targetParser">Target parser.</param>
/// <param name="validationService">Validation service.</param>
internal class ModbusSlaveController(
    IRepository repository,
    ITargetRepository targetRepository,
    ITargetParser targetParser,
    IValidationService validationService,
    ITargetValidationService targetValidationService,
    ILanguageServerGateway languageServer) :
    DomainControllerTagBase(
        repository,
        targetRepository,
        targetParser,
        validationService,
        targetValidationService,
        new TagService(),
        languageServer,
        false)
{
    #region Abstract

    /// <inheritdoc/>
    public override Type ControllerType => typeof(ModbusSlaveController);

    /// <inheritdoc/>
    protected override IAggregate Create(Guid componentUid, string componentName, string componentPath)
    {
        var aggregate = new ModbusSlave(componentUid, componentName, componentPath, GetType());

        // Each setting takes the default of the channel whose number it is built under; the
        // register limit is the one RegisterTags read from the target.
        var component = _targetRepository.Get(componentUid);
        aggregate.IsProtocolEnabled = !bool.TryParse(GetDefaultValue(component,
            _targetRepository.GetChannel(componentUid, (int)ModbusSlaveInputId.ProtocolEnabled), "True"), out bool isEnabled) || isEnabled;
        aggregate.SlaveId = GetDefaultValue(component, _targetRepository.GetChannel(componentUid, (int)ModbusSlaveInputId.SlaveId), "1");
        aggregate.ResponseDelayMs = GetDefaultValue(component, _targetRepository.GetChannel(componentUid, (int)ModbusSlaveInputId.ResponseDelay), "0");
        aggregate.WatchdogTimeoutMs = GetDefaultValue(component, _targetRepository.GetChannel(componentUid, (int)ModbusSlaveInputId.WatchdogMs), "0");
        aggregate.ByteWordOrder = ModbusOrdersParser.Parse(GetDefaultValue(component,
            _targetRepository.GetChannel(componentUid, (int)ModbusSlaveInputId.ByteWordOrders), string.Empty));
        aggregate.MaxRegistersCount = TagService.TagConfig.MaxRegisters;

        return aggregate;
    }

    /// <inheritdoc/>
    public override bool ValidateComponent(Guid componentId, bool throwException = false)
    {
        // In throwing mode this exception collects every failed check, so all errors are reported
        // together. Otherwise it only holds errors, and the method returns false at the first
        // failure.
        ValidateComponentException resultException = new()
        {
            PluginName = Constants.SlavePluginName
        };
        // A missing id and an aggregate of another type both count as not found. In throwing mode
        // the exception then carries only this error and has no ComponentName.
        if (Find(componentId) is not ModbusSlave aggregate)
        {
            if (throwException)
            {
                resultException.AddError(ParameterValidationResult.Fail(string.Format(ExceptionMessages.ComponentNotFound, componentId)));
                throw resultException;
            }
            return false;
        }
        // Set only after the lookup succeeds, so every later error is reported under the
        // component's instance name.
        resultException.ComponentName = aggregate.InstanceName;

        // Watchdog timeout je podređen IsWatchdogEnabled stavki i nema posebnu validaciju.
        ParameterValidationResult validateResult;
        // When the watchdog is off, its timeout is skipped here. The build step likewise emits "0"
        // for Id 3 instead of the stored timeout.
        if (aggregate.IsWatchdogEnabled)
        {
            validateResult = _validationService.Validate(componentId, aggregate.WatchdogTimeoutMs, (int)ModbusSlaveInputId.WatchdogMs);
            if (!validateResult.IsSuccess)
            {
                // In throwing mode the failure is recorded and checking continues; otherwise the
                // first failure ends validation with false.
                if (throwException)
                    resultException.AddError(validateResult);
                else
                    return false;
            }
        }
        validateResult = _validationService.Validate(componentId, aggregate.ResponseDelayMs, (int)ModbusSlaveInputId.ResponseDelay, null);
        if (!validateResult.IsSuccess)
        {
            if (throwException)
                resultException.AddError(validateResult);
            else
                return false;
        }
        validateResult = _validationService.Validate(componentId, aggregate.SlaveId, (int)ModbusSlaveInputId.SlaveId, null);
        if (!validateResult.IsSuccess)
        {
            if (throwException)
                resultException.AddError(validateResult);
            else
                return false;
        }

        // The start address has its own rule rather than a parameter number, and it is not among
        // the parameters the build step emits.
        validateResult = _validationService.ValidateStartAddress(aggregate.StartAddress, ValidationMessages.StartAddress);
        if (!validateResult.IsSuccess)
        {
            if (throwException)
                resultException.AddError(validateResult);
            else
                return false;
        }

        // In throwing mode every tag is checked, so the exception lists each misaligned tag with
        // its address name and data type.
        var allTags = aggregate.GetAllTags();
        foreach (var item in allTags)
        {
            if (!TagService.IsTagAddressValid(item))
            {
                if (throwException)
                {
                    validateResult = ParameterValidationResult.Fail(
                        string.Format(ValidationMessages.TagAddressNotAligned, item.AddressName, item.DataType));
                    resultException.AddError(validateResult);
                }
                else
                    return false;
            }
        }

        // Throws only if at least one error was added, so a valid component returns true in either
        // mode.
        if (throwException && !resultException.NoErrors)
            throw resultException;

        return true;
    }

    /// <inheritdoc/>
    public override BuildedStandardComponent BuildComponent(Guid componentId)
    {
        // Looked up here as well, so a missing component fails with InvalidOperationException
        // before validation can throw its own exception.
        if (Find(componentId) is not ModbusSlave aggregate)
            throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));

        // Called for its exception only: an invalid component aborts the build with all collected
        // errors, so the returned bool is not needed.
        ValidateComponent(componentId, true);

        var buildedParameters = CreateModbusSlaveBuildedParameters(aggregate);
        var buildedTags = CreateBuildedTags(aggregate.GetAllTags());
        return new BuildedStandardComponent
        {
            UniqueId = componentId,
            Name = aggregate.InstanceName,
            Parameters = buildedParameters,
            Children = buildedTags
        };
    }
    #endregion

    #region Utils

    /// <summary>
    /// Builds one nested component per tag, typed by the tag's data type. A tag with neither
    /// variable gets a single value-less parameter whose child holds the address. Otherwise it gets
    /// a write parameter (not switchable as input) followed by a read parameter (switchable as
    /// input), each with the address as its child. Example: a tag with both variables and one
    /// bitmask with both variables yields four parameters in the order write, read, write bit, read
    /// bit.
    /// </summary>
    private ImmutableArray<BuildedNestedComponent> CreateBuildedTags(IList<Domain.ValueObjects.Tag> tags)
    {
        var result = new List<BuildedNestedComponent>();
        foreach (var tag in tags)
        {
            var nested = new List<BaseParameter>();

            string typeId = TagService.TagConfig.GetTypeId(tag.DataType);
            bool canRead = !string.IsNullOrEmpty(tag.VariableRead);
            bool canWrite = !string.IsNullOrEmpty(tag.VariableWrite);

            if (!canRead && !canWrite)
            {
                var address = new Parameter
                {
                    Value = tag.AddressName
                };
                var parameters = new Parameter
                {
                    ChildrenParameters = ImmutableArray.Create(new BaseParameter[] { address }),
                };
                nested.Add(parameters);
            }
            else
            {
                if (canWrite)
                {
                    var outAddress = new Parameter
                    {
                        Value = tag.VariableWrite,
                        IsSwitchableAsInput = false,
                        ChildrenParameters = ImmutableArray.Create(new BaseParameter[] { new Parameter() { Value = tag.AddressName } }),
                    };

                    nested.Add(outAddress);
                }
                if (canRead)
                {
                    var inAddress = new Parameter
                    {
                        Value = tag.VariableRead,
                        IsSwitchableAsInput = true,
                        ChildrenParameters = ImmutableArray.Create(new BaseParameter[] { new Parameter() { Value = tag.AddressName } })
                    };
                    nested.Add(inAddress);
                }
            }
            // A null bitmask list adds nothing. Each mask adds a write bit and/or a read bit,
            // numbered by the mask's Index, whether or not the tag itself has variables.
            if (tag.Bitmasks != null)
            {
                foreach (var mask in tag.Bitmasks)
                {
                    if (!string.IsNullOrEmpty(mask.VariableWrite))
                    {
                        nested.Add(new BitParameter { BitNumber = mask.Index, Value = mask.VariableWrite, IsSwitchableAsInput = false });
                    }

                    if (!string.IsNullOrEmpty(mask.VariableRead))
                    {
                        nested.Add(new BitParameter { BitNumber = mask.Index, Value = mask.VariableRead, IsSwitchableAsInput = true });
                    }
                }
            }
            result.Add(new BuildedNestedComponent
            {
                TargetComponentId = typeId,
                Parameters = ImmutableArray.Create(nested.ToArray()),
                Children = [],
            });
        }
        return ImmutableArray.Create(result.ToArray());
    }

    /// <summary>
    /// Emits the slave settings under Ids 4, 1, 5, 2 and 3, in that order.
    /// </summary>
    private ImmutableArray<BaseParameter> CreateModbusSlaveBuildedParameters(ModbusSlave aggregate)
    {
        var parameters = new List<Parameter>()
        {
            new()
            {
                // bool.ToString gives "True" or "False", so ToUpper yields "TRUE" or "FALSE", the
                // same strings the device controller writes directly.
                Value = aggregate.IsProtocolEnabled.ToString().ToUpper(),
                Id = (int)ModbusSlaveInputId.ProtocolEnabled
            },
            new()
            {
                Value = aggregate.SlaveId,
                Id = (int)ModbusSlaveInputId.SlaveId,
            },
            new()
            {
                Value = aggregate.ResponseDelayMs,
                Id = (int)ModbusSlaveInputId.ResponseDelay
            },
            new()
            {
                Value = ModbusOrdersParser.ToString(aggregate.ByteWordOrder),
                Id = (int)ModbusSlaveInputId.ByteWordOrders
            },
            new()
            {
                Value = aggregate.IsWatchdogEnabled? aggregate.WatchdogTimeoutMs : "0",
                Id = (int)ModbusSlaveInputId.WatchdogMs
            }
        };
        // Copied in list order into an array so it can be wrapped as an immutable array of the
        // base parameter type.
        var result = new Parameter[parameters.Count];
        var index = 0;
        foreach (var parameter in parameters)
        {
            result[index] = parameter;
            index++;
        }
        return ImmutableArray.Create<BaseParameter>(result);
    }
    #endregion
}
