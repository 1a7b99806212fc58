/*
 * Translates serial-link settings between the value names stored in device files and the names
 * shown to the user, for baud rate, parity, stop bits, data bits and transmission mode. Each
 * setting kind has an enum type name. A lookup first searches the component's internal types for
 * an enum type with that name, then falls back to the built-in table. GetDisplayName and
 * GetValueName search the same data in opposite directions, and GetDisplayNames lists the built-in
 * choices for one setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using TargetParser;

namespace Modbus.DAL.InputMapping
{
    /// <summary>
    /// Mapping is assigning the each written value for display name
    /// </summary>
    internal static class UartDeviceInputId
    {
        /// <summary>
        /// Kinds of serial setting. Values start at 1, so default(InputId), which is 0, has no type
        /// name and GetEnumTypeName throws for it.
        /// </summary>
        public enum InputId 
        { 
            Baudrate = 1, 
            Parity = 2, 
            NumStopBits = 3, 
            NumDataBits = 4,
            TransmissionMode = 5
        }

        /// <summary>
        /// Type names searched for among the internal types; each one equals the part before the
        /// dot in its setting's value names in Dictionary.
        /// </summary>
        private static readonly string BodrateTypeName = "UART_BODRATES";
        private static readonly string ParityTypeName = "UART_PARITIES";
        private static readonly string StopBitsTypeName = "UART_STOPBITS";
        private static readonly string DataBitsTypeName = "UART_BITSIZES";
        private static readonly string TransmissionModeTypeName = "UART_PROTOCOLS";

        /// <summary>
        /// Built-in fallback rows of (setting, stored value name, display name). Searches return
        /// the first matching row, so row order decides duplicates, and GetDisplayNames returns
        /// choices in this order.
        /// </summary>
        private static readonly Tuple<InputId, string, string>[] Dictionary =
        {
                // Accepted baundrates values
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_300", "300"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_600", "600"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_1200", "1200"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_2400", "2400"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_4800", "4800"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_9600", "9600"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_14400", "14400"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_19200", "19200"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_38400", "38400"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_57600", "57600"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_115200", "115200"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_230400", "230400"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_460800", "460800"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_500000", "500000"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_576000", "576000"),
                new Tuple<InputId, string, string>(InputId.Baudrate, "UART_BODRATES.BODRATE_921600", "921600"),
                // Accepted parity values
                new Tuple<InputId, string, string>(InputId.Parity, "UART_PARITIES.PARITY_NONE", "None"),
                new Tuple<InputId, string, string>(InputId.Parity, "UART_PARITIES.PARITY_ODD", "Odd"),
                new Tuple<InputId, string, string>(InputId.Parity, "UART_PARITIES.PARITY_EVEN", "Even"),
                // Accepted stop bits values
                new Tuple<InputId, string, string>(InputId.NumStopBits, "UART_STOPBITS.STOPBIT_ONE", "1"),
                new Tuple<InputId, string, string>(InputId.NumStopBits, "UART_STOPBITS.STOPBIT_EINENHALB", "1.5"),
                new Tuple<InputId, string, string>(InputId.NumStopBits, "UART_STOPBITS.STOPBIT_TWO", "2"),
                // Accepted bits values
                new Tuple<InputId, string, string>(InputId.NumDataBits, "UART_BITSIZES.BITSIZE_7", "7"),
                new Tuple<InputId, string, string>(InputId.NumDataBits, "UART_BITSIZES.BITSIZE_8", "8"),
                // Accepted transmission mode values
                new Tuple<InputId, string, string>(InputId.TransmissionMode, "UART_PROTOCOLS.RTU", "RTU"),
                new Tuple<InputId, string, string>(InputId.TransmissionMode, "UART_PROTOCOLS.ASCII", "ASCII")
        };

        /// <summary>
        /// Any id outside the five members, such as (InputId)6, throws InvalidDataException, and so
        /// does every lookup that calls this.
        /// </summary>
        public static string GetEnumTypeName(InputId id)
        {
            return id switch
            {
                InputId.Baudrate => BodrateTypeName,
                InputId.Parity => ParityTypeName,
                InputId.NumStopBits => StopBitsTypeName,
                InputId.NumDataBits => DataBitsTypeName,
                InputId.TransmissionMode => TransmissionModeTypeName,
                _ => throw new InvalidDataException(),
            };
        }

        /// <summary>
        /// Returns the display name for a stored value name, or an empty string when neither the
        /// internal types nor the table know it. For example, (Baudrate,
        /// "UART_BODRATES.BODRATE_9600", null) skips the internal types and returns "9600" from the
        /// table.
        /// </summary>
        public static string GetDisplayName(InputId id, string valueName, ImmutableArray<InternalType>? internalTypes)
        {
            string typeName = GetEnumTypeName(id);
            if (internalTypes.HasValue && !string.IsNullOrEmpty(typeName))
            {
                foreach (InternalType type in internalTypes.Value)
                {
                    // Only types whose TypeName equals the setting's type name are searched; when
                    // several share that name, the first one holding a matching entry wins.
                    if (type == default || type.TypeName != typeName)
                        continue;

                    // A type without enums is skipped rather than ending the search, so a later
                    // type of the same name can still match.
                    if (!type.Enums.HasValue || type.Enums.Value.Length <= 0)
                        continue;

                    foreach (TargetParser.Enum v in type.Enums.Value)
                    {
                        // An internal entry takes precedence over the table: its Name is returned
                        // even if the table pairs the same value name with another display name.
                        if (v.Value == valueName)
                            return v.Name;
                    }
                }
            }
            // Reached when internalTypes is null or none of its entries matched.
            foreach (Tuple<InputId, string, string> item in Dictionary)
            {
                if (item.Item1 == id && item.Item2 == valueName)
                    return item.Item3;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reverse of GetDisplayName. For example, (Parity, "Odd", null) returns
        /// "UART_PARITIES.PARITY_ODD", and an unknown display name gives an empty string.
        /// </summary>
        public static string GetValueName(InputId id, string displayName, ImmutableArray<InternalType>? internalTypes)
        {
            string typeName = GetEnumTypeName(id);
            if (internalTypes.HasValue && !string.IsNullOrEmpty(typeName))
            {
                foreach (InternalType type in internalTypes.Value)
                {
                    if (type == default || type.TypeName != typeName)
                        continue;

                    if (!type.Enums.HasValue || type.Enums.Value.Length <= 0)
                        continue;

                    foreach (TargetParser.Enum v in type.Enums.Value)
                    {
                        // Comparison is ordinal and case-sensitive, here and in the table, so
                        // "odd" does not match "Odd".
                        if (v.Name == displayName)
                            return v.Value;
                    }
                }
            }
            foreach (Tuple<InputId, string, string> item in Dictionary)
            {
                if (item.Item1 == id && item.Item3 == displayName)
                    return item.Item2;
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses only the built-in table and ignores internal types. For example, Parity gives None,
        /// Odd, Even in row order.
        /// </summary>
        public static IList<string> GetDisplayNames(InputId id)
        {
            return Dictionary.Where(dic => dic.Item1 == id).Select(dic => dic.Item3).ToList();
        }
    }
}
