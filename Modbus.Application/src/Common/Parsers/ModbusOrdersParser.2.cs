/*
 * Converts between ModbusOrders values and text. Parse reads the last dot-separated segment
 * case-insensitively, so both bare and prefixed names are accepted. ToString writes the prefixed
 * MODBUS_ORDERS form, which Parse reads back to the same value.
 */
using Modbus.Domain.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Modbus.Application.Common.Parsers;

internal static class ModbusOrdersParser
{
    public static ModbusOrders Parse(string value)
    {
        // Blank or whitespace-only input returns NATIVE before any splitting is done.
        if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value)) return ModbusOrders.NATIVE;

        // For example "modbus_orders.swap_words" splits to "swap_words" and upper-cases to
        // SWAP_WORDS; any text not in the switch falls to NATIVE.
        string baseOrder = value.Split('.').LastOrDefault()?.ToUpperInvariant();

        return baseOrder switch
        {
            "NATIVE" or "ORDER_NATIVE" => ModbusOrders.NATIVE,
            "SWAP_BYTES" or "ORDER_SWAP_BYTES" => ModbusOrders.SWAP_BYTES,
            "SWAP_WORDS" or "ORDER_SWAP_WORDS" => ModbusOrders.SWAP_WORDS,
            "SWAP_ALL" or "ORDER_SWAP_ALL" => ModbusOrders.SWAP_ALL,
            _ => ModbusOrders.NATIVE
        };
    }

    private static readonly Dictionary<ModbusOrders, string> EnumTextMapper = new()
    {
        { ModbusOrders.NATIVE, "MODBUS_ORDERS.NATIVE" },
        { ModbusOrders.SWAP_BYTES, "MODBUS_ORDERS.SWAP_BYTES" },
        { ModbusOrders.SWAP_WORDS, "MODBUS_ORDERS.SWAP_WORDS" },
        { ModbusOrders.SWAP_ALL, "MODBUS_ORDERS.SWAP_ALL" }
    };
    /// <summary>
    /// Only the four named members are mapped; any other enum value throws
    /// ArgumentOutOfRangeException before the dictionary is read.
    /// </summary>
    public static string ToString(ModbusOrders value) => value switch
    {
        ModbusOrders.NATIVE or ModbusOrders.SWAP_BYTES or ModbusOrders.SWAP_WORDS or ModbusOrders.SWAP_ALL
            => EnumTextMapper[value],
        _ => throw new ArgumentOutOfRangeException(nameof(value)),
    };
}
