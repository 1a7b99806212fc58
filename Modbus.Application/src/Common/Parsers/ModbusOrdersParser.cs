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
                return ModbusOrders.ORDER_NATIVE;
            }

            // Only the segment after the last dot is compared, without regard to case, so
            // "modbus_orders.swap_words" and "SWAP_WORDS" both give ORDER_SWAP_WORDS.
            var stringVal = value.Split('.').LastOrDefault()?.ToUpperInvariant();

            // Unrecognised text gives ORDER_NATIVE, the same result as empty input.
            return stringVal switch
            {
                "NATIVE" or "ORDER_NATIVE" => ModbusOrders.ORDER_NATIVE,
                "SWAP_BYTES" or "ORDER_SWAP_BYTES" => ModbusOrders.ORDER_SWAP_BYTES,
                "SWAP_WORDS" or "ORDER_SWAP_WORDS" => ModbusOrders.ORDER_SWAP_WORDS,
                "SWAP_ALL" or "ORDER_SWAP_ALL" => ModbusOrders.ORDER_SWAP_ALL,
                _ => ModbusOrders.ORDER_NATIVE,
            };
        }

        public static string ToString(ModbusOrders value)
        {
            return value switch
            {
                ModbusOrders.ORDER_NATIVE => "MODBUS_ORDERS.NATIVE",
                ModbusOrders.ORDER_SWAP_BYTES => "MODBUS_ORDERS.SWAP_BYTES",
                ModbusOrders.ORDER_SWAP_WORDS => "MODBUS_ORDERS.SWAP_WORDS",
                ModbusOrders.ORDER_SWAP_ALL => "MODBUS_ORDERS.SWAP_ALL",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
    }
}
