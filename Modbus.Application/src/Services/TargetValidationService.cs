/*
 * Checks a component's device description and single property values, throwing
 * InvalidDataException with a formatted message at the first problem rather than returning a
 * result. ValidateRequiredChannels finds each required channel in the component's first
 * input/output configuration and passes its mode and editable values to ValidateStringProperty.
 * ValidateNumberProperty applies the same empty-value rules to integer text, with optional
 * inclusive bounds. The internal-type checks look a channel's type up among the component's
 * internal types (enum types) and check the values of such an enum.
 */
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using System.Collections.Immutable;
using TargetParser;

namespace Modbus.Application.Services;

internal class TargetValidationService : ITargetValidationService
{
    public void ValidateRequiredChannels(Component component, int[] requiredChannelIds)
    {
        // Only the first input/output configuration is examined; a component without one passes
        // with no checks at all.
        var inputOutputConfig = component.InputOutputConfigs.FirstOrDefault();

        if (inputOutputConfig is not null)
        {
            // loop over requiredChannelIds
            foreach (var requiredChannelId in requiredChannelIds)
            {
                // find the channel with the channelId
                var stringId = requiredChannelId.ToString();
                // Ids are compared as text, so required id 7 matches a channel whose Id is "7" but
                // not one whose Id is "07".
                var channels = inputOutputConfig.Channels
                    .Where(obj => obj.Id == stringId)
                    .ToArray();

                var channel = channels.FirstOrDefault();

                // Exactly one match is required, and that channel must have mode "Q" and editable
                // "unlinkable", both compared case-sensitively.
                if (channels.Length == 1 && channel is not null)
                {
                    // validate its properties
                    ValidateStringProperty("mode", channel.Mode, channel.Id, true, "Q");
                    ValidateStringProperty("editable", channel.Editable, channel.Id, true, "unlinkable");
                }
                else
                {
                    // throw exception if not exactly one found
                    if (!channels.Any() || channel is null)
                    {
                        // No match gives the not-found message; two or more matches give the
                        // multiple-channels message.
                        throw new InvalidDataException(
                            string.Format(ExceptionMessages.ChannelNotFoundInTarget, stringId));
                    }

                    throw new InvalidDataException(
                        string.Format(ExceptionMessages.MultipleChannelsFoundInTarget, stringId));
                }
            }
        }
    }

    // helper method to validate numeric properties (e.g., min/max values)
    public void ValidateNumberProperty(string propertyName, string propertyValue, string channelId, uint? minValue = null, uint? maxValue = null, bool requiredProperty = true)
    {
        // Checks run in order: an empty optional value passes, an empty required value fails with
        // a message that names the channel only when a channel id is given, and any other value
        // must parse as an int within the inclusive bounds, so "70000" with maxValue 65535 fails.
        if (string.IsNullOrEmpty(propertyValue)
            && !requiredProperty)
        {
            return;
        }

        if (string.IsNullOrEmpty(propertyValue)
            && string.IsNullOrEmpty(channelId))
        {
            throw new InvalidDataException(
                string.Format(ExceptionMessages.ChannelMissingProperty, propertyName));
        }

        if (string.IsNullOrEmpty(propertyValue))
        {
            throw new InvalidDataException(
                string.Format(ExceptionMessages.ChannelByIdMissingProperty, channelId, propertyName));
        }

        if (!int.TryParse(propertyValue, out var propertyIntValue)
            || (minValue.HasValue && propertyIntValue < minValue)
            || (maxValue.HasValue && propertyIntValue > maxValue))
        {
            throw new InvalidDataException(
                string.Format(ExceptionMessages.InvalidPropertyForChannel, propertyName, channelId));
        }
    }

    // helper method to validate string properties (e.g., set values)
    public void ValidateStringProperty(string propertyName, string propertyValue, string? channelId = null, bool requiredProperty = true, params string[] checkedValues)
    {
        if (string.IsNullOrEmpty(propertyValue)
            && !requiredProperty)
        {
            return;
        }

        if (string.IsNullOrEmpty(propertyValue)
            && string.IsNullOrEmpty(channelId))
        {
            throw new InvalidDataException(
                string.Format(ExceptionMessages.ChannelMissingProperty, propertyName));
        }

        if (string.IsNullOrEmpty(propertyValue))
        {
            throw new InvalidDataException(
                string.Format(ExceptionMessages.ChannelByIdMissingProperty, channelId, propertyName));
        }

        // With no checkedValues any non-empty value passes; otherwise it must equal one of them
        // exactly.
        if (checkedValues.Length > 0
            && !checkedValues.Contains(propertyValue))
        {
            throw new InvalidDataException(
                string.Format(ExceptionMessages.InvalidPropertyForChannel, propertyName, channelId));
        }
    }

    public void ValidateInternalOrStandartTypeProperty(string typeName, string channelId, string[] standartTypes, ImmutableArray<InternalType>? internalTypes = null)
    {
        ValidateStringProperty("type", typeName, channelId);

        // A standard type or the name of one of the component's internal types.
        if (!standartTypes.Contains(typeName)
            && internalTypes?.Any(x => x.TypeName == typeName) is not true)
        {
            throw new InvalidDataException(
                string.Format(ExceptionMessages.InvalidPropertyForChannel, "type", channelId));
        }
    }

    public void ValidateInternalTypeProperty(string typeName, string channelId, string internalPropertyName, ImmutableArray<InternalType>? internalTypes)
    {
        // The channel must be of the named internal type, and the component must declare it.
        ValidateStringProperty("type", typeName, channelId, true, internalPropertyName);

        if (internalTypes?.Any(x => x.TypeName == internalPropertyName) is not true)
        {
            throw new InvalidDataException(ExceptionMessages.InternalTypeEnumMissing);
        }
    }

    public void ValidateInternalTypesEnum(string typeName, ImmutableArray<InternalType>? internalTypes, bool onlySpecifiedEnums = false, params string[] checkedValues)
    {
        var types = internalTypes?.Where(x => x.TypeName == typeName).ToArray() ?? [];

        // Exactly one enum type of that name, with values, none of them twice.
        if (types.Length == 0)
        {
            throw new InvalidDataException(ExceptionMessages.InternalTypeEnumMissing);
        }

        if (types.Length > 1)
        {
            throw new InvalidDataException(ExceptionMessages.InternalTypeMultipleEnums);
        }

        var values = types[0].Enums?.Select(x => x.Value).ToArray() ?? [];
        if (values.Length == 0)
        {
            throw new InvalidDataException(ExceptionMessages.InternalTypeEnumWrongValues);
        }

        if (values.Distinct().Count() != values.Length)
        {
            throw new InvalidDataException(ExceptionMessages.InternalTypeMultipleEnumValues);
        }

        // Every checked value must be there; with onlySpecifiedEnums nothing else may be.
        foreach (var checkedValue in checkedValues)
        {
            if (!values.Contains(checkedValue))
            {
                throw new InvalidDataException(
                    string.Format(ExceptionMessages.IternalTypesEnumValueNotFound, typeName, checkedValue));
            }
        }

        if (onlySpecifiedEnums && values.Any(x => !checkedValues.Contains(x)))
        {
            throw new InvalidDataException(ExceptionMessages.InternalTypeEnumWrongValues);
        }
    }
}
