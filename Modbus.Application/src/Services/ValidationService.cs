/*
 * Validates text entered for device settings and returns a ParameterValidationResult carrying a
 * message, optional help text and sometimes the parsed value, rather than throwing. Several
 * methods look up the channel that describes the setting through the target repository, use its
 * display name or name as the label in messages, and read its type, limits or size. Validate
 * parses input with the parser registered for the channel type and range-checks it, while the
 * other methods handle plain integers, register and start addresses, subnet masks, and IPv4
 * addresses or hostnames. ValidateEmptyOrWhitespace is the shared first step for most of them.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Modbus.Application.Common.Validation;
using Modbus.Application.Configuration;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;

namespace Modbus.Application.Services;

internal class ValidationService
    : IValidationService
{
    /// <summary>
    /// Inclusive bounds of a 16-bit register address, used by ValidateStartAddress.
    /// </summary>
    public const int MinModbusRegistryAddress = 0;
    public const int MaxModbusRegistryAddress = 65535;
    private readonly ITargetRepository _targetRepository;
    /// <summary>
    /// Values one subnet mask octet may take: zero, one to seven leading one bits, or all eight
    /// bits set.
    /// </summary>
    private readonly int[] _allowedOctet = [0, 0b_1000_0000, 0b_1100_0000, 0b_1110_0000, 0b_1111_0000, 0b_1111_1000, 0b_1111_1100, 0b_1111_1110, 0b_1111_1111];

    public ValidationService(ITargetRepository targetRepository)
    {
        _targetRepository = targetRepository;
    }

    /// <summary>
    /// Returns null when no input id is given, when the repository returns no component, or when
    /// the first input/output configuration has no channel whose Id text equals the input id.
    /// </summary>
    private TargetParser.Channel? GetChannel(Guid componentId, int? inputId)
    {
        if (inputId is null)
        {
            return null;
        }

        var component = _targetRepository.Get(componentId);

        var configuration = component?.InputOutputConfigs.FirstOrDefault();

        return configuration?.Channels
            .FirstOrDefault(c => c.Id == inputId.ToString());
    }
    public ParameterValidationResult Validate(Guid componentId, string input, int? inputId, string? parameterName = null)
    {
        var channel = GetChannel(componentId, inputId);

        // A caller-supplied name wins, then the channel's display name, then its name; with no
        // channel the label stays null and is passed on as an empty string.
        parameterName ??= !string.IsNullOrEmpty(channel?.DisplayName) ? channel.DisplayName : channel?.Name;
        // Check for empty or whitespace
        var emptyCheck = ValidateEmptyOrWhitespace(input, parameterName ?? string.Empty);
        if (!emptyCheck.IsSuccess)
        {
            return emptyCheck;
        }

        // Get the parameter type
        if (!ParameterTypeRegistry.TypeMap.TryGetValue(
                channel?.Type ?? string.Empty,
                out var paramType))
        {
            // The channel type text must be a key of ParameterTypeRegistry.TypeMap; when there is
            // no channel, an empty type name is looked up.
            return (
                ParameterValidationResult.Fail(
                    string.Format(
                        ValidationMessages.InvalidType,
                        channel?.Type,
                        parameterName)));
        }

        // Get the parser
        if (!ParameterTypeRegistry.TypeParsers.TryGetValue(paramType, out var parser))
        {
            // A mapped type that has no registered parser is also rejected.
            return (
                ParameterValidationResult.Fail(
                    string.Format(
                        ValidationMessages.InvalidParser,
                        channel?.Type,
                        parameterName)));
        }

        // Parse the input
        (var success, var value) = parser(input);
        // The parser returns a success flag and a value; either a false flag or a null value
        // counts as a format error.
        if (!success || value is null)
        {
            return (
                ParameterValidationResult.Fail(
                    string.Format(
                        ValidationMessages.InvalidFormat,
                        parameterName)));
        }

        // Parse min/max
        var min = channel?.MinValue;
        // The channel's limits are text and go through the same parser, so the limits and the
        // input are compared as the same parsed type.
        var max = channel?.MaxValue;

        (var minSuccess, var minValue) = parser(min);
        (var maxSuccess, var maxValue) = parser(max);

        // If min/max not specified or not parsable, use defaults
        if (!minSuccess || minValue is null)
        {
            // An absent or unparsable minimum falls back to the type's default from TypeMinMax;
            // the call fails only if the type has no defaults.
            if (ParameterTypeRegistry.TypeMinMax.TryGetValue(paramType, out var defaults))
            {
                minValue = defaults.min;
            }
            else
            {
                return (
                    ParameterValidationResult.Fail(
                        string.Format(
                            ValidationMessages.InvalidMinValue,
                            min,
                            parameterName)));
            }
        }

        if (!maxSuccess || maxValue is null)
        {
            // The maximum uses the same fallback as the minimum.
            if (ParameterTypeRegistry.TypeMinMax.TryGetValue(paramType, out var defaults))
            {
                maxValue = defaults.max;
            }
            else
            {
                return (
                    ParameterValidationResult.Fail(
                        string.Format(
                            ValidationMessages.InvalidMaxValue,
                            max,
                            parameterName)));
            }
        }

        // Range check
        if (value.CompareTo(minValue) < 0 || value.CompareTo(maxValue) > 0)
        {
            // Bounds are inclusive and are compared with the parsed value's CompareTo, not as
            // text.
            return (
                ParameterValidationResult.Fail(
                    string.Format(
                        ValidationMessages.OutOfRange,
                        minValue,
                        maxValue)));
        }
        // The parsed value is returned so the caller does not have to parse it again.
        return ParameterValidationResult.Success(value);
    }

    /// <summary>
    /// Rejects empty input and input containing whitespace, then requires an int within the
    /// inclusive minValue to maxValue range.
    /// </summary>
    public ParameterValidationResult ValidateIntegerValue(string input, int minValue, int maxValue, string label)
    {
        // use default message
        var emptyCheck = ValidateEmptyOrWhitespace(input, label);
        if (!emptyCheck.IsSuccess)
        {
            return emptyCheck;
        }

        // Uses plain integer parsing with no hex prefixes, so "0x10" fails here although
        // ParseAddress accepts it.
        if (!int.TryParse(input, out var value))
        {
            return ParameterValidationResult.Fail(
                string.Format(
                    ValidationMessages.InvalidFormat,
                    label));
        }

        if (value < minValue
            || value > maxValue)
        {
            return ParameterValidationResult.Fail(
                string.Format(
                    ValidationMessages.OutOfRange,
                    minValue,
                    maxValue));
        }
        return ParameterValidationResult.Success(value);
    }

    public ParameterValidationResult ValidateTagAddress(
        string address,
        int? minAddress,
        int? maxAddress,
        string label)
    {
        // Unlike ValidateEmptyOrWhitespace, only empty or whitespace-only text counts as empty
        // here; surrounding spaces are left to the integer parsing in ParseAddress.
        if (string.IsNullOrWhiteSpace(address))
        {
            return ParameterValidationResult.Fail(
                string.Format(
                    ValidationMessages.EmptyInput,
                    label));
        }

        if (!ParseAddress(address, out var parsedAddress))
        {
            return ParameterValidationResult.Fail(
                string.Format(
                    ValidationMessages.InvalidFormat,
                    label));
        }

        // Each bound is optional. With both set, an out-of-range address gets one message naming
        // the whole range; the one-sided messages below apply only when the other bound is null,
        // so min 100 with no max rejects 99 with the low-range message.
        if (minAddress.HasValue
            && maxAddress.HasValue
            && (parsedAddress < minAddress || parsedAddress > maxAddress))
        {
            return ParameterValidationResult.Fail(
                string.Format(
                    TagValidationMessages.InvalidTagRange,
                    minAddress,
                    maxAddress));
        }

        if (minAddress.HasValue && parsedAddress < minAddress)
        {
            return ParameterValidationResult.Fail(
                string.Format(
                    TagValidationMessages.LowTagRange,
                    minAddress));
        }

        if (maxAddress.HasValue && parsedAddress > maxAddress)
        {
            return ParameterValidationResult.Fail(
                string.Format(
                    TagValidationMessages.HighTagRange,
                    maxAddress));
        }

        // This success carries no value, unlike ValidateStartAddress.
        return ParameterValidationResult.Success();
    }

    public ParameterValidationResult ValidateEmptyOrWhitespace(string input, string label)
    {
        if (string.IsNullOrEmpty(input))
        {
            return ParameterValidationResult.Fail(
                string.Format(
                    ValidationMessages.EmptyInput,
                    label));
        }

        // Whitespace anywhere, not only at the ends, makes the input invalid, as in "12 34".
        if (input.Any(char.IsWhiteSpace))
        {
            return ParameterValidationResult.Fail(
                string.Format(
                    ValidationMessages.InvalidFormat,
                    label));
        }
        return ParameterValidationResult.Success();
    }

    /// <summary>
    /// Reads hexadecimal after an "0x" or "16#" prefix (prefixes matched case-sensitively) and
    /// decimal otherwise, so "0x1F" and "16#1F" both give 31. Null or empty text returns false with
    /// address 0.
    /// </summary>
    public static bool ParseAddress(string value, out int address)
    {
        if (string.IsNullOrEmpty(value))
        {
            address = 0;
            return false;
        }

        // The length test keeps a bare prefix out of the hex branch, so "0x" alone is tried as
        // decimal and fails.
        if (value.StartsWith("0x", StringComparison.Ordinal) && value.Length > 2)
        {
            // Hex parsing fills all 32 bits, so "0xFFFFFFFF" yields -1 instead of failing; callers
            // need their own range check.
            return int.TryParse(value[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address);
        }

        if (value.StartsWith("16#", StringComparison.Ordinal) && value.Length > 3)
        {
            return int.TryParse(value[3..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address);
        }

        return int.TryParse(value, out address);
    }
    public ParameterValidationResult ValidateStartAddress(string input, string label)
    {
        // Check for empty or whitespace
        var emptyCheck = ValidateEmptyOrWhitespace(input, label);
        if (!emptyCheck.IsSuccess)
        {
            return emptyCheck;
        }

        // The 0 to 65535 check after parsing also rejects negative results of hex parsing. The
        // failure uses fixed message and help text instead of the label.
        if (!ParseAddress(input, out var startAddress)
            || startAddress < MinModbusRegistryAddress
            || startAddress > MaxModbusRegistryAddress)
        {
            return ParameterValidationResult.Fail(
                TagValidationMessages.InvalidStartAddress,
                TagValidationMessages.InvalidStartAddressHelpText);
        }

        return ParameterValidationResult.Success(startAddress);
    }
    public ParameterValidationResult ValidateSubnetMask(Guid componentId, string input, int? inputId, string? parameterName = null)
    {
        var channel = GetChannel(componentId, inputId);

        parameterName ??= !string.IsNullOrEmpty(channel?.DisplayName) ? channel.DisplayName : channel?.Name;
        // Check for empty or whitespace
        if (string.IsNullOrEmpty(input))
        {
            return ParameterValidationResult.Fail(ValidationMessages.SubnetMaskEmpty);
        }

        if (input.Any(char.IsWhiteSpace))
        {
            return ParameterValidationResult.Fail(
                string.Format(
                    ValidationMessages.InvalidFormat,
                    parameterName),
                ValidationMessages.SubnetMaskInvalid);
        }

        var parts = input.Trim().Split('.');

        if (parts.Length != 4)
        {
            return ParameterValidationResult.Fail(
                string.Format(
                    ValidationMessages.InvalidFormat,
                    parameterName),
                ValidationMessages.SubnetMaskInvalid);
        }
        var octets = new int[4];

        for (var i = 0; i < 4; i++)
        {
            // NumberStyles.None allows digits only, so empty parts, signs, spaces and hex are
            // rejected.
            if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out octets[i]))
            {
                return ParameterValidationResult.Fail(
                    string.Format(
                        ValidationMessages.InvalidFormat,
                        parameterName),
                    ValidationMessages.SubnetMaskInvalid);
            }

            // Each part must fit in a byte: "256" parses but fails here.
            if (octets[i] is < 0 or > 255)
            {
                return ParameterValidationResult.Fail(
                    string.Format(
                        ValidationMessages.InvalidFormat,
                        parameterName),
                    ValidationMessages.SubnetMaskInvalid);
            }
        }

        // 0.0.0.0  →  no mask applied
        if (octets[0] == 0 && octets[1] == 0 && octets[2] == 0 && octets[3] == 0)
        {
            return ParameterValidationResult.Success();
        }

        // 255.255.255.255  →  host mask
        if (octets[0] == 255 && octets[1] == 255 && octets[2] == 255 && octets[3] == 255)
        {
            return ParameterValidationResult.Success();
        }

        // Every octet must be a valid byte-level mask octet
        for (var i = 0; i < 4; i++)
        {
            var o = octets[i];

            if (o == 0 || o == 255)
            {
                continue;
            }

            // An octet such as 253 (11111101) fails because its one bits are not all at the top.
            if (Array.IndexOf(_allowedOctet, o) < 0)
            {
                return ParameterValidationResult.Fail(
                    string.Format(
                        ValidationMessages.InvalidFormat,
                        parameterName),
                    ValidationMessages.SubnetMaskInvalid);
            }
        }

        // Once an octet is not 255, every following octet must be 0
        var zeroStart = Array.FindIndex(octets, v => v != 255);
        if (zeroStart >= 0)
        {
            for (var i = zeroStart + 1; i < 4; i++)
            {
                if (octets[i] != 0)
                {
                    return ParameterValidationResult.Fail(
                        string.Format(
                            ValidationMessages.InvalidFormat,
                            parameterName),
                        ValidationMessages.SubnetMaskInvalid);
                }
            }
        }

        // Combined 32-bit check: inverse must be contiguous (~mask + 1 is power-of-two or 0)
        var combined = ~(((octets[0] << 24) | (octets[1] << 16) | (octets[2] << 8) | octets[3]));

        if ((combined & (combined + 1)) != 0)
        {
            return ParameterValidationResult.Fail(
                string.Format(
                    ValidationMessages.InvalidFormat,
                    parameterName),
                ValidationMessages.SubnetMaskInvalid);
        }

        return ParameterValidationResult.Success();
    }
    public ParameterValidationResult ValidateIpAddress(Guid componentId, string input, int? inputId, string? parameterName = null)
    {
        var channel = GetChannel(componentId, inputId);

        parameterName ??= !string.IsNullOrEmpty(channel?.DisplayName) ? channel.DisplayName : channel?.Name;

        // Add quotes check
        if (input == null
            || input.Length < 2
            || input[0] != '\'' || input[^1] != '\''
            || input.Any(char.IsWhiteSpace))
        {
            // Return failure if quotes are missing or whitespace is present
            return ParameterValidationResult.Fail(
                string.Format(
                    ValidationMessages.InvalidFormat,
                    parameterName));
        }

        // RemoveQuotes characters
        var unquotedInput = input[1..^1];

        // Check for empty or whitespace
        if (string.IsNullOrEmpty(unquotedInput))
        {
            return ParameterValidationResult.Fail(
                ValidationMessages.IpAddressEmpty);
        }

        var parts = unquotedInput.Split('.');

        // Implicit IPv4 validation
        if (IsValidIpv4(unquotedInput, parts))
        {
            return ParameterValidationResult.Success();
        }

        // if it make 4 value but not valid ipv4, return specific error
        if (parts.Length == 4)
        {
            if (parts.All(part => ulong.TryParse(part, out _)))
            {
                return ParameterValidationResult.Fail(
                    ValidationMessages.InvalidIpAddress);
            }
        }

        // validation for hostname
        var parseResult = int.TryParse(channel?.TypeSize, out var typeSize);

        // The hostname length limit comes from the channel's TypeSize; a missing or unparsable
        // size becomes 0, and then every hostname fails.
        if (IsValidHostname(unquotedInput, parts, parseResult ? typeSize : 0))
        {
            return ParameterValidationResult.Success();
        }

        return ParameterValidationResult.Fail(
            string.Format(
                ValidationMessages.InvalidFormat,
                parameterName),
                ValidationMessages.IpAddressInvalidHelpText);
    }
    /// <summary>
    /// IPAddress.TryParse must return an IPv4 address whose text is identical to the input, so
    /// shortened forms like "10.1" fail. A first octet written as "0" is also rejected.
    /// </summary>
    private static bool IsValidIpv4(string address, string[] octets)
    {
        return !(!IPAddress.TryParse(address, out var ip)
            || ip.AddressFamily != AddressFamily.InterNetwork
            || ip.ToString() != address
            || octets.Length != 4
            || octets[0] == "0");
    }
    /// <summary>
    /// The whole name may have at most typeSize - 1
    /// characters, leaving room for a terminating null, and may contain only ASCII letters, digits,
    /// hyphens and dots.
    /// </summary>
    private static bool IsValidHostname(string address, string[] labels, int typeSize)
    {
        var maxAddressLength = typeSize - 1;
        // check the max length is less than or equal to typeSize - 1 (NULL TERMINATED)
        if (maxAddressLength <= 0
            || address.Length > maxAddressLength)
        {
            return false;
        }

        // Individual checks
        if (!address.All(
            c => c is >= 'a' and <= 'z' or >= 'A' and <= 'Z' or >= '0' and <= '9' or '-' or '.'))
        {
                return false;
        }

        // Check any octet has length boundary error (1 ~ min(maxAddressLength,DefaultHostnamePartLength))
        // or invalid hyphen (start or last char is hyphen)
        return !(
            from part in labels
            select new
            {
                part,
                length = part.Length
            }
            into c
            select new
            {
                // Each label needs 1 to min(typeSize - 1, Constants.DefaultHostnamePartLength)
                // characters, so an empty label from ".." or from a trailing dot fails.
                c,
                // check length boundary
                invalidLength = c.length < 1 || c.length > Math.Min(maxAddressLength, Constants.DefaultHostnamePartLength)
            }
            into c
            select new
            {
                // A label may not start or end with a hyphen; the name is valid only when no label
                // fails either test.
                c,
                // check invalid hyphen
                invalidHyphen = c.c.part.StartsWith('-') || c.c.part.EndsWith('-')
            }
            into c
            select c
            into r
            where r.c.invalidLength || r.invalidHyphen
            select r.c.c.part
            ).Any();
    }
}
