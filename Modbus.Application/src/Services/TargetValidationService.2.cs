/*
 * Checks a component's parsed target definition and throws InvalidDataException with a formatted
 * message on the first problem found. ValidateRequiredChannels looks up each required channel id
 * in the first input/output configuration and passes the matching channel's fields to
 * ValidateStringProperty. ValidateNumberProperty does the same job for numeric fields. Both
 * property checks follow one order: an empty optional value passes, and an empty required value
 * throws a message that names the channel only when its id is given. After that the value itself
 * is checked.
 */
using Modbus.Application.Services.Interfaces;
using System.Linq;
using TargetParser;
using Modbus.Application.Properties;
using System.IO;

namespace Modbus.Application.Services
{
    internal class TargetValidationService : ITargetValidationService
    {
        public void ValidateRequiredChannels(Component component, int[] requiredChannelIds)
        {
            // Only the first configuration is inspected; with none, no channel is checked and
            // nothing is thrown.
            var inputOutputConfig = component.InputOutputConfigs.FirstOrDefault();

            if (inputOutputConfig is not null)
            {
                foreach (var channelId in requiredChannelIds)
                {
                    var channelIdString = channelId.ToString();

                    var foundChannels = inputOutputConfig.Channels.Where(obj => obj.Id == channelIdString);

                    var foundChannel = foundChannels.FirstOrDefault();

                    // Exactly one match is required; the following branches use different messages
                    // for no match and for several matches.
                    if (foundChannels.Count() == 1 && foundChannel is not null)
                    {
                        // The channel's mode must be exactly "Q" and its editable flag exactly
                        // "unlinkable", and both fields are required.
                        ValidateStringProperty("mode", foundChannel.Mode, foundChannel.Id, true, "Q");
                        ValidateStringProperty("editable", foundChannel.Editable, foundChannel.Id, true, "unlinkable");
                    }
                    else if (!foundChannels.Any() || foundChannel == null)
                    {
                        throw new InvalidDataException(string.Format(ExceptionMessages.ChannelNotFoundInTarget, channelIdString));
                    }
                    else
                    {
                        throw new InvalidDataException(string.Format(ExceptionMessages.MultipleChannelsFoundInTarget, channelIdString));
                    }
                }
            }
        }

        public void ValidateNumberProperty(string propertyName, string propertyValue, string channelId, uint? minValue = null, uint? maxValue = null, bool requiredProperty = true)
        {
            if (string.IsNullOrEmpty(propertyValue) && !requiredProperty)
            {
                return;
            }
            else if (string.IsNullOrEmpty(propertyValue) && string.IsNullOrEmpty(channelId))
            {
                throw new InvalidDataException(string.Format(ExceptionMessages.ChannelMissingProperty, propertyName));
            }
            else if (string.IsNullOrEmpty(propertyValue))
            {
                throw new InvalidDataException(string.Format(ExceptionMessages.ChannelByIdMissingProperty, channelId, propertyName));
            }

            // The text must parse as an int and lie within the optional bounds, both inclusive; a
            // null bound leaves that side open.
            if (!int.TryParse(propertyValue, out int parsedMinValue) || (minValue != null && parsedMinValue < minValue) || (maxValue != null && parsedMinValue > maxValue))
            {
                throw new InvalidDataException(string.Format(ExceptionMessages.InvalidPropertyForChannel, propertyName, channelId));
            }
        }

        public void ValidateStringProperty(string propertyName, string propertyValue, string channelId = null, bool requiredProperty = true, params string[] checkedValues)
        {
            if (string.IsNullOrEmpty(propertyValue) && !requiredProperty)
            {
                return;
            }
            else if(string.IsNullOrEmpty(propertyValue) && string.IsNullOrEmpty(channelId))
            {
                throw new InvalidDataException(string.Format(ExceptionMessages.ChannelMissingProperty, propertyName));
            }
            else if (string.IsNullOrEmpty(propertyValue))
            {
                throw new InvalidDataException(string.Format(ExceptionMessages.ChannelByIdMissingProperty, channelId, propertyName));
            }

            // With no checkedValues any non-empty value passes; otherwise the match is exact and
            // case-sensitive.
            if(checkedValues.Length > 0 && !checkedValues.Contains(propertyValue))
            {
                throw new InvalidDataException(string.Format(ExceptionMessages.InvalidPropertyForChannel, propertyName, channelId));
            }
        }
    }
}
