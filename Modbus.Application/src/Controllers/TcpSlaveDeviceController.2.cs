/*
 * Turns a stored TCP slave device and its tags into build output, and checks the device's settings
 * first. ValidateComponent and the parameter builder use the same numeric ids for the same fields.
 * BuildComponent emits the device parameters and then one nested component per tag from
 * CreateBuildedTags. Each tag's read parameter carries the tag's address and function as children,
 * and is followed by one extra read parameter for each bitmask that has its own variable.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using EditorModule.Messages;
using Modbus.Application.Common.Parsers;
using Modbus.Application.Common.Validation;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Properties;
using Modbus.Application.Runtime.Configuration.Interfaces;
using Modbus.Application.Services.Interfaces;
using Modbus.Application.Services.Tags;
using Modbus.DAL.Contracts;
using Modbus.DAL.InputMapping;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using TargetParser;
using Component = TargetParser.Component;

namespace Modbus.Application.Controllers;

internal class TcpSlaveDeviceController : DomainControllerTagBase
{
    public TcpSlaveDeviceController(IRepository repository, ITargetRepository targetRepository, ITargetParser targetParser, IValidationService validationService, ITargetValidationService targetValidationService)
        : base(repository, targetRepository, targetParser, validationService, targetValidationService, new DeviceTagService()) { }

    public override Type ControllerType => typeof(TcpSlaveDeviceController);

    /// <summary>
    /// Returns false without running any check when the id does not resolve to a TcpSlaveDevice.
    /// Every list entry is evaluated while the list is built, before All runs, so all checks
    /// execute even when an earlier one fails.
    /// </summary>
    public override bool ValidateComponent(Guid componentId) =>
        Find(componentId) is TcpSlaveDevice tcpSlaveDevice &&
        new List<ParameterValidationResult>
        {
            // Each numeric id here matches the Id the same field gets in
            // CreateTcpSlaveDeviceBuildedParameters. The IP check takes its byte size from channel
            // 3's TypeSize, the same id as IpAddress. When that text is not an integer, the byte
            // size is 0: "4" gives 4, while "abc" gives 0.
            _validationService.Validate(componentId, tcpSlaveDevice.SlaveId, 1),
            _validationService.Validate(componentId, tcpSlaveDevice.PollPeriod, 6),
            _validationService.Validate(componentId, tcpSlaveDevice.Port, 4),
            _validationService.Validate(componentId, tcpSlaveDevice.ResponseTimeout, 10),
            _validationService.Validate(componentId, tcpSlaveDevice.RetryCount, 11),
            _validationService.ValidateIpAddress(tcpSlaveDevice.IpAddress, string.Empty,
                int.TryParse(
                    _targetRepository.GetChannel(componentId, 3).TypeSize, out var byteSize) ? byteSize : 0),
            ValidateTags(tcpSlaveDevice)
        }.All(e => e.IsSuccess);

    public override BuildedStandardComponent BuildComponent(Guid componentId)
    {
        // Throws instead of building a partial component when the id is unknown or belongs to
        // another aggregate type.
        if (Find(componentId) is not TcpSlaveDevice device)
        {
            throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));
        }

        var parameters = CreateTcpSlaveDeviceBuildedParameters(device);
        var tagsResult = CreateBuildedTags(componentId, device.GetAllTags());

        return new BuildedStandardComponent
        {
            UniqueId = componentId,
            Name = device.InstanceName,
            Properties = parameters,
            Children = tagsResult
        };
    }

    /// <summary>
    /// Emits nine parameters in list order, which is not Id order. Boolean flags become the strings
    /// TRUE or FALSE, and the byte/word order is converted through ModbusOrdersParser.ToString.
    /// </summary>
    private ImmutableArray<Parameter> CreateTcpSlaveDeviceBuildedParameters(TcpSlaveDevice device)
    {
        var parameters = new List<Parameter>()
        {
            new Parameter { Value = device.IsPollingEnabled ? "TRUE" : "FALSE", Id = 0 },
            new Parameter { Value = device.SlaveId, Id = 1 },
            new Parameter { Value = device.IpAddress, Id = 3 },
            new Parameter { Value = device.IsMasterSettings ? "TRUE" : "FALSE", Id = 9 },
            new Parameter { Value = device.PollPeriod, Id = 6 },
            new Parameter { Value = device.Port, Id = 4 },
            new Parameter { Value = device.ResponseTimeout, Id = 10 },
            new Parameter { Value = device.RetryCount, Id = 11 },
            new Parameter { Value = ModbusOrdersParser.ToString(device.ByteWordOrder), Id = 7 }
        };

        var parametersResult = new Parameter[parameters.Count];
        var i = 0;

        foreach (var e in parameters)
        {
            parametersResult[i] = e;
            i++;
        }

        // AsImmutableArray wraps the array without copying it, so the array must not be written
        // after this. It is local and untouched afterwards, so the result stays fixed.
        return ImmutableCollectionsMarshal.AsImmutableArray(parametersResult);
    }

    protected override ImmutableArray<BuildedNestedComponent> CreateBuildedTags(Guid componentId, IList<Domain.ValueObjects.Tag> tags)
    {
        var buildedTags = new List<BuildedNestedComponent>();

        foreach (var tag in tags)
        {
            var targetComponentId = GetTargetComponentIdForType(componentId, tag.DataType);
            var hasInput = !string.IsNullOrEmpty(tag.VariableRead);
            // Bitmask parameters require bitmask use switched on, a non-empty list and
            // HasActiveBitmasks, and they do not depend on hasInput.
            var hasInputBitmasks = tag.UsingBitmask && tag.Bitmasks.Any() && tag.HasActiveBitmasks;
            // The function is matched by name against the tag's FunctionCode, ignoring case. When
            // nothing matches, function is null and the function parameter gets an empty string.
            var function = TagService.TagConfig.GetAvailableFunctions(tag.DataType).FirstOrDefault(x =>
                x?.Name?.Equals(tag.FunctionCode, StringComparison.InvariantCultureIgnoreCase) is true);

            var isSwitchableAsInput = false;

            // The switchable flag is looked up only for tags with a read variable, and a null
            // answer counts as false.
            if (hasInput)
            {
                isSwitchableAsInput = TagService.TagConfig.GetIsSwitchableAsInput(function?.EnumValue) ?? false;
            }

            var parameters = new List<Parameter>();
            var addressParameter = new Parameter
            {
                Value = tag.AddressName,
                Id = 0
            };
            var functionParameter = new Parameter
            {
                Value = function?.EnumValue ?? string.Empty,
                Id = 1
            };
            // This parameter is added for every tag. Without a read variable its Value is null,
            // and its Id stays at the default.
            var readParameter = new Parameter
            {
                Value = hasInput ? tag.VariableRead : null,
                IsSwitchableAsInput = isSwitchableAsInput,
                IsBitMask = hasInputBitmasks,
                Children = [addressParameter, functionParameter]
            };

            parameters.Add(readParameter);

            if (hasInputBitmasks)
            {
                foreach (var e in tag.Bitmasks)
                {
                    // Bitmasks without their own read variable are skipped. For example, a tag
                    // with two bitmasks, only one of which has a variable, ends with two
                    // properties: the tag's read parameter and one bitmask read parameter.
                    if (!string.IsNullOrEmpty(e.VariableRead))
                    {
                        // The lookup repeats the parent tag's data type and FunctionCode, and the
                        // address below is the parent's AddressName, so every bitmask entry
                        // carries the tag's own address and function.
                        var bitmaskFunction = TagService.TagConfig.GetAvailableFunctions(tag.DataType).FirstOrDefault(x =>
                            x?.Name?.Equals(tag.FunctionCode, StringComparison.InvariantCultureIgnoreCase)
                            is
                            true);

                        var bitmaskAddressParameter = new Parameter
                        {
                            Value = tag.AddressName,
                            Id = 0
                        };
                        var bitmaskFunctionParameter = new Parameter
                        {
                            Value = bitmaskFunction?.EnumValue ?? string.Empty,
                            IsSwitchableAsInput = false,
                            Id = 1
                        };
                        var bitmaskReadParameter = new Parameter
                        {
                            Value = e.VariableRead,
                            IsSwitchableAsInput = false,
                            Id = 0,
                            Children = [bitmaskAddressParameter, bitmaskFunctionParameter]
                        };

                        parameters.Add(bitmaskReadParameter);
                    }
                }
            }

            var buildedTag = new BuildedNestedComponent
            {
                TargetComponentId = targetComponentId
            };

            var parameterResult = new Parameter[parameters.Count];
            var i = 0;

            foreach (var e in parameters)
            {
                parameterResult[i] = e;
                i++;
            }

            buildedTag.Properties = ImmutableCollectionsMarshal.AsImmutableArray(parameterResult);
            // Tags never get nested children.
            buildedTag.Children = ImmutableArray<BuildedNestedComponent>.Empty;

            buildedTags.Add(buildedTag);
        }

        var result = new BuildedNestedComponent[buildedTags.Count];
        var index = 0;

        foreach (var e in buildedTags)
        {
            result[index] = e;
            index++;
        }

        return result.ToImmutableArray();
    }
}
