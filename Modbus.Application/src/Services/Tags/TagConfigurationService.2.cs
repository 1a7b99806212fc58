/*
 * Holds a table keyed by data type name that gives each type's register size, alignment, optional
 * bitmask map and list of Modbus functions, and answers lookups against it. The constructor fills
 * the table with built-in types. Initialize replaces the contents with entries built from parsed
 * target components. Reset empties the table, so size and alignment lookups throw until Initialize
 * runs again. Byte sizes become 16-bit register counts by rounding up. A separate fixed map, kept
 * by both Initialize and Reset, tells whether a register function code is switchable as input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.Application.Properties;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;

namespace Modbus.Application.Services.Tags;
/// <summary>
/// Default configuration for the Modbus tag system.
/// </summary>
internal class TagConfigurationService : ITagConfigurationService
{
    /// <summary>
    /// Returned by GetAvailableFunctions for unknown types or types without functions, so that
    /// method never returns null; it is a fixed-size array, so Add or Remove on it throws.
    /// </summary>
    private static readonly IList<TagFunction> EmptyFunctionList = Array.Empty<TagFunction>();

    /// <summary>
    /// Keyed by data type name such as "WORD"; Initialize clears and refills it, and Reset clears
    /// it.
    /// </summary>
    private Dictionary<string, TagParam> _tagParameters;
    /// <summary>
    /// Maps a function enum string to whether it is switchable as input; it is built once and no
    /// other method changes it.
    /// </summary>
    private readonly Dictionary<string, bool> _functionToSwitchableInputMap;

    public TagConfigurationService()
    {
        _tagParameters = CreateDefaultTagParams();
        _functionToSwitchableInputMap = CreateSwitchableInputMap();
    }

    /// <summary>
    /// Only the four register function codes are listed, so coil functions such as READ_COIL_STATUS
    /// get null from GetIsSwitchableAsInput.
    /// </summary>
    private Dictionary<string, bool> CreateSwitchableInputMap()
    {
        // Input functions are switchable AS INPUT, output functions are NOT switchable AS INPUT.
        return new Dictionary<string, bool>
        {
            // Input Functions -> Switchable = true
            { "MODBUS_FUNCTION_CODES.READ_HOLDING_REGISTERS", true },
            { "MODBUS_FUNCTION_CODES.READ_INPUT_REGISTERS", true },

            // Output Functions -> Switchable = false
            { "MODBUS_FUNCTION_CODES.WRITE_SINGLE_REGISTER", false },
            { "MODBUS_FUNCTION_CODES.WRITE_MULTIPLE_REGISTERS", false }
        };
    }

    /// <summary>
    /// The sizes are in registers. For example, STRING21 has 21 bytes, which gives (21+1)/2 = 11
    /// registers with alignment 1, and DWORD has 4 bytes, which gives 2 registers aligned to 2.
    /// BOOL and BYTE each take one register, and only BOOL gets the coil functions. No bitmasks are
    /// set, and MaxRegisters stays 0 until Initialize.
    /// </summary>
    private Dictionary<string, TagParam> CreateDefaultTagParams()
    {
        // One list instance is shared by every register type below, so a change to the list
        // through one type shows for all of them.
        var registerFunctions = new List<TagFunction>
        {
            new() { Name = "3 (0x03)", EnumValue = "MODBUS_FUNCTION_CODES.READ_HOLDING_REGISTERS", Description = "READ_HOLDING_REGISTERS" },
            new() { Name = "4 (0x04)", EnumValue = "MODBUS_FUNCTION_CODES.READ_INPUT_REGISTERS", Description = "READ_INPUT_REGISTERS" },
            new() { Name = "6 (0x06)", EnumValue = "MODBUS_FUNCTION_CODES.WRITE_SINGLE_REGISTER", Description = "WRITE_SINGLE_REGISTER" },
            new() { Name = "16 (0x10)", EnumValue = "MODBUS_FUNCTION_CODES.WRITE_MULTIPLE_REGISTERS", Description = "WRITE_MULTIPLE_REGISTERS" }
        };

        var booleanFunctions = new List<TagFunction>
        {
            new() { Name = "1 (0x01)", EnumValue = "MODBUS_FUNCTION_BOOLEAN.READ_COIL_STATUS", Description = "READ_COIL_STATUS" },
            new() { Name = "2 (0x02)", EnumValue = "MODBUS_FUNCTION_BOOLEAN.READ_INPUT_STATUS", Description = "READ_INPUT_STATUS" },
            new() { Name = "5 (0x05)", EnumValue = "MODBUS_FUNCTION_BOOLEAN.FORCE_SINGLE_COIL", Description = "FORCE_SINGLE_COIL" },
            new() { Name = "15 (0x0F)", EnumValue = "MODBUS_FUNCTION_BOOLEAN.FORCE_MULTIPLE_COILS", Description = "FORCE_MULTIPLE_COILS" }
        };

        return new Dictionary<string, TagParam>
        {
            ["BOOL"] = new TagParam
            {
                Size = TypeSizeToRegisterSize(1),
                Alignment = TypeSizeToAlignment(1),
                Functions = booleanFunctions
            },
            ["BYTE"] = new TagParam
            {
                Size = TypeSizeToRegisterSize(1),
                Alignment = TypeSizeToAlignment(1),
                Functions = registerFunctions
            },
            ["WORD"] = new TagParam
            {
                Size = TypeSizeToRegisterSize(2),
                Alignment = TypeSizeToAlignment(2),
                Functions = registerFunctions
            },
            ["DWORD"] = new TagParam
            {
                Size = TypeSizeToRegisterSize(4),
                Alignment = TypeSizeToAlignment(4),
                Functions = registerFunctions
            },
            ["INT"] = new TagParam
            {
                Size = TypeSizeToRegisterSize(4),
                Alignment = TypeSizeToAlignment(4),
                Functions = registerFunctions
            },
            ["DINT"] = new TagParam
            {
                Size = TypeSizeToRegisterSize(4),
                Alignment = TypeSizeToAlignment(4),
                Functions = registerFunctions
            },
            ["REAL"] = new TagParam
            {
                Size = TypeSizeToRegisterSize(4),
                Alignment = TypeSizeToAlignment(4),
                Functions = registerFunctions
            },
            ["STRING21"] = new TagParam
            {
                Size = TypeSizeToRegisterSize(21),
                Alignment = TypeSizeToAlignment(21),
                Functions = registerFunctions
            },
            ["STRING80"] = new TagParam
            {
                Size = TypeSizeToRegisterSize(80),
                Alignment = TypeSizeToAlignment(80),
                Functions = registerFunctions
            },
        };
    }

    /// <summary>
    /// Clears every existing entry, including the built-in types. A default type such as WORD then
    /// exists only if a component carries that name, and otherwise size and alignment lookups for
    /// it throw. A duplicate component name makes Dictionary.Add throw.
    /// </summary>
    public void Initialize(int maxRegisters, List<TargetParser.Component> tagComponents)
    {
        // A zero or negative limit falls back to 65535.
        if (maxRegisters <= 0)
            maxRegisters = 65535;

        MaxRegisters = maxRegisters;
        _tagParameters.Clear();

        foreach (var component in tagComponents.OrderBy(x => x.Name))
        {
            // Only the first channel of the first input/output config is read, and a component
            // without one is skipped and gets no entry.
            var inputOutputConfig = component.InputOutputConfigs.FirstOrDefault();
            var channel = inputOutputConfig?.Channels.FirstOrDefault();
            if (channel != null)
            {
                TagParam param = new();
                // For example, a TypeSize of "4" gives 2 registers with alignment 2. Text that
                // does not parse as an integer falls back to one register with alignment 1.
                if (int.TryParse(channel.TypeSize, out int typeSize))
                {
                    param.Size = TypeSizeToRegisterSize(typeSize);
                    param.Alignment = TypeSizeToAlignment(typeSize);
                }
                else
                {
                    param.Size = 1;
                    param.Alignment = 1;
                }

                param.Bitmask = channel.BitMask?.ToDictionary();
                // Only enums of the internal type named MODBUS_FUNCTION_CODES are used. When none
                // exist, Functions is null, so DefaultFunction returns null and
                // GetAvailableFunctions returns the empty list.
                param.Functions = ExtractInternalTypesEnum(component.InternalTypes, "MODBUS_FUNCTION_CODES");

                _tagParameters.Add(component.Name, param);
            }
        }

        ValidateTagParameters();
    }

    private void ValidateTagParameters()
    {
    }

    /// <summary>
    /// Rounds a byte count up to whole registers: 1→1, 2→1, 3→2, 21→11, 80→40, and 0→0.
    /// </summary>
    public static int TypeSizeToRegisterSize(int value) => (value + 1) / 2;

    /// <summary>
    /// Only a 4-byte size gets alignment 2, and every other size, including 8 or 80, gets 1.
    /// </summary>
    public static int TypeSizeToAlignment(int value) =>
        value switch
        {
            4 => 2,
            2 => 1,
            _ => 1,
        };

    /// <summary>
    /// Returns null rather than an empty list when the type is missing or has no enums.
    /// </summary>
    private List<TagFunction> ExtractInternalTypesEnum(ImmutableArray<TargetParser.InternalType>? intTypes, string typeName)
    {
        var internalType = intTypes?.FirstOrDefault(t => t.TypeName == typeName);
        var enums = internalType?.Enums;
        var result = enums?.Select(e => new TagFunction { Name = e.Name, EnumValue = e.Value, Description = e.Description }).ToList();
        return (result?.Count > 0) ? result : null;
    }

    /// <summary>
    /// Throws InvalidOperationException for any type not in the table, which after Reset means
    /// every type.
    /// </summary>
    public int GetRegisterSize(string type)
    {
        if (!_tagParameters.TryGetValue(type, out var param))
        {
            throw new InvalidOperationException(
                string.Format(ExceptionMessages.UnknownTagDataType, type));
        }

        return param.Size;
    }

    public int GetAlignment(string type)
    {
        if (!_tagParameters.TryGetValue(type, out var param))
        {
            throw new InvalidOperationException(
                string.Format(ExceptionMessages.UnknownTagDataType, type));
        }

        return param.Alignment;
    }


    public string DefaultDataType { get; } = "WORD";

    /// <summary>
    /// Returns the first function with a non-empty Name in list order; for the built-in register
    /// types that is function 3. It returns null for an unknown type or when no function qualifies.
    /// </summary>
    public TagFunction DefaultFunction(string type)
    {
        if (_tagParameters.TryGetValue(type, out var param) && param.Functions != null)
        {
            foreach (var function in param.Functions)
            {
                if (!string.IsNullOrEmpty(function.Name))
                {
                    return function;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the stored list itself, so a caller that changes it changes the configuration.
    /// </summary>
    public IList<TagFunction> GetAvailableFunctions(string type)
    {
        if (_tagParameters.TryGetValue(type, out var param) && param.Functions != null)
        {
            return param.Functions;
        }

        return EmptyFunctionList;
    }

    /// <summary>
    /// Rounds up to the next multiple of alignment. For example, address 5 with alignment 2 gives
    /// (5+1)/2*2 = 6, and 6 stays 6. An alignment of 0 throws DivideByZeroException.
    /// </summary>
    public int AlignAddress(int address, int alignment)
        => (address + (alignment - 1)) / alignment * alignment;

    /// <summary>
    /// Steps by alignment until [current, current+size) overlaps no range, and treats each range
    /// end as exclusive. For example, with occupied (0,4), from 0, size 2 and alignment 2, address
    /// 0 overlaps, address 2 overlaps (2&lt;4), and 4 is returned.
    /// </summary>
    public int FindNextFreeAddress(List<(int start, int end)> occupiedRanges, int fromAddress, int size, int alignment)
    {
        var current = AlignAddress(fromAddress, alignment);

        while (occupiedRanges.Any(r => current < r.end && r.start < (current + size)))
            current += alignment;

        return current;
    }

    /// <summary>
    /// Returns a new list of the current type names in dictionary enumeration order.
    /// </summary>
    public IList<string> GetAvailableDataTypes() => _tagParameters.Keys.ToList();

    /// <summary>
    /// Holds 0 until Initialize and again after Reset.
    /// </summary>
    public int MaxRegisters { get; private set; }

    /// <summary>
    /// Returns null for an unknown type and for a type without a bitmask, which includes all
    /// built-in types.
    /// </summary>
    public IDictionary<string, string> GetBitmask(string type)
    {
        if (!_tagParameters.TryGetValue(type, out var param))
            return null;

        return param.Bitmask;
    }

    public void Reset()
    {
        _tagParameters.Clear();
        MaxRegisters = 0;
    }

    public bool? GetIsSwitchableAsInput(string? functionEnumValue)
    {
        if (string.IsNullOrEmpty(functionEnumValue))
        {
            return null; // No function selected / availability unknown yet
        }

        if (_functionToSwitchableInputMap.TryGetValue(functionEnumValue, out bool isSwitchable))
        {
            return isSwitchable;
        }

        // Function is not in the known map, so switchability is unknown
        return null;
    }
}
