/*
 * Declares checks run against a parsed TargetParser component and its property values; all of them
 * return void, so no result comes back through a return value.
 */
using System.Collections.Immutable;
using TargetParser;

namespace Modbus.Application.Services.Interfaces
{
    internal interface ITargetValidationService
    {
        void ValidateRequiredChannels(Component component, int[] requiredChannelIds);
        /// <summary>
        /// Property values arrive as strings even when numeric, and checkedValues, being params,
        /// may be left empty.
        /// </summary>
        void ValidateStringProperty(
            string propertyName,
            string propertyValue,
            string channelId = null,
            bool requiredProperty = true,
            params string[] checkedValues);
        /// <summary>
        /// Bounds are nullable and unsigned, so a negative limit cannot be expressed.
        /// </summary>
        void ValidateNumberProperty(
            string propertyName,
            string propertyValue,
            string channelId,
            uint? minValue = null,
            uint? maxValue = null,
            bool requiredProperty = true);
        void ValidateInternalOrStandartTypeProperty(
            string typeName,
            string channelId,
            string[] standartTypes,
            ImmutableArray<InternalType>? internalTypes = null);
        void ValidateInternalTypeProperty(
            string typeName,
            string channelId,
            string internalPropertyName,
            ImmutableArray<InternalType>? internalTypes);
        void ValidateInternalTypesEnum(
            string typeName,
            ImmutableArray<InternalType>? internalTypes,
            bool onlySpecifiedEnums = false,
            params string[] checkedValues);
    }
}
