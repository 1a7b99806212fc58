/*
 * Translates UART channel settings between stored value names and display text. Each of the five
 * input ids maps to an enum type name. Both lookups first search the parsed internal types for an
 * entry under that type name, then fall back to the built-in table. They return an empty string
 * when neither source matches. GetDisplayNames lists display texts from the built-in table alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using TargetParser;

namespace Modbus.DAL.InputMapping;

internal static class UartChannelConfig
{
    /// <summary>
    /// Enum type names compared with InternalType.TypeName; each key in the table below begins with
    /// one of them.
    /// </summary>
    private static readonly string _bodrateTypeName = "UART_BODRATES";
    private static readonly string _parityTypeName = "UART_PARITIES";
    private static readonly string _stopBitsTypeName = "UART_STOPBITS";
    private static readonly string _dataBitsTypeName = "UART_BITSIZES";
    private static readonly string _transmissionModeTypeName = "UART_PROTOCOLS";
    
    /// <summary>
    /// Built-in fallback rows of (input, value name, display text), searched in declaration order
    /// so the first match wins; GetDisplayNames keeps this order.
    /// </summary>
    private static readonly Tuple<InputId, string, string>[] Dictionary =
    {
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_300", "300"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_600", "600"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_1200", "1200"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_2400", "2400"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_4800", "4800"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_9600", "9600"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_14400", "14400"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_19200", "19200"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_38400", "38400"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_57600", "57600"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_115200", "115200"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_230400", "230400"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_460800", "460800"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_500000", "500000"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_576000", "576000"),
        new (InputId.Baudrate, "UART_BODRATES.BODRATE_921600", "921600"),
        new (InputId.Parity, "UART_PARITIES.PARITY_NONE", "None"),
        new (InputId.Parity, "UART_PARITIES.PARITY_ODD", "Odd"),
        new (InputId.Parity, "UART_PARITIES.PARITY_EVEN", "Even"),
        new (InputId.NumStopBits, "UART_STOPBITS.STOPBIT_ONE", "1"),
        new (InputId.NumStopBits, "UART_STOPBITS.STOPBIT_EINENHALB", "1.5"),
        new (InputId.NumStopBits, "UART_STOPBITS.STOPBIT_TWO", "2"),
        new (InputId.NumDataBits, "UART_BITSIZES.BITSIZE_7", "7"),
        new (InputId.NumDataBits, "UART_BITSIZES.BITSIZE_8", "8"),
        new (InputId.TransmissionMode, "UART_PROTOCOLS.RTU", "RTU"),
        new (InputId.TransmissionMode, "UART_PROTOCOLS.ASCII", "ASCII"),
    };

    /// <summary>
    /// An integer cast to this type that is not one of these members makes GetEnumTypeName throw.
    /// </summary>
    public enum InputId
    {
        Baudrate = 1,
        Parity = 2,
        NumStopBits = 3,
        NumDataBits = 4,
        TransmissionMode = 5,
    }

    /// <summary>
    /// Throws InvalidDataException for any id outside the five members, so both lookups throw for
    /// such an id instead of returning empty.
    /// </summary>
    public static string GetEnumTypeName(InputId id)
        => id switch
        {
            InputId.Baudrate  => _bodrateTypeName,
            InputId.Parity => _parityTypeName,
            InputId.NumStopBits => _stopBitsTypeName,
            InputId.NumDataBits => _dataBitsTypeName,
            InputId.TransmissionMode => _transmissionModeTypeName,
            _ => throw new InvalidDataException()
        };
    
    public static string GetDisplayName(InputId id, string valueName, ImmutableArray<InternalType>? internalTypes)
    {
        var typeName = GetEnumTypeName(id);
        // Parsed types take precedence over the table; with a null array this search is skipped
        // and only the table is used.
        if (internalTypes != null && !string.IsNullOrEmpty(typeName))
        {
            foreach (var type in internalTypes.Value)
            {
                if(type == null) continue;
                if(type.TypeName != typeName) continue;
                if(type.Enums == null) continue;
                // A type with a matching name but a null or empty enum list is skipped, so a later
                // type with the same name can still match.
                if(type.Enums.Value.Length <= 0) continue;
                foreach (var e in type.Enums.Value)
                {
                    // The first entry whose Value equals the stored name wins. For example, a
                    // parsed entry with Value UART_PARITIES.PARITY_ODD returns its own Name, even
                    // if that differs from the table's Odd.
                    if(e.Value == valueName)
                        return e.Name;
                }
            }
        }
        // For example, (Baudrate, UART_BODRATES.BODRATE_9600) yields 9600, while Parity with a
        // baud key finds no row because the input id must match too.
        foreach (var dic in Dictionary)
        {
            if (dic.Item1 == id && dic.Item2 == valueName)
                return dic.Item3;
        }
        return string.Empty;
    }

    /// <summary>
    /// Reverse of GetDisplayName: same search order, but it matches the Name or display text and
    /// returns the value name.
    /// </summary>
    public static string GetValueName(InputId id, string displayName, ImmutableArray<InternalType>? internalTypes)
    {
        var typeName = GetEnumTypeName(id);
        if (internalTypes != null && !string.IsNullOrEmpty(typeName))
        {
            foreach (var type in internalTypes.Value)
            {
                if(type == null) continue;
                if(type.TypeName != typeName) continue;
                if(type.Enums == null) continue;
                if(type.Enums.Value.Length <= 0) continue;
                foreach (var e in type.Enums.Value)
                {
                    if(e.Name == displayName)
                        return e.Value;
                }
            }
        }
        foreach (var dic in Dictionary)
        {
            // For example, (NumStopBits, "1.5") yields UART_STOPBITS.STOPBIT_EINENHALB.
            if (dic.Item1 == id && dic.Item3 == displayName)
                return dic.Item2;
        }
        return string.Empty;
    }
    
    /// <summary>
    /// Reads only the built-in table, not parsed types. For example, Parity gives None, Odd, Even
    /// in that order, and each call builds a new list.
    /// </summary>
    public static IList<string> GetDisplayNames(InputId id)
        => Dictionary.Where(dic => dic.Item1 == id).Select(dic => dic.Item3).ToList();
}
