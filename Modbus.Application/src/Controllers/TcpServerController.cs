/*
 * Creates, checks and builds a TCP server component, which has settings but no tags. Create seeds
 * a new TcpServer from the target description, reading channels 1, 2 and 3 for port, subnet mask
 * and maximum connections. ValidateComponent checks the same values under those numbers, and
 * BuildComponent emits them under Ids 1, 2 and 3. The subnet mask is stored as produced by
 * FromPrefixOrDotted and passes through FromDottedToPrefix only when building.
 */
using EditorModule.Messages;
using LanguageServerGateway.Contract;
using Modbus.Application.Common.Converters;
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
using TargetParser;

namespace Modbus.Application.Controllers;

/// <summary>
/// Controller upravljajući Modbus TCP Server komponentom.
/// </summary>
/// <param name="repository">Repositorium.</param>
/// <param name="targetParser">Target parser.</param>
/// <param name="validationService">Validation service.</param>
internal class TcpServerController(
    IRepository repository,
    ITargetRepository targetRepository,
    ITargetParser targetParser,
    IValidationService validationService,
    ITargetValidationService targetValidationService) :
    DomainControllerBase(repository, targetRepository, targetParser, validationService, targetValidationService)
{
    #region Abstract

    /// <inheritdoc/>
    public override Type ControllerType => typeof(TcpServerController);

    /// <inheritdoc/>
    protected override IAggregate Create(Guid componentUid, string componentName, string componentPath)
    {
        var result = new TcpServer(componentUid, componentName, componentPath, GetType());

        // Each setting's default is read from the target channel whose number equals the Id that
        // BuildComponent later uses for it: port 1, mask 2, maximum connections 3.
        var component = _targetRepository.Get(componentUid);
        var channel = _targetRepository.GetChannel(componentUid, (int)TcpServerInputId.TcpPort);
        string defaultValue = GetDefaultValue(component, channel, "0");
        result.TcpPort = defaultValue;

        channel = _targetRepository.GetChannel(componentUid, (int)TcpServerInputId.SubnetMask);
        defaultValue = GetDefaultValue(component, channel, "0");
        // The default mask is normalised before it is stored, so the aggregate holds the form that
        // ValidateSubnetMask checks and FromDottedToPrefix converts.
        result.SubnetMask = NetMaskConverter.FromPrefixOrDotted(defaultValue);

        channel = _targetRepository.GetChannel(componentUid, (int)TcpServerInputId.MaxConnections);
        defaultValue = GetDefaultValue(component, channel, "0");
        result.MaxConnections = defaultValue;
        return result;
    }

    /// <inheritdoc/>
    public override bool ValidateComponent(Guid componentId, bool throwException = false)
    {
        ValidateComponentException resultException = new ValidateComponentException
        {
            PluginName = Constants.TcpServerPluginName
        };
        // Only a TcpServer aggregate passes; otherwise throwing mode reports just the not-found
        // error.
        if (Find(componentId) is not TcpServer aggregate)
        {
            if (throwException)
            {
                resultException.AddError(ParameterValidationResult.Fail(string.Format(ExceptionMessages.ComponentNotFound, componentId)));
                throw resultException;
            }
            return false;
        }
        resultException.ComponentName = aggregate.InstanceName;

        // The mask uses its own validator but is still checked under number 2, matching its
        // channel and Id.
        var validateResult = _validationService.ValidateSubnetMask(componentId, aggregate.SubnetMask, (int)TcpServerInputId.SubnetMask, null);
        if (!validateResult.IsSuccess)
        {
            // In throwing mode the failure is collected and the other checks still run; otherwise
            // the first failure returns false.
            if (throwException)
                resultException.AddError(validateResult);
            else
                return false;
        }

        validateResult = _validationService.Validate(componentId, aggregate.TcpPort, (int)TcpServerInputId.TcpPort);
        if (!validateResult.IsSuccess)
        {
            if (throwException)
                resultException.AddError(validateResult);
            else
                return false;
        }

        validateResult = _validationService.Validate(componentId, aggregate.MaxConnections, (int)TcpServerInputId.MaxConnections);
        if (!validateResult.IsSuccess)
        {
            if (throwException)
                resultException.AddError(validateResult);
            else
                return false;
        }

        // Throws only when errors were collected, so a valid server returns true in both modes.
        if (throwException && !resultException.NoErrors)
            throw resultException;

        return true;
    }


    /// <inheritdoc/>
    public override BuildedStandardComponent BuildComponent(Guid componentId)
    {
        // A missing component fails here before validation; ValidateComponent then throws for any
        // invalid setting, so building starts only from valid values.
        if (Find(componentId) is not TcpServer aggregate)
            throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));

        ValidateComponent(componentId, true);

        var buildedParameters = new List<Parameter>()
        {
            new Parameter
            {
                // The stored mask is converted for output, the reverse of the conversion applied
                // in Create.
                Value = NetMaskConverter.FromDottedToPrefix( aggregate.SubnetMask),
                Id = (int)TcpServerInputId.SubnetMask
            },
            new Parameter
            {
                Value = aggregate.TcpPort,
                Id = (int)TcpServerInputId.TcpPort,
            },
            new Parameter
            {
                Value = aggregate.MaxConnections,
                Id = (int)TcpServerInputId.MaxConnections
            },
        };

        // Copied in list order into an array so it can be wrapped as an immutable array of the
        // base parameter type.
        var nativeBuildedParameters = new Parameter[buildedParameters.Count];
        int index = 0;
        foreach (var parameter in buildedParameters)
        {
            nativeBuildedParameters[index] = parameter;
            index++;
        }

        // A server emits only its three parameters and no nested components.
        return new BuildedStandardComponent
        {
            UniqueId = componentId,
            Name = aggregate?.InstanceName ?? string.Empty,
            Parameters = ImmutableArray.Create<BaseParameter>(nativeBuildedParameters),
            Children = ImmutableArray<BuildedNestedComponent>.Empty
        };
    }
    #endregion
}
