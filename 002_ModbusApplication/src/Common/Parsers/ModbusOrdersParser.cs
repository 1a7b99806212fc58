/*
 * Converts between ModbusOrders values and their text form; ToString always writes the dotted
 * MODBUS_ORDERS form, and Parse reads that form back to the same value while also accepting bare
 * names and an ORDER_ prefix.
 */
using System;
using System.Linq;
using Modbus.Domain.Enums;

namespace Modbus.Application.Common.Parsers
{
    internal static class ModbusOrdersParser
    {
        public static ModbusOrders Parse(string value)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
            {
                return ModbusOrders.None;
            }

            // Only the segment after the last dot is compared, without regard to case, so
            // "modbus_orders.swap_words" and "SWAP_WORDS" both give SwapWords.
            var stringVal = value.Split('.').LastOrDefault()?.ToUpperInvariant();

            // Unrecognised text gives None, the same result as empty input.
            return stringVal switch
            {
                "NATIVE" or "ORDER_NATIVE" => ModbusOrders.None,
                "SWAP_BYTES" or "ORDER_SWAP_BYTES" => ModbusOrders.SwapBytes,
                "SWAP_WORDS" or "ORDER_SWAP_WORDS" => ModbusOrders.SwapWords,
                "SWAP_ALL" or "ORDER_SWAP_ALL" => ModbusOrders.SwapAll,
                _ => ModbusOrders.None,
            };
        }

        public static string ToString(ModbusOrders value)
        {
            return value switch
            {
                ModbusOrders.None => "MODBUS_ORDERS.NATIVE",
                ModbusOrders.SwapBytes => "MODBUS_ORDERS.SWAP_BYTES",
                ModbusOrders.SwapWords => "MODBUS_ORDERS.SWAP_WORDS",
                ModbusOrders.SwapAll => "MODBUS_ORDERS.SWAP_ALL",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
    }
}
