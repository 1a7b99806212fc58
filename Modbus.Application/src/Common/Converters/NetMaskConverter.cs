/*
 * Converts IPv4 subnet masks between prefix length and dotted-quad text. Every kind of bad input
 * throws InvalidOperationException with one shared message. FromPrefixOrDotted passes dotted input
 * through and builds dotted text from a prefix. FromDottedToPrefix parses four octets, rejects
 * masks whose ones are not contiguous, then counts the leading ones.
 */
using Modbus.Application.Properties;
using System;
using System.Globalization;
using System.Linq;

namespace Modbus.Application.Common.Converters
{
    internal static class NetMaskConverter
    {
        public static string FromPrefixOrDotted(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);
            }

            value = value.Trim();

            // Any dot marks the input as dotted form, which is returned trimmed once it splits
            // into four parts.
            if (value.Contains('.'))
            {
                if (value.Split('.').Length != 4)
                    throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);

                return value;
            }

            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var prefix))
            {
                throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);
            }

            if (prefix < 0 || prefix > 32)
            {
                throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);
            }

            // Zero is handled separately because C# masks an int shift count to its low five bits,
            // so shifting by 32 would leave all ones and give 255.255.255.255.
            if (prefix == 0)
            {
                return "0.0.0.0";
            }

            // Shifting all ones left by 32 minus the prefix leaves that many leading ones; for 24
            // this gives 0xFFFFFF00, printed as 255.255.255.0.
            int maskInt = unchecked((int)0xFFFFFFFF << (32 - prefix));

            // Masking with 0xFF drops the sign bits that the arithmetic right shift copies in from
            // the negative int.
            uint part1 = (uint)((maskInt >> 24) & 0xFF);
            uint part2 = (uint)((maskInt >> 16) & 0xFF);
            uint part3 = (uint)((maskInt >> 8) & 0xFF);
            uint part4 = (uint)(maskInt & 0xFF);

            return $"{part1}.{part2}.{part3}.{part4}";
        }

        public static string FromDottedToPrefix(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);
            }

            value = value.Trim();

            string[] octets = value.Split('.');
            if (octets.Length != 4)
            {
                throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);
            }

            byte[] maskBytes = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                if (!byte.TryParse(octets[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out maskBytes[i]))
                {
                    throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);
                }
            }

            int maskUInt32 = (maskBytes[0] << 24) | (maskBytes[1] << 16) | (maskBytes[2] << 8) | maskBytes[3];

            if (!IsValidSubnetMask((uint)maskUInt32))
            {
                throw new InvalidOperationException(ExceptionMessages.InvalidSubnetMaskPrefix);
            }

            int prefix = 0;
            uint mask = (uint)maskUInt32;
            while ((mask & 0x80000000) != 0)
            {
                prefix++;
                mask <<= 1;
            }

            return prefix.ToString();
        }

        private static bool IsValidSubnetMask(uint mask)
        {
            uint invertedMask = ~mask;

            return (invertedMask & (invertedMask + 1)) == 0;
        }
    }
}
