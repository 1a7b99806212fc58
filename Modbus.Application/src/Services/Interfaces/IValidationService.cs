/*
 * Declares input checks for editor fields, each returning a ParameterValidationResult. There is
 * one general entry point and dedicated checks for emptiness, integer ranges, tag and start
 * addresses, subnet masks and IP addresses.
 */
using System;
using System.Collections.Immutable;
using Modbus.Application.Common.Validation;

namespace Modbus.Application.Services.Interfaces
{
    internal interface IValidationService
    {
        /// <summary>
        /// Validate, ValidateSubnetMask and ValidateIpAddress share one shape: component Guid, raw
        /// text, an optional input ID and an optional parameter name.
        /// </summary>
        ParameterValidationResult Validate(
            Guid componentId,
            string input,
            int? inputId,
            string parameterName = null
            );

        ParameterValidationResult ValidateEmptyOrWhitespace(
            string input,
            string label);
        
        ParameterValidationResult ValidateIntegerValue(
            string input,
            int minValue,
            int maxValue,
            string label);

        /// <summary>
        /// Tag address limits are nullable, unlike the required integer bounds of
        /// ValidateIntegerValue.
        /// </summary>
        ParameterValidationResult ValidateTagAddress(
            string address,
            int? minAddress,
            int? maxAddress,
            string label
            );

        ParameterValidationResult ValidateStartAddress(
            string input,
            string label);
        
        ParameterValidationResult ValidateSubnetMask(
            Guid componentId,
            string input,
            int? inputId,
            string parameterName = null
            );
        
        ParameterValidationResult ValidateIpAddress(
            Guid componentId,
            string input,
            int? inputId,
            string parameterName = null
            );
    }
}
