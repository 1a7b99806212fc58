/*
 * Checks and builds a slave device component from its stored TcpSlaveDevice aggregate.
 * ValidateComponent and BuildComponent both look the aggregate up by id with Find; validation
 * reports a missing or differently typed component as false, while building throws. BuildComponent
 * turns the device settings into a fixed set of Parameters keyed by numeric Id, and turns its tags
 * into nested components through CreateBuildedTags. The numbers passed to the validation service
 * match the Ids of the parameters they check, for example 6 for the poll period.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using EditorModule.Messages;
using Modbus.Application.Common.Parsers;
using Modbus.Application.Common.Validation;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.Application.Services.Tags;
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.ValueObjects;
using TargetParser;
namespace Modbus.Application.Controllers;
internal class SerialSlaveDeviceController : DomainControllerTagBase
{
	public override Type ControllerType => typeof(SerialSlaveDeviceController);
	/// <summary>
	/// Hands a new DeviceTagService to the base class along with the shared repositories and
	/// services.
	/// </summary>
	public SerialSlaveDeviceController(IRepository repository, ITargetRepository targetRepository, ITargetParser targetParser, IValidationService validationService, ITargetValidationService targetValidationService)
		: base(repository, targetRepository, targetParser, validationService, targetValidationService, new DeviceTagService())
	{
	}
	public override bool ValidateComponent(Guid componentId)
	{
		// A component that is missing or is not a TcpSlaveDevice counts as invalid rather than
		// raising an error.
		if (!(Find(componentId) is TcpSlaveDevice tcpSlaveDevice))
		{
			return false;
		}
		int result;
		// TypeSize on channel 3 is parsed as an integer and falls back to 0 when it is not
		// numeric, so "4" gives 4 and "abc" gives 0; the result is passed to the IP address check.
		int typeSize = int.TryParse(_targetRepository.GetChannel(componentId, 3u).TypeSize, out result) ? result : 0;
		// The list is filled before All runs, so every check executes even after one fails; the
		// result is true only when all seven succeed.
		return new List<ParameterValidationResult>
		{
			_validationService.Validate(componentId, tcpSlaveDevice.SlaveId, 1),
			_validationService.Validate(componentId, tcpSlaveDevice.PollPeriod, 6),
			_validationService.Validate(componentId, tcpSlaveDevice.Port, 4),
			_validationService.Validate(componentId, tcpSlaveDevice.ResponseTimeout, 10),
			_validationService.Validate(componentId, tcpSlaveDevice.RetryCount, 11),
			_validationService.ValidateIpAddress(tcpSlaveDevice.IpAddress, string.Empty, typeSize),
			ValidateTags(tcpSlaveDevice)
		}.All((ParameterValidationResult e) => e.IsSuccess);
	}
	public override BuildedStandardComponent BuildComponent(Guid componentId)
	{
		if (!(Find(componentId) is TcpSlaveDevice tcpSlaveDevice))
		{
			throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));
		}
		ImmutableArray<Parameter> properties = CreateTcpSlaveDeviceBuildedParameters(tcpSlaveDevice);
		// Every tag of the device becomes one nested child component.
		ImmutableArray<BuildedNestedComponent> children = CreateBuildedTags(componentId, tcpSlaveDevice.GetAllTags());
		return new BuildedStandardComponent
		{
			UniqueId = componentId,
			Name = tcpSlaveDevice.InstanceName,
			Properties = properties,
			Children = children
		};
	}
	/// <summary>
	/// Order in the list is not meaningful; each value is identified by its Id (0 polling flag, 1
	/// slave id, 3 IP, 9 master settings, 6 poll period, 4 port, 10 timeout, 11 retries, 7
	/// byte/word order). Booleans are written as the strings "TRUE" and "FALSE".
	/// </summary>
	private ImmutableArray<Parameter> CreateTcpSlaveDeviceBuildedParameters(TcpSlaveDevice device)
	{
		List<Parameter> list = new List<Parameter>
		{
			new Parameter
			{
				Value = (device.IsPollingEnabled ? "TRUE" : "FALSE"),
				DefaultValue = null,
				IsSwitchableAsInput = null,
				Children = Array.Empty<Parameter>(),
				IsBitMask = false,
				Id = 0
			},
			new Parameter
			{
				Value = device.SlaveId,
				DefaultValue = null,
				IsSwitchableAsInput = null,
				Children = Array.Empty<Parameter>(),
				IsBitMask = false,
				Id = 1
			},
			new Parameter
			{
				Value = device.IpAddress,
				DefaultValue = null,
				IsSwitchableAsInput = null,
				Children = Array.Empty<Parameter>(),
				IsBitMask = false,
				Id = 3
			},
			new Parameter
			{
				Value = (device.IsMasterSettings ? "TRUE" : "FALSE"),
				DefaultValue = null,
				IsSwitchableAsInput = null,
				Children = Array.Empty<Parameter>(),
				IsBitMask = false,
				Id = 9
			},
			new Parameter
			{
				Value = device.PollPeriod,
				DefaultValue = null,
				IsSwitchableAsInput = null,
				Children = Array.Empty<Parameter>(),
				IsBitMask = false,
				Id = 6
			},
			new Parameter
			{
				Value = device.Port,
				DefaultValue = null,
				IsSwitchableAsInput = null,
				Children = Array.Empty<Parameter>(),
				IsBitMask = false,
				Id = 4
			},
			new Parameter
			{
				Value = device.ResponseTimeout,
				DefaultValue = null,
				IsSwitchableAsInput = null,
				Children = Array.Empty<Parameter>(),
				IsBitMask = false,
				Id = 10
			},
			new Parameter
			{
				Value = device.RetryCount,
				DefaultValue = null,
				IsSwitchableAsInput = null,
				Children = Array.Empty<Parameter>(),
				IsBitMask = false,
				Id = 11
			},
			new Parameter
			{
				Value = ModbusOrdersParser.ToString(device.ByteWordOrder),
				DefaultValue = null,
				IsSwitchableAsInput = null,
				Children = Array.Empty<Parameter>(),
				IsBitMask = false,
				Id = 7
			}
		};
		// AsImmutableArray wraps the new array without copying, and nothing else holds that array,
		// so it cannot change afterwards.
		return ImmutableCollectionsMarshal.AsImmutableArray(list.ToArray());
	}
	/// <summary>
	/// Produces one nested component per tag, with no children of its own; its properties hold the
	/// tag's main entry first, then one entry per bitmask that has a read variable.
	/// </summary>
	protected override ImmutableArray<BuildedNestedComponent> CreateBuildedTags(Guid componentId, IList<Tag> tags)
	{
		List<BuildedNestedComponent> list = new List<BuildedNestedComponent>();
		foreach (Tag tag in tags)
		{
			List<Parameter> properties = new List<Parameter>();
			// The target component is chosen by the tag's data type.
			string targetComponentIdForType = GetTargetComponentIdForType(componentId, tag.DataType);
			bool flag = !string.IsNullOrEmpty(tag.VariableRead);
			// The bitmask path needs all three: bitmasks enabled, at least one bitmask present,
			// and at least one active.
			bool flag2 = tag.UsingBitmask && tag.Bitmasks.Any() && tag.HasActiveBitmasks;
			// Finds the function whose Name matches the tag's FunctionCode, ignoring case and
			// skipping null entries; if none matches, the function entry below becomes an empty
			// string.
			TagFunction tagFunction = TagService.TagConfig.GetAvailableFunctions(tag.DataType).FirstOrDefault((TagFunction x) => x?.Name?.Equals(tag.FunctionCode, StringComparison.InvariantCultureIgnoreCase) == true);
			bool? isEnabled = null;
			// Switchability is only looked up when the tag has a read variable, otherwise it stays
			// null.
			if (flag)
			{
				isEnabled = TagService.TagConfig.GetIsSwitchableAsInput(tagFunction?.EnumValue);
			}
			Parameter item = new Parameter
			{
				Value = tag.AddressName,
				DefaultValue = null,
				IsSwitchableAsInput = null,
				Children = Array.Empty<Parameter>(),
				IsBitMask = false,
				Id = 0
			};
			Parameter item2 = new Parameter
			{
				Value = tagFunction?.EnumValue ?? string.Empty,
				DefaultValue = null,
				IsSwitchableAsInput = null,
				Children = Array.Empty<Parameter>(),
				IsBitMask = false,
				Id = 1
			};
			// The address and function code form the children of the tag's main parameter.
			Parameter[] subTags = new Parameter[2] { item, item2 };
			// Value is null when the tag has no read variable, but the entry is still added so
			// every tag yields at least one property.
			properties.Add(new Parameter
			{
				Value = (flag ? tag.VariableRead : null),
				DefaultValue = null,
				IsSwitchableAsInput = isEnabled,
				Children = subTags,
				IsBitMask = flag2,
				Id = 0
			});
			if (flag2)
			{
				foreach (Bitmask bitmask in tag.Bitmasks)
				{
					// Bitmasks without a read variable produce no entry.
					if (string.IsNullOrEmpty(bitmask.VariableRead))
					{
						continue;
					}
					// Repeats the tag-level lookup, so each bitmask entry carries the same
					// function as its tag.
					TagFunction tagFunction2 = TagService.TagConfig.GetAvailableFunctions(tag.DataType).FirstOrDefault((TagFunction x) => x?.Name?.Equals(tag.FunctionCode, StringComparison.InvariantCultureIgnoreCase) == true);
					subTags = new Parameter[2]
					{
						new Parameter
						{
							Value = tag.AddressName,
							DefaultValue = null,
							IsSwitchableAsInput = false,
							Children = Array.Empty<Parameter>(),
							IsBitMask = false,
							Id = 0
						},
						new Parameter
						{
							Value = tagFunction2?.EnumValue ?? string.Empty,
							DefaultValue = null,
							IsSwitchableAsInput = false,
							Children = Array.Empty<Parameter>(),
							IsBitMask = false,
							Id = 1
						}
					};
					// Bitmask entries reuse Id 0 and are never switchable as input or marked as
					// bitmasks themselves.
					properties.Add(new Parameter
					{
						Value = bitmask.VariableRead,
						DefaultValue = null,
						IsSwitchableAsInput = false,
						Children = subTags,
						IsBitMask = false,
						Id = 0
					});
				}
			}
			list.Add(new BuildedNestedComponent
			{
				TargetComponentId = targetComponentIdForType,
				Properties = ImmutableCollectionsMarshal.AsImmutableArray(properties.ToArray()),
				Children = ImmutableCollectionsMarshal.AsImmutableArray(Array.Empty<BuildedNestedComponent>())
			});
		}
		return ImmutableCollectionsMarshal.AsImmutableArray(list.ToArray());
	}
}
