/*
 * Checks and builds a networked slave device held in the repository. ValidateComponent looks the
 * device up and runs each setting through the validation service under a numeric parameter id,
 * then checks every tag address. BuildComponent finds the device and validates it in throwing
 * mode. It then turns the settings into a flat parameter list and each tag into a nested
 * component. Each setting is validated under the same number that becomes its Id when it is built,
 * so an error lines up with the built parameter. The constructor hands the base class a new
 * DeviceTagService and a true flag.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using EditorModule.MessageSystem.Exceptions;
using EditorModule.Messages;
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
using Modbus.Domain.ValueObjects;
using TargetParser;

namespace Modbus.Application.Controllers;

internal class TcpSlaveDeviceController : DomainControllerTagBase
{
    /// <summary>
    /// Each controller instance gets its own new DeviceTagService; all other state lives in the
    /// base class and the injected services.
    /// </summary>
    public TcpSlaveDeviceController(IRepository repository, ITargetRepository targetRepository,
        ITargetParser targetParser, IValidationService validationService,
        ITargetValidationService targetValidationService,
        LanguageServerGateway.Contract.ILanguageServerGateway languageServer)
        : base(repository, targetRepository, targetParser, validationService, targetValidationService,
            new DeviceTagService(), languageServer, true)
    {
    }

    public override Type ControllerType => typeof(TcpSlaveDeviceController);

    /// <inheritdoc/>
    protected override IAggregate Create(Guid componentUid, string componentName, string componentPath)
    {
        var aggregate = new TcpSlaveDevice(componentUid, componentName, componentPath, GetType());

        // Each setting takes the default of the channel whose number it is built under.
        var component = _targetRepository.Get(componentUid);
        aggregate.IsPollingEnabled = !bool.TryParse(GetDefaultValue(component,
            _targetRepository.GetChannel(componentUid, (int)TcpSlaveDeviceInputId.Enable), "True"), out bool isEnabled) || isEnabled;
        aggregate.IsMasterSettings = !bool.TryParse(GetDefaultValue(component,
            _targetRepository.GetChannel(componentUid, (int)TcpSlaveDeviceInputId.UseMaster), "True"), out bool useMaster) || useMaster;
        aggregate.SlaveId = GetDefaultValue(component, _targetRepository.GetChannel(componentUid, (int)TcpSlaveDeviceInputId.SlaveId), "1");
        aggregate.IpAddress = GetDefaultValue(component, _targetRepository.GetChannel(componentUid, (int)TcpSlaveDeviceInputId.IpAddress), string.Empty);
        aggregate.Port = GetDefaultValue(component, _targetRepository.GetChannel(componentUid, (int)TcpSlaveDeviceInputId.Port), "502");
        aggregate.PollPeriod = GetDefaultValue(component, _targetRepository.GetChannel(componentUid, (int)TcpSlaveDeviceInputId.PollPeriod), "0");
        aggregate.ResponseTimeout = GetDefaultValue(component, _targetRepository.GetChannel(componentUid, (int)TcpSlaveDeviceInputId.ResponseTimeout), "0");
        aggregate.RetryCount = GetDefaultValue(component, _targetRepository.GetChannel(componentUid, (int)TcpSlaveDeviceInputId.RetryCount), "0");
        aggregate.ByteWordOrder = ModbusOrdersParser.Parse(GetDefaultValue(component,
            _targetRepository.GetChannel(componentUid, (int)TcpSlaveDeviceInputId.ByteWordOrder), string.Empty));

        return aggregate;
    }

    /// <summary>
    /// Works in two modes. With throwException false it stops at the first failed check and returns
    /// false. With throwException true it keeps going, gathers every failure into one
    /// ValidateComponentException and throws it at the end, so in that mode it never returns false.
    /// Example: a bad port and two bad tag addresses give one exception carrying three errors.
    /// </summary>
    public override bool ValidateComponent(Guid componentId, bool throwException = false)
    {
        // Created up front so errors can be added as the checks run; it is thrown only in throwing
        // mode.
        var exception = new ValidateComponentException { PluginName = Constants.TcpSlaveDevicePluginName };
        // A missing id and a component of another type are both treated as not found.
        if (Find(componentId) is not TcpSlaveDevice tcpSlaveDevice)
        {
            // In throwing mode a missing device is reported at once with a single error, since
            // there is nothing else to check.
            if (throwException)
            {
                exception.AddError(
                    ParameterValidationResult.Fail(
                        string.Format(ExceptionMessages.ComponentNotFound, componentId), parameterId: 135));
                throw exception;
            }
            
            return false;
        }

        // Set before any error is added so the thrown exception names the device.
        exception.ComponentName = tcpSlaveDevice.InstanceName;
        // Each setting is checked under the number used as its Id in
        // CreateTcpSlaveDeviceBuildedParameters: slave id 1, poll period 6, port 4, response
        // timeout 10, retry count 11, IP address 3.
        var validationResult = _validationService.Validate(componentId, tcpSlaveDevice.SlaveId, (int)TcpSlaveDeviceInputId.SlaveId);
        if (!validationResult.IsSuccess)
        {
            // Every check follows the same pattern: in throwing mode the error is collected,
            // otherwise the method returns false at once.
            if (throwException) { exception.AddError(validationResult); } else { return false; }
        }
        
        validationResult = _validationService.Validate(componentId, tcpSlaveDevice.PollPeriod, (int)TcpSlaveDeviceInputId.PollPeriod);
        if (!validationResult.IsSuccess)
        {
            if (throwException) { exception.AddError(validationResult); } else { return false; }
        }
        
        validationResult = _validationService.Validate(componentId, tcpSlaveDevice.Port, (int)TcpSlaveDeviceInputId.Port);
        if (!validationResult.IsSuccess)
        {
            if (throwException) { exception.AddError(validationResult); } else { return false; }
        }
        
        validationResult = _validationService.Validate(componentId, tcpSlaveDevice.ResponseTimeout, (int)TcpSlaveDeviceInputId.ResponseTimeout);
        if (!validationResult.IsSuccess)
        {
            if (throwException) { exception.AddError(validationResult); } else { return false; }
        }
       
        validationResult = _validationService.Validate(componentId, tcpSlaveDevice.RetryCount, (int)TcpSlaveDeviceInputId.RetryCount);
        if (!validationResult.IsSuccess)
        {
            if (throwException) { exception.AddError(validationResult); } else { return false; }
        }
        
        // The IP address goes through its own validator rather than the generic Validate.
        validationResult = _validationService.ValidateIpAddress(componentId, tcpSlaveDevice.IpAddress, (int)TcpSlaveDeviceInputId.IpAddress);
        if (!validationResult.IsSuccess)
        {
            if (throwException) { exception.AddError(validationResult); } else { return false; }
        }

        // Valid addresses are skipped, and each invalid one adds its own error naming the tag's
        // address, so two bad tags give two errors.
        foreach (var tag in tcpSlaveDevice.GetAllTags())
        {
            if(TagService.IsTagAddressValid(tag)) 
                continue;

            if (throwException)
            {
                validationResult = ParameterValidationResult.Fail(
                    string.Format(ValidationMessages.TagAddressInvalid, tag.AddressName), parameterId: 234);
                exception.AddError(validationResult);
            }
            else { return false; }
        }

        // Throws only when something was collected; in non-throwing mode any failure has already
        // returned false.
        if (throwException && !exception.NoErrors) { throw exception; }

        return true;
    }

    /// <summary>
    /// The lookup comes before validation. A missing device therefore raises
    /// InvalidOperationException, while a device with bad settings raises the
    /// ValidateComponentException from ValidateComponent. Only a fully valid device reaches the
    /// build steps.
    /// </summary>
    public override BuildedStandardComponent BuildComponent(Guid componentId)
    {
        if (Find(componentId) is not TcpSlaveDevice device)
        {
            throw new InvalidOperationException(
                string.Format(ExceptionMessages.ComponentNotFound, componentId));
        }

        ValidateComponent(componentId, true);

        // The device's settings become the component's own parameters and each tag becomes a child
        // component.
        var parameters = CreateTcpSlaveDeviceBuildedParameters(device);   
        var children = CreateBuildedTags(device.GetAllTags());
        
        return new BuildedStandardComponent
        {
            UniqueId = componentId,
            Name = device.InstanceName,
            Parameters = parameters,
            Children = children
        };
    }
    
    /// <summary>
    /// Builds one Parameter per setting, with no default and no children. Booleans are written as
    /// the strings TRUE and FALSE, and ByteWordOrder is turned into text by ModbusOrdersParser. The
    /// result keeps the list order (ids 0, 1, 3, 9, 6, 4, 10, 11, 7) and is not sorted by Id.
    /// </summary>
    private ImmutableArray<BaseParameter> CreateTcpSlaveDeviceBuildedParameters(
        TcpSlaveDevice device)
    {
        List<Parameter> parameters = new()
        {
            new()
            {
                Value = device.IsPollingEnabled ? "TRUE" : "FALSE",
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)TcpSlaveDeviceInputId.Enable,
            },
            new()
            {
                Value = device.SlaveId,
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)TcpSlaveDeviceInputId.SlaveId,
            },
            new()
            {
                Value = device.IpAddress,
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)TcpSlaveDeviceInputId.IpAddress,
            },
            new()
            {
                Value = device.IsMasterSettings ? "TRUE" : "FALSE",
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)TcpSlaveDeviceInputId.UseMaster,
            },
            new()
            {
                Value = device.PollPeriod,
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)TcpSlaveDeviceInputId.PollPeriod,
            },
            new()
            {
                Value = device.Port,
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)TcpSlaveDeviceInputId.Port,
            },
            new()
            {
                Value = device.ResponseTimeout,
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)TcpSlaveDeviceInputId.ResponseTimeout,
            },
            new()
            {
                Value = device.RetryCount,
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)TcpSlaveDeviceInputId.RetryCount,
            },
            new()
            {
                Value = ModbusOrdersParser.ToString(device.ByteWordOrder),
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = ImmutableArray<BaseParameter>.Empty,
                Id = (int)TcpSlaveDeviceInputId.ByteWordOrder,
            }
        };
        
        // Copies the list into a BaseParameter array in the same order. AsImmutableArray wraps
        // that array without copying it, so the array must not be written to afterwards.
        var builded = new BaseParameter[parameters.Count];
        int i = 0;
        foreach (var parameter in parameters)
        {
            builded[i] = parameter;
            ++i;
        }

        return ImmutableCollectionsMarshal.AsImmutableArray(builded);
    }
    
    /// <summary>
    /// Turns each tag into a nested component whose TargetComponentId is the type id for the tag's
    /// data type. The first parameter carries the read variable and holds the address and function
    /// as child parameters. One bit parameter follows for each bitmask that has a read variable.
    /// The output order follows the input list.
    /// </summary>
    private ImmutableArray<BuildedNestedComponent> CreateBuildedTags(IList<Tag> tags)
    {
        var buildedTags = new List<BuildedNestedComponent>();
        foreach (var tag in tags)
        {
            var tagParameters = new List<BaseParameter>();
            string tagId = TagService.TagConfig.GetTypeId(tag.DataType);
            bool isVariableRead = !string.IsNullOrEmpty(tag.VariableRead);
            // The tag's FunctionCode is matched case-insensitively against the functions available
            // for its data type. With no match, tagFunction is null and the function parameter's
            // value becomes an empty string.
            var tagFunction = TagService.TagConfig.GetAvailableFunctions(tag.DataType).FirstOrDefault(
                x => x?.Name?.Equals(tag.FunctionCode, StringComparison.InvariantCultureIgnoreCase) == true);
            // Gets null here when no function matched; this one flag is shared by the main
            // parameter and every bit parameter of the tag.
            bool? isSwitchableAsInput = TagService.TagConfig.GetIsSwitchableAsInput(tagFunction?.EnumValue);
            
            var addressParameter = new Parameter
            {
                Value = tag.AddressName,
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = [],
                Id = 0,
            };
            var functionParameter = new Parameter
            {
                Value = tagFunction?.EnumValue ?? string.Empty,
                DefaultValue = null,
                IsSwitchableAsInput = null,
                ChildrenParameters = [],
                Id = 1,
            };
            // A null or empty VariableRead is written as a null value, and IsSwitchableAsInput is
            // then also null. The address and function children are attached either way.
            tagParameters.Add(new Parameter
            {
                Value = isVariableRead? tag.VariableRead : null,
                DefaultValue = null,
                IsSwitchableAsInput = isVariableRead? isSwitchableAsInput : null,
                ChildrenParameters = [addressParameter, functionParameter],
                Id = 0,
            });
         
            // A null Bitmasks list adds no bit parameters.
            if (tag.Bitmasks is not null)
            {
                foreach (var bitmask in tag.Bitmasks)
                {
                    // Bits with no read variable are left out, so bit numbers can have gaps.
                    // Example: bitmasks with indices 0 and 3, where only index 3 has a variable,
                    // give one bit parameter with BitNumber 3.
                    if (string.IsNullOrEmpty(bitmask.VariableRead))
                    {
                        continue;
                    }
                 
                    // Bit parameters take the tag's switchable flag even when the tag itself has
                    // no read variable; BitmaskId is always 0.
                    tagParameters.Add(new BitParameter
                    {
                        Value = bitmask.VariableRead,
                        IsSwitchableAsInput = isSwitchableAsInput,
                        BitNumber = bitmask.Index,
                        BitmaskId = 0
                    });
                }
            }

            // Tags never have children of their own.
            buildedTags.Add(new BuildedNestedComponent()
            {
                TargetComponentId = tagId,
                Parameters = ImmutableCollectionsMarshal.AsImmutableArray(tagParameters.ToArray()),
                Children = ImmutableArray<BuildedNestedComponent>.Empty,
            });
        }

        // The array is wrapped without copying, in the same way as the parameter arrays.
        return ImmutableCollectionsMarshal.AsImmutableArray(buildedTags.ToArray());
    }
}
