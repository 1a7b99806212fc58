/*
 * Connects ModbusMasterSerial components to the target description and the editor. RegisterTarget
 * parses a component's XML content into the target repository. Create reads channel defaults from
 * that repository into a new ModbusMasterSerial aggregate. ValidateComponent checks its three
 * numeric settings through the validation service, and BuildComponent turns the aggregate into a
 * flat list of id/value parameters. The ParameterId constants tie these steps together, serving
 * both as channel numbers for lookup and as ids in the built output.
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
    /// Контроллер, представляющий компонент ModbusMasterSerial.
    /// </summary>
    internal class ModbusMasterSerialController : MasterControllerBase
    {
        /// <summary>
        /// The same numbers are channel ids for GetChannel in Create, parameter ids for the
        /// validation service and Parameter.Id in the built output, so changing one constant
        /// changes all three lookups at once.
        /// </summary>
        private static class ParameterId
        {
            public const int ProtocolEnable = 0;
            public const int ResponseTimeout = 2;
            public const int RetryCount = 4;
            public const int InterrequestPause = 5;
        }

        public ModbusMasterSerialController(
            IRepository repository,
            ITargetRepository targetRepository,
            ITargetParser targetParser,
            IValidationService validationService,
            ITargetValidationService targetValidationService)
            : base(repository, targetRepository, targetParser, validationService, targetValidationService)
        {
        }

        public override Type ControllerType => typeof(ModbusMasterSerialController);

        /// <summary>
        /// Проверяет корректность компонента ModbusMasterSerial по его идентификатору.
        /// </summary>
        public override bool ValidateComponent(Guid componentId)
        {
            // A missing id and a component of another aggregate type both end here as invalid
            // rather than as an exception, unlike BuildComponent.
            if (Find(componentId) is not ModbusMasterSerial modbusMaster)
            {
                return false;
            }

            // The list is filled before All runs, so all three checks execute even when an earlier
            // one fails; the protocol-enable flag is not validated here.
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
            // The variable holds the new aggregate, not a controller; GetType() hands it this
            // controller's runtime type.
            var controller = new ModbusMasterSerial(componentUid, componentName, componentPath, GetType());
            var targetComponent = _targetRepository.Get(componentUid);

            // IsProtocolEnabled.
            var protocolEnableChannel = _targetRepository.GetChannel(componentUid, ParameterId.ProtocolEnable);
            var protocolEnabledDefaultValue = protocolEnableChannel.DefaultValue;
            // bool.TryParse ignores case and surrounding whitespace, so "true", "TRUE" or " False
            // " parse, while "1", "yes", an empty string or null fail.
            if (bool.TryParse(protocolEnabledDefaultValue, out var isEnableProtocol))
            {
                controller.IsProtocolEnabled = isEnableProtocol;
            }
            else
            {
                // Any unparseable default enables the protocol; for example, a default of "1"
                // yields true, not false.
                controller.IsProtocolEnabled = true;
            }

            // ResponseTimeout.
            var pollTimeoutChannel = _targetRepository.GetChannel(componentUid, ParameterId.ResponseTimeout);
            // Each numeric setting takes whatever GetDefaultValue derives from the parsed
            // component and its channel, with "0" as the last argument, and is stored without
            // validation until ValidateComponent runs.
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
            return controller;
        }

        protected override void RegisterTarget(Guid componentId, TargetComponent? component)
        {
            // A null component or null/empty Content leaves the repository untouched for this id.
            var xml = component?.Content;
            if (!string.IsNullOrEmpty(xml))
            {
                // The null-forgiving operator only silences the nullable warning, since
                // IsNullOrEmpty already ruled out null; the parsed result is registered under
                // componentId, the key Create later uses for Get and GetChannel.
                var tableComponent = _targetParser.ParseComponent(xml!);
                _targetRepository.Register(componentId, tableComponent);
            }
        }

        public override void ValidateTarget(Component component)
        {
        }

        public override BuildedStandardComponent BuildComponent(Guid componentId)
        {
            if (Find(componentId) is not ModbusMasterSerial component)
            {
                // Here a missing or mistyped component is an error; the message is the
                // ComponentNotFound resource formatted with the id.
                throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));
            }

            var parameters = CreateModbusMasterBuildedParameters(component);

            // Children is empty, so the component is built as a leaf carrying only its own
            // parameters.
            return new BuildedStandardComponent
            {
                UniqueId = componentId,
                Properties = parameters,
                Name = component.InstanceName,
                Children = [],
            };
        }

        private System.Collections.Immutable.ImmutableArray<Parameter> CreateModbusMasterBuildedParameters(ModbusMasterSerial aggregate)
        {
            var parameters = new List<Parameter>
            {
                new()
                {
                    // bool.ToString() gives "True" or "False", so ToUpper yields "TRUE" or
                    // "FALSE"; the three numeric values are copied from the aggregate as stored.
                    Id = (int)ParameterId.ProtocolEnable,
                    Value = aggregate.IsProtocolEnabled.ToString().ToUpper(),
                },
                new()
                {
                    Id = (int)ParameterId.ResponseTimeout,
                    Value = aggregate.ResponseTimeout,
                },
                new()
                {
                    Id = (int)ParameterId.RetryCount,
                    Value = aggregate.RetryCount,
                },
                new()
                {
                    Id = (int)ParameterId.InterrequestPause,
                    Value = aggregate.InterrequestPause,
                },
            };

            // Copies the list into an immutable array in the order 0, 2, 4, 5.
            return [.. parameters];
        }
    }
}
