/*
 * Maps the four settings of a UART (baud rate, parity, stop bits and data bits) between stored
 * value names and display names. The rows match UartDeviceInputId without transmission mode.
 * Lookups search the component's internal types for an enum type named after the setting before
 * the built-in table, and return an empty string when neither matches.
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
    /// Mapping is asigning the each written value for display name
    /// </summary>
    internal static class UartInputId
    {
        /// <summary>
        /// Values 1 to 4 equal those of the first four members of UartDeviceInputId.InputId, but
        /// the two enums are separate types, so converting needs a cast.
        /// </summary>
        public enum InputId
        {
            Baudrate = 1,
            Parity = 2,
            NumStopBits = 3,
            NumDataBits = 4
        }

        /// <summary>
        /// Each name is the prefix before the dot of its setting's value names in Dictionary, and
        /// is the TypeName looked for among the internal types.
        /// </summary>
        private static readonly string BodrateTypeName = "UART_BODRATES";
        private static readonly string ParityTypeName = "UART_PARITIES";
        private static readonly string StopBitsTypeName = "UART_STOPBITS";
        private static readonly string DataBitsTypeName = "UART_BITSIZES";

        /// <summary>
        /// Fallback rows of (setting, stored value name, display name), searched in order; the
        /// first matching row is returned, and GetDisplayNames keeps this order.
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
                new Tuple<InputId, string, string>(InputId.NumDataBits, "UART_BITSIZES.BITSIZE_8", "8")
        };

        /// <summary>
        /// Throws InvalidDataException for any id outside the four members, including 0 and
        /// TransmissionMode's number 5.
        /// </summary>
        public static string GetEnumTypeName(InputId id)
        {
            return id switch
            {
                InputId.Baudrate => BodrateTypeName,
                InputId.Parity => ParityTypeName,
                InputId.NumStopBits => StopBitsTypeName,
                InputId.NumDataBits => DataBitsTypeName,
                _ => throw new InvalidDataException(),
            };
        }

        /// <summary>
        /// Example: (NumStopBits, "UART_STOPBITS.STOPBIT_TWO", null) finds no internal types, scans
        /// the table and returns "2"; an unknown value name returns an empty string.
        /// </summary>
        public static string GetDisplayName(InputId id, string valueName, ImmutableArray<InternalType>? internalTypes)
        {
            string typeName = GetEnumTypeName(id);

            if (internalTypes.HasValue && !string.IsNullOrEmpty(typeName))
            {
                foreach (InternalType type in internalTypes.Value)
                {
                    // Types with another TypeName are passed over; among types with the same name,
                    // the first holding a matching Value is used.
                    if (type == default || type.TypeName != typeName)
                        continue;

                    // A matching type with no enums does not stop the search; the next type or the
                    // table is tried.
                    if (!type.Enums.HasValue || type.Enums.Value.Length <= 0)
                        continue;

                    foreach (TargetParser.Enum v in type.Enums.Value)
                    {
                        // An internal entry wins over the table, so a component can rename a
                        // choice without changing the table.
                        if (v.Value == valueName)
                            return v.Name;
                    }
                }
            }
            // Used when internalTypes is null or held no match; string comparison here is ordinal
            // and case-sensitive.
            foreach (Tuple<InputId, string, string> item in Dictionary)
            {
                if (item.Item1 == id && item.Item2 == valueName)
                    return item.Item3;
            }
            return string.Empty;
        }

        /// <summary>
        /// Inverse lookup. For example, (NumDataBits, "7", null) returns "UART_BITSIZES.BITSIZE_7",
        /// and an unknown display name gives an empty string.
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
        /// Reads only the table. For example, Baudrate gives 16 names from "300" to "921600" in row
        /// order.
        /// </summary>
        public static IList<string> GetDisplayNames(InputId id)
        {
            return Dictionary.Where(dic => dic.Item1 == id).Select(dic => dic.Item3).ToList();
        }
    }
}
