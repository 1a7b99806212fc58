/*
 * Connects ModbusMasterTcp components to the target description and the editor. RegisterTarget
 * parses the component's XML into the target repository, and Create then reads channel defaults
 * from it into a ModbusMasterTcp aggregate, including a parallel-poll flag. ValidateComponent runs
 * three numeric checks through the validation service. BuildComponent emits five id/value
 * parameters, where the two flags become upper-case boolean text. The ParameterId numbers are
 * shared by channel lookup, validation and output, so they must stay consistent across all three.
 */
using EditorModule.Messages;
using Modbus.Application.Common.Extensions;
using Modbus.Application.Common.Validation;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;

using TargetParser;

namespace Modbus.Application.Controllers
{
    /// <summary>
    /// Контроллер, представляющий компонент ModbusMasterTcp.
    /// </summary>
    internal class ModbusMasterTcpController : MasterControllerBase
    {
        /// <summary>
        /// Ids 0, 2, 4 and 5 are shared with the serial master; UseParallelPoll (6) is the only
        /// addition, and it is read in Create and written in the build output.
        /// </summary>
        private static class ParameterId
        {
            public const int ProtocolEnable = 0;
            public const int ResponseTimeout = 2;
            public const int RetryCount = 4;
            public const int InterrequestPause = 5;
            public const int UseParallelPoll = 6;
        }

        public ModbusMasterTcpController(IRepository repository, ITargetRepository targetRepository, ITargetParser targetParser, IValidationService validationService, ITargetValidationService targetValidationService)
            : base(repository, targetRepository, targetParser, validationService, targetValidationService)
        {
        }

        public override Type ControllerType => typeof(ModbusMasterTcpController);

        /// <summary>
        /// Проверяет корректность компонента ModbusMasterTcp по его идентификатору.
        /// </summary>
        public override bool ValidateComponent(Guid componentId)
        {
            // Returns false both for an unknown id and for an aggregate that is not a
            // ModbusMasterTcp, such as a serial master under the same id.
            if (Find(componentId) is not ModbusMasterTcp modbusMaster)
            {
                return false;
            }

            // All three Validate calls run before the result is checked; neither boolean flag
            // takes part, so UseParallelPoll and ProtocolEnable never make a component invalid.
            var results = new List<ParameterValidationResult>
            {
                _validationService.Validate(componentId, modbusMaster.ResponseTimeout, ParameterId.ResponseTimeout),
                _validationService.Validate(componentId, modbusMaster.InterrequestPause, ParameterId.InterrequestPause),
                _validationService.Validate(componentId, modbusMaster.RetryCount, ParameterId.RetryCount),
            };

            return results.All(x => x.IsSuccess);
        }

        protected override IAggregate Create(Guid componentUid, string componentName, string componentPath)
        {
            // The new aggregate takes this controller's runtime type from GetType().
            var controller = new ModbusMasterTcp(componentUid, componentName, componentPath, GetType());
            var targetComponent = _targetRepository.Get(componentUid);

            // IsProtocolEnabled.
            var protocolEnableChannel = _targetRepository.GetChannel(componentUid, ParameterId.ProtocolEnable);
            var protocolEnabledDefaultValue = protocolEnableChannel.DefaultValue;
            // bool.TryParse is case-insensitive and trims whitespace, so "TRUE" and "false" parse,
            // but "0" or null fail and fall through to the else branch.
            if (bool.TryParse(protocolEnabledDefaultValue, out var isEnableProtocol))
            {
                controller.IsProtocolEnabled = isEnableProtocol;
            }
            else
            {
                controller.IsProtocolEnabled = true;
            }

            // UseParallelPoll.
            var useParallelPollChannel = _targetRepository.GetChannel(componentUid, ParameterId.UseParallelPoll);
            var useParallelPollDefaultValue = useParallelPollChannel.DefaultValue;
            // The same rule as the protocol flag applies: a default of "0" fails to parse and
            // turns parallel polling on rather than off.
            if (bool.TryParse(useParallelPollDefaultValue, out var useParallelPoll))
            {
                controller.UseParallelPoll = useParallelPoll;
            }
            else
            {
                controller.UseParallelPoll = true;
            }

            // ResponseTimeout.
            var pollTimeoutChannel = _targetRepository.GetChannel(componentUid, ParameterId.ResponseTimeout);
            // The numeric defaults come from GetDefaultValue over the parsed target component and
            // the channel, with "0" as the last argument; they are assigned unchecked and
            // validated only in ValidateComponent.
            var pollTimeoutDefaultValue = DomainControllerBase.GetDefaultValue(targetComponent, pollTimeoutChannel, "0");
            controller.ResponseTimeout = pollTimeoutDefaultValue;

            // RetryCount.
            var retryCountChannel = _targetRepository.GetChannel(componentUid, ParameterId.RetryCount);
            var retryCountDefaultValue = DomainControllerBase.GetDefaultValue(targetComponent, retryCountChannel, "0");
            controller.RetryCount = retryCountDefaultValue;

            // InterrequestPause.
            var interrequestPauseChannel = _targetRepository.GetChannel(componentUid, ParameterId.InterrequestPause);
            var interrequestPauseDefaultValue = DomainControllerBase.GetDefaultValue(targetComponent, interrequestPauseChannel, "0");
            controller.InterrequestPause = interrequestPauseDefaultValue;

            // The aggregate is handed back to the caller; nothing here stores it.
            return controller;
        }

        protected override void RegisterTarget(Guid componentId, TargetComponent? component)
        {
            // A null component or null/empty Content skips parsing, so nothing is registered for
            // this id.
            var xml = component?.Content;
            if (!string.IsNullOrEmpty(xml))
            {
                // The XML is parsed and stored under componentId, the key that Create uses for Get
                // and GetChannel.
                var tableComponent = _targetParser.ParseComponent(xml!);
                _targetRepository.Register(componentId, tableComponent);
            }
        }

        public override void ValidateTarget(Component component)
        {
        }

        public override BuildedStandardComponent BuildComponent(Guid componentId)
        {
            if (Find(componentId) is not ModbusMasterTcp component)
            {
                // The lookup failure throws InvalidOperationException with the ComponentNotFound
                // resource formatted with the id, whereas ValidateComponent returns false for the
                // same case.
                throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));
            }

            var parameters = CreateModbusMasterBuildedParameters(component);

            return new BuildedStandardComponent
            {
                UniqueId = componentId,
                Name = component.InstanceName,
                Properties = parameters,
                Children = []
            };
        }

        private System.Collections.Immutable.ImmutableArray<Parameter> CreateModbusMasterBuildedParameters(ModbusMasterTcp aggregate)
        {
            var parameters = new List<Parameter>
            {
                new()
                {
                    // IsProtocolEnabled true becomes "True" and then "TRUE"; UseParallelPoll below
                    // is converted the same way.
                    Id = (int)ParameterId.ProtocolEnable,
                    Value = aggregate.IsProtocolEnabled.ToString().ToUpper()
                },
                new()
                {
                    Id = (int)ParameterId.ResponseTimeout,
                    Value = aggregate.ResponseTimeout
                },
                new()
                {
                    Id = (int)ParameterId.RetryCount,
                    Value = aggregate.RetryCount
                },
                new()
                {
                    Id = (int)ParameterId.InterrequestPause,
                    Value = aggregate.InterrequestPause
                },
                new()
                {
                    Id = (int)ParameterId.UseParallelPoll,
                    Value = aggregate.UseParallelPoll.ToString().ToUpper()
                },
            };

            // The collection spread copies the list into an immutable array, so later changes to
            // the list cannot reach the result.
            return [.. parameters];
        }
    }
}
