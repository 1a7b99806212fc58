/*
 * Checks and builds a polled slave device component from a TcpSlaveDevice aggregate, using
 * DeviceTagService for tag checks and tag type configuration. ValidateComponent checks the slave
 * id, poll period, response timeout and retry count under the numbers 1, 6, 10 and 11, which
 * BuildComponent later uses as their Ids, and then checks every tag address. BuildComponent
 * validates in throwing mode and then emits the device settings plus one nested component per tag.
 * Each tag's function code is resolved against the functions allowed for its data type.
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

internal class SerialSlaveDeviceController(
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
        new DeviceTagService(),
        languageServer, true)
    {
    #region Abstract

    /// <inheritdoc/>
    public override Type ControllerType => typeof(SerialSlaveDeviceController);

    /// <inheritdoc/>
    protected override IAggregate Create(Guid componentUid, string componentName, string componentPath)
    {
        var aggregate = new TcpSlaveDevice(componentUid, componentName, componentPath, GetType());

        // Each setting takes the default of the channel whose number it is built under.
        var component = _targetRepository.Get(componentUid);
        aggregate.IsPollingEnabled = !bool.TryParse(GetDefaultValue(component,
            _targetRepository.GetChannel(componentUid, (int)SerialSlaveDeviceInputId.Enable), "True"), out bool isEnabled) || isEnabled;
        aggregate.IsMasterSettings = !bool.TryParse(GetDefaultValue(component,
            _targetRepository.GetChannel(componentUid, (int)SerialSlaveDeviceInputId.UseMaster), "True"), out bool useMaster) || useMaster;
        aggregate.SlaveId = GetDefaultValue(component, _targetRepository.GetChannel(componentUid, (int)SerialSlaveDeviceInputId.SlaveId), "1");
        aggregate.PollPeriod = GetDefaultValue(component, _targetRepository.GetChannel(componentUid, (int)SerialSlaveDeviceInputId.PollPeriod), "0");
        aggregate.ResponseTimeout = GetDefaultValue(component, _targetRepository.GetChannel(componentUid, (int)SerialSlaveDeviceInputId.ResponseTimeout), "0");
        aggregate.RetryCount = GetDefaultValue(component, _targetRepository.GetChannel(componentUid, (int)SerialSlaveDeviceInputId.RetryCount), "0");
        aggregate.ByteWordOrder = ModbusOrdersParser.Parse(GetDefaultValue(component,
            _targetRepository.GetChannel(componentUid, (int)SerialSlaveDeviceInputId.ByteWordOrder), string.Empty));

        return aggregate;
    }

    /// <inheritdoc/>
    public override bool ValidateComponent(Guid componentId, bool throwException = false)
    {
        ValidateComponentException resultException = new ValidateComponentException
        {
            PluginName = Constants.SerialSlaveDevicePluginName
        };
        // No aggregate, or an aggregate of another type, counts as not found. In throwing mode
        // this is the only error reported.
        if (Find(componentId) is not TcpSlaveDevice aggregate)
        {
            if (throwException)
            {
                resultException.AddError(ParameterValidationResult.Fail(string.Format(ExceptionMessages.ComponentNotFound, componentId)));
                throw resultException;
            }
            return false;
        }
        resultException.ComponentName = aggregate.InstanceName;

        var validateResult = _validationService.Validate(componentId, aggregate.SlaveId, (int)SerialSlaveDeviceInputId.SlaveId, null);
        if (!validateResult.IsSuccess)
        {
            // In throwing mode every failure is collected and checking goes on; otherwise the
            // first failure returns false.
            if (throwException)
                resultException.AddError(validateResult);
            else
                return false;
        }

        validateResult = _validationService.Validate(componentId, aggregate.PollPeriod, (int)SerialSlaveDeviceInputId.PollPeriod);
        if (!validateResult.IsSuccess)
        {
            if (throwException)
                resultException.AddError(validateResult);
            else
                return false;
        }
        validateResult = _validationService.Validate(componentId, aggregate.ResponseTimeout, (int)SerialSlaveDeviceInputId.ResponseTimeout);
        if (!validateResult.IsSuccess)
        {
            if (throwException)
                resultException.AddError(validateResult);
            else
                return false;
        }
        validateResult = _validationService.Validate(componentId, aggregate.RetryCount, (int)SerialSlaveDeviceInputId.RetryCount);
        if (!validateResult.IsSuccess)
        {
            if (throwException)
                resultException.AddError(validateResult);
            else
                return false;
        }

        // A failed tag is reported by its address name only; the endpoint controller's message
        // also names the data type.
        var allTags = aggregate.GetAllTags();
        foreach (var item in allTags)    
        {
            if (!TagService.IsTagAddressValid(item))
            {
                if (throwException)
                {
                    validateResult = ParameterValidationResult.Fail(string.Format(ValidationMessages.TagAddressInvalid, item.AddressName));
                    resultException.AddError(validateResult);
                }
                else
                    return false;
            }
        }

        // Throws only when something was collected, so a valid device returns true in both modes.
        if (throwException && !resultException.NoErrors)
            throw resultException;

        return true;
    }

    /// <inheritdoc/>
    public override BuildedStandardComponent BuildComponent(Guid componentId)
    {
        // A missing component fails here with InvalidOperationException before validation runs.
        // Validation then throws its own exception for any invalid setting, so its bool result is
        // not needed.
        if (Find(componentId) is not TcpSlaveDevice aggregate)
            throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));

        ValidateComponent(componentId, true);

        var buildedParameters = CreateTcpSlaveDeviceBuildedParameters(aggregate);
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
    /// Emits the device settings under Ids 0, 1, 9, 6, 10, 11 and 7, in that order. The two
    /// booleans are written as the upper-case strings "TRUE" and "FALSE".
    /// </summary>
    private ImmutableArray<BaseParameter> CreateTcpSlaveDeviceBuildedParameters(TcpSlaveDevice device)
    {
        var parameters = new List<Parameter>()
        {
            new()
            {
                Value = device.IsPollingEnabled ? "TRUE" : "FALSE",
                Id = (int)SerialSlaveDeviceInputId.Enable
            },
            new()
            {
                Value = device.SlaveId,
                Id = (int)SerialSlaveDeviceInputId.SlaveId,
            },
            new()
            {
                Value = device.IsMasterSettings ? "TRUE" : "FALSE",
                Id = (int)SerialSlaveDeviceInputId.UseMaster
            },
            new()
            {
                Value = device.PollPeriod,
                Id = (int)SerialSlaveDeviceInputId.PollPeriod,
            },
            new ()
            {
                Value = device.ResponseTimeout,
                Id = (int)SerialSlaveDeviceInputId.ResponseTimeout
            },
            new()
            {
                Value = device.RetryCount,
                Id = (int)SerialSlaveDeviceInputId.RetryCount,
            },
            new ()
            {
                Value = ModbusOrdersParser.ToString(device.ByteWordOrder),
                Id = (int)SerialSlaveDeviceInputId.ByteWordOrder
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

    /// <summary>
    /// Builds one nested component per tag. Each has exactly one main parameter, whether or not the
    /// tag has variables. Only read variables are emitted here; the tag's write variable is never
    /// used.
    /// </summary>
    private ImmutableArray<BuildedNestedComponent> CreateBuildedTags(IList<Domain.ValueObjects.Tag> tags)
    {
        var result = new List<BuildedNestedComponent>();
        foreach (var tag in tags)
        {
            var nested = new List<BaseParameter>();

            string typeId = TagService.TagConfig.GetTypeId(tag.DataType);
            bool canRead = !string.IsNullOrEmpty(tag.VariableRead);

            var availableFunctions = TagService.TagConfig.GetAvailableFunctions(tag.DataType);
            // Names are compared case-insensitively with the invariant culture, so a FunctionCode
            // of "abc" matches a function named "ABC". Null entries and null names never match,
            // and no match leaves function null.
            var function = availableFunctions.FirstOrDefault(x => x?.Name?.Equals(tag.FunctionCode, StringComparison.InvariantCultureIgnoreCase) is true);
            // When no function matched, null is passed here, and the function code child below
            // gets an empty string.
            var isSwitchableAsInput = TagService.TagConfig.GetIsSwitchableAsInput(function?.EnumValue);

            {
                var address = new Parameter
                {
                    Value = tag.AddressName
                };
                var functionCode = new Parameter
                {
                    Value = function?.EnumValue ?? string.Empty,
                    Id = 1
                };
                // Without a read variable, both Value and IsSwitchableAsInput are null. The
                // parameter then carries only its address and function code children.
                var parameters = new Parameter
                {
                    Value = canRead ? tag.VariableRead : null,
                    IsSwitchableAsInput = canRead ? isSwitchableAsInput : null,
                    ChildrenParameters = ImmutableArray.Create(new BaseParameter[] { address, functionCode }),
                };
                nested.Add(parameters);
            }
            // Bitmasks contribute only their read variables. Each bit takes the tag's
            // function-derived switchable flag rather than a fixed value.
            if (tag.Bitmasks != null)
            {
                foreach (var bitmask in tag.Bitmasks)
                {
                    if (!string.IsNullOrEmpty(bitmask.VariableRead))
                    {
                        nested.Add(new BitParameter { BitNumber = bitmask.Index, Value = bitmask.VariableRead, IsSwitchableAsInput = isSwitchableAsInput });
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
    #endregion
}
