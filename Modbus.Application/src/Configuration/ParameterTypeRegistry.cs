/*
 * Maps type names from text to ParameterDataType, parses value text for each type and holds each
 * type's bounds. A caller looks up the type with TryParseType, parses with TryParseValue, then
 * compares the result against TypeMinMax.
 */
namespace Modbus.Application.Configuration;

internal static class ParameterTypeRegistry
{
    public static readonly Dictionary<string, ParameterDataType> TypeMap = new(StringComparer.InvariantCultureIgnoreCase)
    {
        ["BOOL"] = ParameterDataType.Bool,
        ["BYTE"] = ParameterDataType.Byte,
        ["WORD"] = ParameterDataType.Word
    };

    public static readonly Dictionary<ParameterDataType, Func<string, (bool success, IComparable value)>> TypeParsers = new()
    {
        [ParameterDataType.Bool] = input =>
        {
            // Only the casing that bool.ToString produces, "True" or "False", passes; "true"
            // parses but fails the round-trip comparison.
            if (!bool.TryParse(input, out bool value)) return (false, null);
            return input == value.ToString() ? (true, value) : (false, null);
        },
        [ParameterDataType.Byte] = input =>
        {
            // The round trip rejects text that parses but is not in canonical form, such as "007",
            // "+7" or " 7"; the 255 limit is left to TypeMinMax.
            if (!ulong.TryParse(input, out ulong value)) return (false, null);
            return input == value.ToString() ? (true, value) : (false, null);
        },
        [ParameterDataType.Word] = input =>
        {
            if (!ulong.TryParse(input, out ulong value)) return (false, null);
            return input == value.ToString() ? (true, value) : (false, null);
        }
    };

    public static readonly Dictionary<ParameterDataType, (IComparable min, IComparable max)> TypeMinMax = new()
    {
        [ParameterDataType.Bool] = (false, true),
        [ParameterDataType.Byte] = (0ul, 255ul),
        [ParameterDataType.Word] = (0ul, 65535ul)
    };

    /// <summary>
    /// The name lookup ignores case, so "word" finds Word; null is looked up without throwing and
    /// finds no type.
    /// </summary>
    public static bool TryParseType(string raw, out ParameterDataType type) => TypeMap.TryGetValue(raw ?? string.Empty, out type);

    public static (bool success, IComparable value) TryParseValue(ParameterDataType type, string input) =>
        TypeParsers.TryGetValue(type, out var parser) ? parser(input) : (false, null);
}
