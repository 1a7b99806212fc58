/*
 * Holds the per-data-type register size, alignment, bitmask and function list used by allocation
 * and validation, and maps function names to read/write modes. The constructor fills a built-in
 * table. Initialize replaces that table with entries built from parsed device components, and
 * Reset empties it. Both built-in function lists are kept apart from the table and are still used
 * by GetFunctionMode after either call. Size and alignment come from TypeSizeToRegisterSize and
 * TypeSizeToAlignment. Callers pass these to AlignAddress and the free-address searches.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Text.RegularExpressions;

using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces.Tags;

namespace Modbus.Application.Services.Tags;

/// <summary>
/// Tag configuration service implementation.
/// </summary>
internal class TagConfigurationService : ITagConfigurationService
{
    /// <summary>
    /// Default number of registers.
    /// </summary>
    public const int DefaultNumberOfRegisters = 0xFFFF;

    /// <summary>
    /// Function code regex.
    /// </summary>
    private static readonly Regex FunctionCodeRegex = new("\\((?<code>0x[0-9A-Fa-f]+|\\d+)\\)|^(?<code>\\d+)", RegexOptions.Compiled);

    /// <summary>
    /// Tag parameters.
    /// </summary>
    private readonly Dictionary<string, TagParam> _tagParameters;

    /// <summary>
    /// Maps an enum function string to whether it can be switched to input mode.
    /// </summary>
    private readonly Dictionary<string, bool> _functionToSwitchableInputMap;

    /// <summary>
    /// Bool type id.
    /// </summary>
    public const string BoolTypeId = "BOOL";

    /// <summary>
    /// List of functions.
    /// </summary>
    private List<TagFunction> _defaultFunctions = new List<TagFunction>();

    /// <summary>
    /// List of functions for boolean types.
    /// </summary>
    private List<TagFunction> _defaultBoolFunctions = new List<TagFunction>();

    /// <summary>
    /// Create the switchable input map.
    /// </summary>
    private Dictionary<string, bool> CreateSwitchableInputMap()
    {
        return new Dictionary<string, bool>
        {
            { "MODBUS_FUNCTION_CODES.READ_HOLDING_REGISTERS", true },
            { "MODBUS_FUNCTION_CODES.READ_INPUT_REGISTERS", true },
            { "MODBUS_FUNCTION_CODES.WRITE_SINGLE_REGISTER", false },
            { "MODBUS_FUNCTION_CODES.WRITE_MULTIPLE_REGISTERS", false }
        };
    }

    /// <summary>
    /// Create default tag params.
    /// </summary>
    private Dictionary<string, TagParam> CreateDefaultTagParams()
    {
        // Besides returning the table, this method has the side effect of setting both default
        // function lists. Every non-boolean type then shares this same list instance.
        _defaultFunctions = new List<TagFunction>
        {
            new TagFunction
            {
                Name = "3 (0x03)",
                EnumValue = "MODBUS_FUNCTION_CODES.READ_HOLDING_REGISTERS",
                Description = "READ_HOLDING_REGISTERS",
                Mode = FunctionMode.Read
            },
            new TagFunction
            {
                Name = "4 (0x04)",
                EnumValue = "MODBUS_FUNCTION_CODES.READ_INPUT_REGISTERS",
                Description = "READ_INPUT_REGISTERS",
                Mode = FunctionMode.Read
            },
            new TagFunction
            {
                Name = "6 (0x06)",
                EnumValue = "MODBUS_FUNCTION_CODES.WRITE_SINGLE_REGISTER",
                Description = "WRITE_SINGLE_REGISTER",
                Mode = FunctionMode.Write
            },
            new TagFunction
            {
                Name = "16 (0x10)",
                EnumValue = "MODBUS_FUNCTION_CODES.WRITE_MULTIPLE_REGISTERS",
                Description = "WRITE_MULTIPLE_REGISTERS",
                Mode = FunctionMode.Write
            }
        };

        _defaultBoolFunctions = new List<TagFunction>
        {

            new TagFunction
            {
                Name = "1 (0x01)",
                EnumValue = "MODBUS_FUNCTION_BOOLEAN.READ_COIL_STATUS",
                Description = "READ_COIL_STATUS",
                Mode = FunctionMode.Read
            },
            new TagFunction
            {
                Name = "2 (0x02)",
                EnumValue = "MODBUS_FUNCTION_BOOLEAN.READ_INPUT_STATUS",
                Description = "READ_INPUT_STATUS",
                Mode = FunctionMode.Read
            },
            new TagFunction
            {
                Name = "5 (0x05)",
                EnumValue = "MODBUS_FUNCTION_BOOLEAN.FORCE_SINGLE_COIL",
                Description = "FORCE_SINGLE_COIL",
                Mode = FunctionMode.Write
            },

            new TagFunction
            {
                Name = "15 (0x0F)",
                EnumValue = "MODBUS_FUNCTION_BOOLEAN.FORCE_MULTIPLE_COILS",
                Description = "FORCE_MULTIPLE_COILS",
                Mode = FunctionMode.Write
            }
        };

        // The sizes work out as follows: BOOL, BYTE and WORD take 1 register, DWORD, INT, DINT and
        // REAL take 2, STRING21 takes 11 and STRING80 takes 40. Only the 4-sized types get
        // alignment 2. Only BOOL is given an Id here.
        return new Dictionary<string, TagParam>
        {
            [BoolTypeId] = new TagParam { Size = TypeSizeToRegisterSize(1), Alignment = TypeSizeToAlignment(1), Functions = _defaultBoolFunctions, Id = BoolTypeId },
            ["BYTE"] = new TagParam { Size = TypeSizeToRegisterSize(1), Alignment = TypeSizeToAlignment(1), Functions = _defaultFunctions },
            ["WORD"] = new TagParam { Size = TypeSizeToRegisterSize(2), Alignment = TypeSizeToAlignment(2), Functions = _defaultFunctions },
            ["DWORD"] = new TagParam { Size = TypeSizeToRegisterSize(4), Alignment = TypeSizeToAlignment(4), Functions = _defaultFunctions },

            ["INT"] = new TagParam { Size = TypeSizeToRegisterSize(4), Alignment = TypeSizeToAlignment(4), Functions = _defaultFunctions },
            ["DINT"] = new TagParam { Size = TypeSizeToRegisterSize(4), Alignment = TypeSizeToAlignment(4), Functions = _defaultFunctions },
            ["REAL"] = new TagParam { Size = TypeSizeToRegisterSize(4), Alignment = TypeSizeToAlignment(4), Functions = _defaultFunctions },

            ["STRING21"] = new TagParam { Size = TypeSizeToRegisterSize(21), Alignment = TypeSizeToAlignment(21), Functions = _defaultFunctions },
            ["STRING80"] = new TagParam { Size = TypeSizeToRegisterSize(80), Alignment = TypeSizeToAlignment(80), Functions = _defaultFunctions }
        };
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public TagConfigurationService()
    {
        // The table must be built first, because it also fills the default function lists.
        // MaxRegisters stays 0 until Initialize is called.
        _tagParameters = CreateDefaultTagParams();
        _functionToSwitchableInputMap = CreateSwitchableInputMap();
    }

    #region ITagConfigurationService Members

    /// <summary>
    /// Initialize tag configuration.
    /// </summary>
    /// <param name="maxRegisters">Maximum number of registers.</param>
    /// <param name="tagComponents">Tag components.</param>
    public void Initialize(int maxRegisters, List<TargetParser.Component> tagComponents)
    {
        // MaxRegisters should be set up where the number of registers is available.
        // DefaultNumberOfRegisters will be used when the value is not set for the
        // number of registers.
        if (maxRegisters <= 0)
        {
            // A zero or negative value falls back to 0xFFFF registers.
            maxRegisters = DefaultNumberOfRegisters;
        }

        MaxRegisters = maxRegisters;
        // The built-in types, BOOL included, are dropped. Only the component-defined types are
        // available after this call.
        _tagParameters.Clear();

        // Populate tag parameters from the provided tag components.
        // Components are visited in order of Name.
        foreach (TargetParser.Component component in tagComponents.OrderBy(x => x.Name))
        {
            // Only the first channel of the first IO configuration is read. A component with
            // neither is skipped and defines no type.
            TargetParser.Channel? channel = component.InputOutputConfigs.FirstOrDefault()?.Channels.FirstOrDefault();
            if (channel is not null)
            {
                // Create a TagParam for the current component.
                var tagParam = new TagParam();

                // try to set Alignment and Size
                if (int.TryParse(channel.TypeSize, out int value))
                {
                    // Example: a TypeSize of "4" gives Size 2 and Alignment 2.
                    tagParam.Size = TypeSizeToRegisterSize(value);
                    tagParam.Alignment = TypeSizeToAlignment(value);
                }
                else
                {
                    // A TypeSize that is not an integer falls back to one register with no
                    // alignment constraint.
                    tagParam.Size = 1;
                    tagParam.Alignment = 1;
                }

                tagParam.Id = component.Id;

                // Initialize and populate the bitmask dictionary for the tag.
                tagParam.Bitmask = channel.BitMask?.ToDictionary();
                // These functions come only from the internal type named "MODBUS_FUNCTION_CODES".
                // Mode is not set, so it keeps its default value. A null result makes
                // GetAvailableFunctions return the empty list.
                tagParam.Functions = ExtractInternalTypesEnum(component.InternalTypes, "MODBUS_FUNCTION_CODES");

                // Add the initialized TagParam to the dictionary using the tag name as the key.
                _tagParameters.Add(component.Name, tagParam);
            }
        }
    }

    /// <summary>
    /// Converts a TypeSize to number of registers.
    /// </summary>
    /// <param name="value">Register value.</param>
    /// <returns>Number of registers.</returns>
    public static int TypeSizeToRegisterSize(int value)
    {
        // Each register holds two units of TypeSize, rounded up: 1→1, 2→1, 4→2, 21→11, 80→40.
        return (value + 1) / 2;
    }

    /// <summary>
    /// Converts a TypeSize to alignment (2 and 4 cannot be in the one area).
    /// </summary>
    /// <param name="value">Register size.</param>
    /// <returns>Register alignment.</returns>
    public static int TypeSizeToAlignment(int value)
    {
        // Only a size of 4 forces even register addresses. Every other size, 2 included, aligns to
        // 1.
        switch (value)
        {
            case 4: return 2;
            case 2: return 1;
            default:
                return 1;
        }
    }

    /// <summary>
    /// Extract internal types enum.
    /// </summary>
    /// <param name="internalTypes">Internal types.</param>
    /// <param name="typeName">Type name.</param>
    /// <returns>Internal types enum.</returns>
    private List<TagFunction>? ExtractInternalTypesEnum(ImmutableArray<TargetParser.InternalType>? internalTypes, string typeName)
    {
        // The first internal type with a matching TypeName is used. The result is null when there
        // are no internal types, no match, or no enums.
        List<TagFunction>? functions = internalTypes?.FirstOrDefault(t => t.TypeName == typeName)?.Enums?.Select(e => new TagFunction { Name = e.Name, EnumValue = e.Value, Description = e.Description }).ToList();
        // An empty list is turned into null, so callers see only null or a non-empty list.
        return functions?.Count > 0 ? functions : null;
    }

    /// <summary>
    /// Get the register size (number of registers) for a particular tag type.
    /// </summary>
    /// <param name="type">Tag type.</param>
    /// <returns>Register size in bytes.</returns>
    /// <exception cref="InvalidOperationException">Thrown when tag data type is unknown.</exception>
    public int GetRegisterSize(string type)
    {
        // The allocator calls this for every existing point, so one point with an unknown type
        // makes the whole allocation throw.
        if (!_tagParameters.TryGetValue(type, out TagParam? tagParam))
        {
            throw new InvalidOperationException(string.Format(ExceptionMessages.UnknownTagDataType, type));
        }
        return tagParam.Size;
    }

    /// <summary>
    /// Get tag type id.
    /// </summary>
    /// <param name="type">Tag type.</param>
    /// <returns>Tag type id.</returns>
    /// <exception cref="InvalidOperationException">Thrown when tag data type is unknown.</exception>
    public string GetTypeId(string type)
    {
        // BOOL returns its own id even when the table has no BOOL entry, as after Initialize or
        // Reset.
        if (string.CompareOrdinal(type, BoolTypeId) == 0)
        {
            return BoolTypeId;
        }
        if (!_tagParameters.TryGetValue(type, out TagParam? tagParam))
        {
            throw new InvalidOperationException(string.Format(ExceptionMessages.UnknownTagDataType, type));
        }
        // Only BOOL has its Id set in the defaults. After Initialize each Id is the component's
        // Id.
        return tagParam.Id;
    }

    /// <summary>
    /// Get the register alignment for a particular tag type.
    /// </summary>
    /// <param name="type">Tag type.</param>
    /// <returns>Register alignment.</returns>
    /// <exception cref="InvalidOperationException">Thrown when tag data type is unknown.</exception>
    public int GetAlignment(string type)
    {
        if (!_tagParameters.TryGetValue(type, out TagParam? tagParam))
        {
            throw new InvalidOperationException(string.Format(ExceptionMessages.UnknownTagDataType, type));
        }
        return tagParam.Alignment;
    }

    /// <summary>
    /// Gets the default data type.
    /// </summary>
    public string DefaultDataType => "WORD";

    /// <summary>
    /// Gets Default function parameters.
    /// </summary>
    /// <param name="type">Tag type.</param>
    /// <returns>Default function parameters.</returns>
    public TagFunction? DefaultFunction(string type)
    {
        // The list is either the type's stored list or the shared empty array. Unknown types fall
        // into the empty case.
        IList<TagFunction> functions = GetAvailableFunctions(type);
        if (functions.Count != 0)
        {
            // Entries with a null or empty Name are skipped. The result is null when every entry
            // lacks a name.
            return functions.FirstOrDefault(func => !string.IsNullOrEmpty(func.Name));
        }
        return null;
    }

    /// <summary>
    /// Get available functions for tag types.
    /// </summary>
    /// <param name="type">Tag type.</param>
    /// <returns>Function parameters.</returns>
    public IList<TagFunction> GetAvailableFunctions(string type)
    {
        // The stored list itself is returned, not a copy. The fallback is a fixed-size array, so
        // adding to it throws.
        return _tagParameters.TryGetValue(type, out TagParam? value) && value.Functions != null ? value.Functions : EmptyFunctionList;
    }

    /// <summary>
    /// Empty function list.
    /// </summary>
    private static readonly IList<TagFunction> EmptyFunctionList = Array.Empty<TagFunction>();

    /// <summary>
    /// Get the address rounded up to the alignment
    /// </summary>
    /// <param name="address">Tag address.</param>
    /// <param name="alignment">Tag alignment.</param>
    /// <returns>Allowed address.</returns>
    public int AlignAddress(int address, int alignment)
    {
        // Rounds up to the next multiple. Example: address 5 with alignment 2 gives (5+1)/2*2 = 6,
        // and 4 stays 4. The alignment must not be 0.
        return ((address + (alignment - 1)) / alignment) * alignment;
    }

    /// <summary>
    /// Find the address where the new address range is available.
    /// </summary>
    /// <param name="occupiedRanges">Occupied address ranges.</param>
    /// <param name="fromAddress">Starting address.</param>
    /// <param name="size">Number of registers to allocate.</param>
    /// <param name="alignment">Address alignment size.</param>
    /// <returns>Aligned free address</returns>
    public int FindNextFreeAddress(List<(int start, int size)> occupiedRanges, int fromAddress, int size, int alignment)
    {
        // Ranges here are half-open (start, size), unlike the inclusive ranges in the allocator.
        int current = AlignAddress(fromAddress, alignment);

        while (true)
        {
            bool overlap = occupiedRanges.Any(r =>
                current < r.start + r.size &&
                r.start < current + size);

            if (!overlap)
            {
                return current;
            }

            // The search moves by one alignment step, not past the conflicting range. Example:
            // with (2,2) occupied, asking from 1 for size 2 at alignment 2 tries 2 (overlap), then
            // 4, which is returned.
            current += alignment;
        }
    }

    /// <summary>
    /// Get all available tag data types.
    /// </summary>
    /// <returns>List of data type strings (e.g., BYTE, WORD, INT, etc.).</returns>
    public IList<string> GetAvailableDataTypes()
    {
        // A new list is returned, so changing it does not affect the table.
        return _tagParameters.Keys.ToList();
    }

    /// <summary>
    /// Get or set the maximum number of registers.
    /// </summary>
    public int MaxRegisters { get; private set; }

    /// <summary>
    /// Get bitmask configuration for a tag type.
    /// </summary>
    /// <param name="type">Tag type.</param>
    /// <returns>Dictionary of bit names to descriptions, or null if tag type doesn't support bitmasks.</returns>
    public IDictionary<string, string>? GetBitmask(string type)
    {
        // Null both for unknown types and for types without a bitmask. The allocator relies on
        // this to set CanUseBitmasks.
        return _tagParameters.TryGetValue(type, out TagParam? tagParam) ? tagParam.Bitmask : null;
    }

    /// <summary>
    /// Reset the tag configuration.
    /// </summary>
    public void Reset()
    {
        // After this, every size and alignment lookup throws until Initialize runs again. The
        // function lists and the switchable map are kept.
        _tagParameters.Clear();
        MaxRegisters = 0;
    }

    /// <summary>
    /// Check whether a function with the given enum value can be switched to input mode.
    /// </summary>
    /// <param name="functionEnumValue">The enum value of the function (e.g., "MODBUS_FUNCTION_CODES.READ_HOLDING_REGISTERS").</param>
    /// <returns>True when the function can be switched as input, false when it cannot, or null when the function is not recognized.</returns>
    public bool? GetIsSwitchableAsInput(string functionEnumValue)
    {
        if (string.IsNullOrEmpty(functionEnumValue))
            return null;

        if (_functionToSwitchableInputMap.TryGetValue(functionEnumValue, out bool isSwitchable))
            return isSwitchable;

        return null;
    }

    /// <summary>
    /// Get IO mode from the default function definitions.
    /// </summary>
    /// <param name="functionName">Function name or code.</param>
    /// <returns>Function mode, or null when the function is not recognized.</returns>
    public FunctionMode? GetFunctionMode(string functionName)
    {
        // Only the built-in register codes are searched, then the boolean ones. The first match
        // wins.
        if (string.IsNullOrEmpty(functionName))
        {
            return null;
        }

        foreach (TagFunction function in _defaultFunctions)
        {
            if (AreFunctionNamesEqual(function.Name, functionName))
            {
                return function.Mode;
            }
        }

        foreach (TagFunction function in _defaultBoolFunctions)
        {
            if (AreFunctionNamesEqual(function.Name, functionName))
            {
                return function.Mode;
            }
        }

        return null;
    }

    /// <summary>
    /// Compare function names exactly or by function code.
    /// </summary>
    /// <param name="left">Left function name.</param>
    /// <param name="right">Right function name.</param>
    /// <returns>True when names are equal.</returns>
    private static bool AreFunctionNamesEqual(string left, string right)
    {
        // Ordinal equality also covers the case where both values are null.
        if (string.Equals(left, right, StringComparison.Ordinal))
        {
            return true;
        }

        if (string.IsNullOrEmpty(left) || string.IsNullOrEmpty(right))
        {
            return false;
        }

        // Names match when they carry the same numeric code. Example: "16", "(0x10)" and "16
        // (0x10)" all parse to 16.
        return TryParseFunctionCode(left, out int leftCode)
               && TryParseFunctionCode(right, out int rightCode)
               && leftCode == rightCode;
    }

    /// <summary>
    /// Parse function code from strings like "3 (0x03)" or "003".
    /// </summary>
    /// <param name="value">Function value.</param>
    /// <param name="code">Parsed code.</param>
    /// <returns>True when code was parsed.</returns>
    private static bool TryParseFunctionCode(string value, out int code)
    {
        code = default;
        Match match = FunctionCodeRegex.Match(value);

        if (!match.Success)
        {
            return false;
        }

        string codeValue = match.Groups["code"].Value;
        // The hex branch skips the "0x" prefix. NumberStyles.None allows no sign or whitespace,
        // and a value too large for int gives false.
        return codeValue.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? int.TryParse(codeValue.AsSpan(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)
            : int.TryParse(codeValue, NumberStyles.None, CultureInfo.InvariantCulture, out code);
    }
    #endregion
}
