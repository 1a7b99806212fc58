/*
 * Validates text typed into editor fields and returns a ParameterValidationResult instead of
 * throwing. It covers channel parameters checked against the type and limits in the target
 * definition, tag counts and addresses, start addresses, subnet masks, and IP addresses or host
 * names. Most checks begin with ValidateEmptyOrWhitespace, so a value that is empty or holds any
 * whitespace fails before parsing. ParseAddress is shared by the address checks and accepts
 * decimal, "0x" hex and "16#" hex. Successful results carry the parsed value where there is one
 * and null otherwise.
 */
using Modbus.Application.Common.Validation;
using Modbus.Application.Configuration;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Modbus.Application.Services
{
    internal class ValidationService : IValidationService
    {
        private readonly ITargetRepository _targetRepository;
        /// <summary>
        /// These are the octet values of a contiguous mask. ValidateSubnetMask skips 0 and 255
        /// before consulting this list, so only the partial octets are looked up here.
        /// </summary>
        private readonly int[] _allowedOctet = { 0, 128, 192, 224, 240, 248, 252, 254, 255 };

        public ValidationService(ITargetRepository targetRepository)
        {
            _targetRepository = targetRepository;
        }

        /// <summary>
        /// Returns null when no input id is given, when the component is not in the repository, or
        /// when it has no input/output configuration. Otherwise it returns the channel of the first
        /// configuration whose Id equals the id as text, so 5 matches "5".
        /// </summary>
        private TargetParser.Channel GetChannel(Guid componentId, int? inputId)
        {
            if (inputId == null)
            {
                return null;
            }

            var component = _targetRepository.Get(componentId);
            if (component == null)
            {
                return null;
            }

            var inputOutputConfiguration = component.InputOutputConfigs.FirstOrDefault();
            if (inputOutputConfiguration == null)
            {
                return null;
            }

            return inputOutputConfiguration.Channels.FirstOrDefault(c => c.Id == inputId.ToString());
        }

        public ParameterValidationResult Validate(Guid componentId, string input, int? inputId, string parameterName = null)
        {
            TargetParser.Channel channel = GetChannel(componentId, inputId);
            // An explicit parameterName wins; otherwise the channel's DisplayName, then its Name,
            // names the field in messages.
            parameterName ??= !string.IsNullOrEmpty(channel?.DisplayName) ? channel.DisplayName : channel?.Name;

            var emptyOrWhitespaceResult = ValidateEmptyOrWhitespace(input, parameterName ?? string.Empty);
            if (!emptyOrWhitespaceResult.IsSuccess)
            {
                return emptyOrWhitespaceResult;
            }

            // The channel's type string selects the ParameterDataType, which then selects the
            // parser. A missing channel looks up an empty type string.
            if (!ParameterTypeRegistry.TypeMap.TryGetValue(channel?.Type ?? string.Empty, out ParameterDataType dataType))
            {
                return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidType, channel?.Type), null);
            }

            if (!ParameterTypeRegistry.TypeParsers.TryGetValue(dataType, out var parser))
            {
                return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidParser, channel?.Type), null);
            }

            (bool success, IComparable value) = parser(input);
            if (!success || value == null)
            {
                return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidFormat, parameterName), null);
            }

            // The limits come from the channel's MinValue and MaxValue text and are run through
            // the same parser as the input.
            string minValueStr = channel?.MinValue;
            string maxValueStr = channel?.MaxValue;
            (bool minSuccess, IComparable minValue) = parser(minValueStr);
            (bool maxSuccess, IComparable maxValue) = parser(maxValueStr);

            // A missing or unparsable limit falls back to the type's default range from
            // TypeMinMax; validation fails only when the type has no defaults.
            if (!minSuccess || minValue == null)
            {
                if (ParameterTypeRegistry.TypeMinMax.TryGetValue(dataType, out var defaultLimits))
                {
                    minValue = defaultLimits.Min;
                }
                else
                {
                    return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidMinValue, minValueStr), null);
                }
            }

            if (!maxSuccess || maxValue == null)
            {
                if (ParameterTypeRegistry.TypeMinMax.TryGetValue(dataType, out var defaultLimits))
                {
                    maxValue = defaultLimits.Max;
                }
                else
                {
                    return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidMaxValue, maxValueStr), null);
                }
            }

            // Both limits are inclusive: with limits 0 and 100, the values 0 and 100 pass and 101
            // fails.
            if (value.CompareTo(minValue) < 0 || value.CompareTo(maxValue) > 0)
            {
                return ParameterValidationResult.Fail(string.Format(ValidationMessages.OutOfRange, minValue.ToString(), maxValue.ToString()), null);
            }

            return ParameterValidationResult.Success(value);
        }

        public ParameterValidationResult ValidateTagCount(string input, int minValue, int maxValue, string label)
        {
            if (string.IsNullOrEmpty(input))
            {
                return ParameterValidationResult.Fail(string.Format(ValidationMessages.EmptyInput, label), null);
            }

            if (!int.TryParse(input, out int value) || value < minValue || value > maxValue)
            {
                return ParameterValidationResult.Fail(TagValidationMessages.InvalidTagCount, null);
            }

            // Rejects text that parses but is not in plain form, such as "05" or "+5", because 5
            // prints back as "5".
            if (input != value.ToString())
            {
                return ParameterValidationResult.Fail(TagValidationMessages.InvalidTagCount, null);
            }

            return ParameterValidationResult.Success(value);
        }

        public ParameterValidationResult ValidateTagAddress(string address, int? minAddress, int? maxAddress, string label)
        {
            if (string.IsNullOrEmpty(address))
            {
                return ParameterValidationResult.Fail(string.Format(ValidationMessages.EmptyInput, label), null);
            }

            if (!ParseAddress(address, out int value))
            {
                return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidFormat, label), null);
            }

            // With both bounds one range message is used; with only one bound the message names
            // just that side.
            if (minAddress.HasValue && maxAddress.HasValue && (value < minAddress || value > maxAddress))
            {
                return ParameterValidationResult.Fail(string.Format(TagValidationMessages.InvalidTagRange, minAddress, maxAddress), null);
            }
            else if (minAddress.HasValue && value < minAddress)
            {
                return ParameterValidationResult.Fail(string.Format(TagValidationMessages.LowTagRange, minAddress), null);
            }
            else if (maxAddress.HasValue && value > maxAddress)
            {
                return ParameterValidationResult.Fail(string.Format(TagValidationMessages.HighTagRange, maxAddress), null);
            }

            return ParameterValidationResult.Success(null);
        }

        public ParameterValidationResult ValidateEmptyOrWhitespace(string input, string label)
        {
            if (string.IsNullOrEmpty(input))
            {
                return ParameterValidationResult.Fail(string.Format(ValidationMessages.EmptyInput, label), null);
            }

            // Any whitespace character, whether a space, a tab or a line break, makes the value
            // invalid rather than being trimmed.
            if (input.Contains(' ') || input.Any(char.IsWhiteSpace))
            {
                return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidFormat, label), null);
            }

            return ParameterValidationResult.Success(null);
        }

        public static bool ParseAddress(string value, out int address)
        {
            if (string.IsNullOrEmpty(value))
            {
                address = default;
                return false;
            }

            // A "0x" or "16#" prefix followed by at least one character is read as hex with the
            // invariant culture, so "0x1F" and "16#1F" both give 31. Anything else, a bare "0x"
            // included, goes to the plain decimal parse.
            return value.StartsWith("0x", StringComparison.Ordinal) && value.Length > 2
                    ? int.TryParse(value.Substring(2, value.Length - 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address)
                    : value.StartsWith("16#", StringComparison.Ordinal) && value.Length > 3
                        ? int.TryParse(value.Substring(3, value.Length - 3), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address)
                        : int.TryParse(value, out address);
        }

        public ParameterValidationResult ValidateStartAddress(string input, string label)
        {
            var emptyResult = ValidateEmptyOrWhitespace(input, label);
            if (!emptyResult.IsSuccess)
            {
                return emptyResult;
            }

            // Start addresses must fit the 16-bit range 0 to 65535 in any form ParseAddress
            // accepts, so "0xFFFF" passes and "0x10000" fails.
            if (!ParseAddress(input, out int value) || value < 0 || value > 65535)
            {
                return ParameterValidationResult.Fail(TagValidationMessages.InvalidAddress, TagValidationMessages.InvalidStartAddressText);
            }

            return ParameterValidationResult.Success(value);
        }

        public ParameterValidationResult ValidateSubnetMask(string input, string label)
        {
            if (string.IsNullOrEmpty(input))
            {
                return ParameterValidationResult.Fail(ValidationMessages.SubnetMaskEmpty, null);
            }

            if (input.Contains(' ') || input.Any(char.IsWhiteSpace))
            {
                return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidFormat, label), ValidationMessages.SubnetMaskInvalid);
            }

            var parts = input.Trim().Split('.');
            if (parts.Length != 4)
            {
                return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidFormat, label), ValidationMessages.SubnetMaskInvalid);
            }

            var bytes = new int[4];
            for (int i = 0; i < 4; i++)
            {
                // Each of the four parts must be plain digits, because NumberStyles.None forbids
                // signs and spaces, and must be no greater than 255.
                if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidFormat, label), ValidationMessages.SubnetMaskInvalid);
                }
                if (bytes[i] < 0 || bytes[i] > 255)
                {
                    return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidFormat, label), ValidationMessages.SubnetMaskInvalid);
                }
            }

            // All zeros and all ones are accepted at once as the two edge masks.
            if (bytes[0] == 0 && bytes[1] == 0 && bytes[2] == 0 && bytes[3] == 0)
            {
                return ParameterValidationResult.Success(null);
            }

            if (bytes[0] == 255 && bytes[1] == 255 && bytes[2] == 255 && bytes[3] == 255)
            {
                return ParameterValidationResult.Success(null);
            }

            for (int i = 0; i < 4; i++)
            {
                int v = bytes[i];
                if (v == 0 || v == 255)
                {
                    continue;
                }

                if (Array.IndexOf(_allowedOctet, v) < 0)
                {
                    return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidFormat, label), ValidationMessages.SubnetMaskInvalid);
                }
            }

            int firstNon255 = Array.FindIndex(bytes, v => v != 255);
            if (firstNon255 >= 0)
            {
                for (int i = firstNon255 + 1; i < 4; i++)
                {
                    if (bytes[i] != 0)
                    {
                        return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidFormat, label), ValidationMessages.SubnetMaskInvalid);
                    }
                }
            }

            uint subnetMask = (uint)((bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3]);
            uint complement = ~subnetMask + 1;
            if ((complement & (~subnetMask)) != 0)
            {
                return ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidFormat, label), ValidationMessages.SubnetMaskInvalid);
            }

            return ParameterValidationResult.Success(null);
        }

        public ParameterValidationResult ValidateIpAddress(string input, string label, int typesize)
        {
            var emptyResult = ValidateEmptyOrWhitespace(input, label);
            if (!emptyResult.IsSuccess)
            {
                return emptyResult;
            }

            // The input is first tried as a dotted IPv4 address; only if that fails is it tested
            // as a host name.
            bool isValid = true;
            var parts = input.Trim().Split('.');

            if (parts.Length != 4)
            {
                isValid = false;
            }
            else
            {
                var intOctets = new int[4];

                for (int i = 0; i < 4; i++)
                {
                    if ((i == 0 || parts[i].Length > 1) && parts[i].StartsWith('0') ||
                        !int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out intOctets[i]) ||
                        intOctets[i] < 0 || intOctets[i] > 255)
                    {
                        isValid = false;
                        break;
                    }
                }
            }

            if (isValid)
            {
                return ParameterValidationResult.Success(null);
            }

            bool isHostName = true;

            // A host name may hold at most typesize - 1 characters, so typesize 64 allows 63. It
            // may contain only ASCII letters, digits, hyphens and dots.
            if (input.Length > typesize - 1)
            {
                isHostName = false;
            }
            else if (!Regex.IsMatch(input, "^[a-zA-Z0-9-.]*$"))
            {
                isHostName = false;
            }
            else
            {
                bool allPartsAreNumbers = parts.Length == 4;
                // Each dot-separated label is limited to the smaller of typesize - 1 and
                // DefaultHostnamePartLength. A label may not be empty or begin or end with a
                // hyphen, so "plc..local" fails on its empty label.
                int maxPartLength = Math.Min(typesize - 1, Constants.DefaultHostnamePartLength);

                foreach (var part in parts)
                {
                    if (allPartsAreNumbers && !ulong.TryParse(part, out _))
                    {
                        allPartsAreNumbers = false;
                    }

                    if (part.Length < 1 || part.Length > maxPartLength || part.StartsWith('-') || part.EndsWith('-'))
                    {
                        isHostName = false;
                        break;
                    }
                }

                if (allPartsAreNumbers)
                {
                    isHostName = false;
                }
            }

            return !isHostName
                ? ParameterValidationResult.Fail(string.Format(ValidationMessages.InvalidFormat, label), ValidationMessages.IpAddressInvalid)
                : ParameterValidationResult.Success(null);
        }
    }
}
