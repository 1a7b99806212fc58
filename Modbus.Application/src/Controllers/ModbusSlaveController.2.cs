/*
 * Validates and builds a slave component from the ModbusSlave aggregate that Find returns for an
 * id. ValidateComponent runs the three numeric settings, two start-address checks and the tag
 * check, then reduces them to a single bool. BuildComponent does not call validation. It throws
 * only when the aggregate is missing, then emits the five settings under the same numbers passed
 * to validation and attaches the built tags as children.
 */
using EditorModule.Messages;
using Modbus.Application.Common.Extensions;
using Modbus.Application.Common.Parsers;
using Modbus.Application.Common.Validation;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.Application.Services.Tags;
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;

using TargetParser;

namespace Modbus.Application.Controllers
{
    internal class ModbusSlaveController : DomainControllerTagBase
    {
        /// <summary>
        /// Channel indexes and built parameter ids; numbering differs from the master controllers,
        /// for example ProtocolEnable is 4 here, not 0.
        /// </summary>
        private static class ParameterId
        {
            public const int SlaveId = 1;
            public const int ByteWordOrder = 2;
            public const int WatchdogTimeout = 3;
            public const int ProtocolEnable = 4;
            public const int ResponseDelayMs = 5;
        }

        /// <summary>
        /// Each controller instance passes its own new TagService to the base.
        /// </summary>
        public ModbusSlaveController(IRepository repository, ITargetRepository targetRepository, ITargetParser targetParser, IValidationService validationService, ITargetValidationService targetValidationService)
            : base(repository, targetRepository, targetParser, validationService, targetValidationService, new TagService())
        {
        }

        public override Type ControllerType => typeof(ModbusSlaveController);

        public override bool ValidateComponent(Guid componentId)
        {
            // A missing or mismatched component is reported as invalid instead of throwing.
            if (Find(componentId) is not ModbusSlave svb)
            {
                return false;
            }

            // Every check, including the tag table, runs so all failures are reported at once;
            // start address is checked for emptiness and for format separately.
            var results = new List<ParameterValidationResult>
            {
                _validationService.Validate(componentId, svb.WatchdogTimeoutMs, ParameterId.WatchdogTimeout),
                _validationService.Validate(componentId, svb.ResponseDelayMs, ParameterId.ResponseDelayMs),
                _validationService.Validate(componentId, svb.SlaveId, ParameterId.SlaveId),
                _validationService.ValidateEmptyOrWhitespace(svb.StartAddress, string.Empty),
                _validationService.ValidateStartAddress(svb.StartAddress, string.Empty),
                ValidateTags(svb)
            };

            // True only when every collected result succeeded; one failure anywhere makes the
            // whole component invalid.
            return results.All(x => x.IsSuccess);
        }

        public override BuildedStandardComponent BuildComponent(Guid componentId)
        {
            // Unlike ValidateComponent, a missing id or an aggregate of another type throws here,
            // because no description can be built without it.
            if (Find(componentId) is not ModbusSlave component)
            {
                throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));
            }

            var parameters = CreateModbusSlaveBuildedParameters(component);
            // Tags become the children of the built component, unlike the masters, which build
            // none.
            var tags = CreateBuildedTags(componentId, component.GetAllTags());

            return new BuildedStandardComponent
            {
                UniqueId = componentId,
                Name = component.InstanceName,
                Properties = parameters,
                Children = tags
            };
        }

        /// <summary>
        /// Parameters come out in the order 4, 1, 5, 2, 3 rather than sorted by id. Byte/word order
        /// is written through ModbusOrdersParser.ToString. When the watchdog is disabled its
        /// timeout is written as "0", so a stored "500" is emitted as "0".
        /// </summary>
        private System.Collections.Immutable.ImmutableArray<Parameter> CreateModbusSlaveBuildedParameters(ModbusSlave aggregate)
        {
            var parameters = new List<Parameter>
            {
                new()
                {
                    // Upper-casing bool.ToString gives "TRUE" or "FALSE".
                    Id = (int)ParameterId.ProtocolEnable,
                    Value = aggregate.IsProtocolEnabled.ToString().ToUpper()
                },
                new()
                {
                    Id = (int)ParameterId.SlaveId,
                    Value = aggregate.SlaveId
                },
                new()
                {
                    Id = (int)ParameterId.ResponseDelayMs,
                    Value = aggregate.ResponseDelayMs
                },
                new()
                {
                    Id = (int)ParameterId.ByteWordOrder,
                    Value = ModbusOrdersParser.ToString(aggregate.ByteWordOrder)
                },
                new()
                {
                    Id = (int)ParameterId.WatchdogTimeout,
                    Value = aggregate.IsWatchdogEnabled ? aggregate.WatchdogTimeoutMs : "0"
                },
            };

            // The collection expression copies the list into an immutable array, keeping list
            // order.
            return [.. parameters];
        }
    }
}
