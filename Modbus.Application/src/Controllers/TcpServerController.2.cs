/*
 * Creates, validates and builds a TCP server component. Create fills a new TcpServer from the
 * defaults of target channels 1, 2 and 3, which become the port, subnet mask and maximum
 * connections, and passes "0" to GetDefaultValue for each. The mask is stored after
 * FromPrefixOrDotted and is turned back into a prefix by FromDottedToPrefix when building. The
 * channel numbers match the parameter Ids used in validation and building.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using EditorModule.Messages;
using Modbus.Application.Common.Converters;
using Modbus.Application.Common.Validation;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using TargetParser;
namespace Modbus.Application.Controllers;
internal class TcpServerController : DomainControllerBase
{
	public override Type ControllerType => typeof(TcpServerController);
	public TcpServerController(IRepository repository, ITargetRepository targetRepository, ITargetParser targetParser, IValidationService validationService, ITargetValidationService targetValidationService)
		: base(repository, targetRepository, targetParser, validationService, targetValidationService)
	{
	}
	protected override IAggregate Create(Guid componentUid, string componentName, string componentPath)
	{
		TcpServer tcpServer = new TcpServer(componentUid, componentName, componentPath, GetType());
		Component component = _targetRepository.Get(componentUid);
		Channel channel = _targetRepository.GetChannel(componentUid, 1u);
		// The same fetched component is reused for each of the three default lookups; only the
		// channel changes.
		string defaultValue = GetDefaultValue(component, channel, "0");
		tcpServer.TcpPort = defaultValue;
		channel = _targetRepository.GetChannel(componentUid, 2u);
		defaultValue = GetDefaultValue(component, channel, "0");
		// Accepts either a prefix length or a dotted mask and stores the converted form.
		string subnetMask = NetMaskConverter.FromPrefixOrDotted(defaultValue);
		tcpServer.SubnetMask = subnetMask;
		channel = _targetRepository.GetChannel(componentUid, 3u);
		defaultValue = GetDefaultValue(component, channel, "0");
		tcpServer.MaxConnections = defaultValue;
		return tcpServer;
	}
	public override bool ValidateComponent(Guid componentId)
	{
		if (!(Find(componentId) is TcpServer tcpServer))
		{
			return false;
		}
		// The checks are built into a list before All runs, so all three execute; the mask is
		// checked by its own method, and the port and connection limit are checked by their
		// channel Ids 1 and 3.
		return new List<ParameterValidationResult>
		{
			_validationService.ValidateSubnetMask(tcpServer.SubnetMask, string.Empty),
			_validationService.Validate(componentId, tcpServer.TcpPort, 1),
			_validationService.Validate(componentId, tcpServer.MaxConnections, 3)
		}.All((ParameterValidationResult e) => e.IsSuccess);
	}
	public override BuildedStandardComponent BuildComponent(Guid componentId)
	{
		// Unlike validation, building a missing or differently typed component is an error.
		if (!(Find(componentId) is TcpServer tcpServer))
		{
			throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));
		}
		return new BuildedStandardComponent
		{
			UniqueId = componentId,
			Name = tcpServer?.InstanceName ?? string.Empty,
			Properties = ImmutableCollectionsMarshal.AsImmutableArray(new List<Parameter>
			{
				new Parameter
				{
					// The stored mask is sent as a prefix length under Id 2.
					Value = NetMaskConverter.FromDottedToPrefix(tcpServer.SubnetMask),
					DefaultValue = null,
					IsSwitchableAsInput = null,
					Children = Array.Empty<Parameter>(),
					IsBitMask = false,
					Id = 2
				},
				new Parameter
				{
					Value = tcpServer.TcpPort,
					DefaultValue = null,
					IsSwitchableAsInput = null,
					Children = Array.Empty<Parameter>(),
					IsBitMask = false,
					Id = 1
				},
				new Parameter
				{
					Value = tcpServer.MaxConnections,
					DefaultValue = null,
					IsSwitchableAsInput = null,
					Children = Array.Empty<Parameter>(),
					IsBitMask = false,
					Id = 3
				}
			}.ToArray()),
			Children = ImmutableCollectionsMarshal.AsImmutableArray(Array.Empty<BuildedNestedComponent>())
		};
	}
}
