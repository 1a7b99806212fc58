/*
 * Comparison functions for sorting register tables by IP address, by register address or range,
 * and by displayed value. Each one first settles the awkward cases through shared helpers, such as
 * missing tags, rows being added, or empty or unparsable text, by pushing them to one end. The
 * invert flag flips which end that is. Only then are the real values compared.
 */
using System.Diagnostics.CodeAnalysis;
using Modbus.Application.Services;
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Infrastructure.Presentation.Utils
{
    internal class SortComparers
    {
        /// <summary>
        /// Returns true when the flags decide the order. Both set gives 0, only a set gives mod (a
        /// after b when mod is 1), and only b set gives -mod. Neither set returns false with 0, and
        /// the caller keeps comparing.
        /// </summary>
        private static bool CompareTwoBooleansWithModifier(bool a, bool b, int mod, out int result)
        {
            result = 0;

            if (a && b)
            {
                return true;
            }

            if (a)
            {
                result = mod * 1;
                return true;
            }

            if (b)
            {
                result = mod * -1;
                return true;
            }

            return false;
        }

        private static bool TryParseIp(string val, out int[] result)
        {
            result = new int[4];
            var parts = val.Split('.');
            if (parts.Length == 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    if ((i == 0 || parts[i].Length > 1) && parts[i].StartsWith('0') || !int.TryParse(parts[i], out int octet) || octet < 0 || octet > 255)
                    {
                        return false;
                    }

                    result[i] = octet;
                }

                return true;
            }

            return false;
        }

        private static bool AreNodesAndValuesValid(RegisterTreeNode a, RegisterTreeNode b, string? aVal, string? bVal, bool invert, out int result)
        {
            // False means the order is already settled and result holds it. True means both nodes
            // have tags, they are not both bit elements, neither is being added, and both values
            // are non-empty.
            var mod = invert ? -1 : 1;
            if (CompareTwoBooleansWithModifier(a?.Tag is null, b?.Tag is null, mod, out result))
            {
                return false;
            }

            if (a!.IsBitElement && b!.IsBitElement)
            {
                result = 0;
                return false;
            }

            if (CompareTwoBooleansWithModifier(a.Tag!.IsBeingAdded, b.Tag!.IsBeingAdded, mod, out result))
            {
                return false;
            }

            if (string.IsNullOrEmpty(aVal) || string.IsNullOrEmpty(bVal))
            {
                // The arguments are swapped so that, when not inverted, an empty value sorts after
                // a non-empty one. With aVal empty and bVal "5" the result is positive.
                result = string.Compare(bVal, aVal) * mod;
                return false;
            }

            return true;
        }

        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Ожидание>")]
        public static int CompareIpAddresses(string a, string b, bool invert = false)
        {
            var mod = invert ? -1 : 1;

            // Empty strings go last, then unparsable addresses. Setting invert moves each group to
            // the front instead.
            if (CompareTwoBooleansWithModifier(string.IsNullOrEmpty(a), string.IsNullOrEmpty(b), mod, out var cmp))
            {
                return cmp;
            }

            if (CompareTwoBooleansWithModifier(!TryParseIp(a, out var aVal), !TryParseIp(b, out var bVal), mod, out cmp))
            {
                return cmp;
            }

            for (int i = 0; i < aVal.Length; i++)
            {
                if (aVal[i] != bVal[i])
                {
                    return aVal[i].CompareTo(bVal[i]);
                }
            }

            return 0;
        }

        public static int CompareTagAdresses(RegisterTreeNode a, RegisterTreeNode b, bool invert = false)
        {
            var mod = invert ? -1 : 1;

            if (!AreNodesAndValuesValid(a, b, a.DisplayAddress, b.DisplayAddress, invert, out var cmp))
            {
                return cmp;
            }

            // An address is either one number or start..end. Anything with more parts, or with a
            // part that ParseAddress rejects, is treated as plain text and compared as a string
            // only when both sides are like that.
            var arrA = a.DisplayAddress!.Split("..");
            var arrB = b.DisplayAddress!.Split("..");

            var aIsRange = arrA.Length == 1 || arrA.Length == 2;
            var bIsRange = arrB.Length == 1 || arrB.Length == 2;

            List<int> aAddresses = [];
            if (aIsRange)
            {
                foreach (var item in arrA)
                {
                    if (ValidationService.ParseAddress(item, out int addr))
                    {
                        aAddresses.Add(addr);
                    }
                    else
                    {
                        aIsRange = false;
                        break;
                    }
                }
            }

            List<int> bAddresses = [];
            if (bIsRange)
            {
                foreach (var item in arrB)
                {
                    if (ValidationService.ParseAddress(item, out int addr))
                    {
                        bAddresses.Add(addr);
                    }
                    else
                    {
                        bIsRange = false;
                        break;
                    }
                }
            }

            if (!aIsRange && !bIsRange)
            {
                return a.DisplayAddress.CompareTo(b.DisplayAddress);
            }

            if (CompareTwoBooleansWithModifier(!aIsRange, !bIsRange, mod, out cmp))
            {
                return cmp;
            }

            // When the starts are equal and one side is a range, the single address comes first.
            // For example, 5 sorts before 5..8.
            if (aAddresses.Count != bAddresses.Count && aAddresses[0] == bAddresses[0])
            {
                return aAddresses.Count > bAddresses.Count ? 1 : -1;
            }

            // Otherwise the starts decide. Only two ranges with equal starts fall through to their
            // ends, so 5..8 comes before 5..10.
            if (aAddresses.Count == 1 || bAddresses.Count == 1 || aAddresses[0] != bAddresses[0])
            {
                return aAddresses[0].CompareTo(bAddresses[0]);
            }

            return aAddresses[1].CompareTo(bAddresses[1]);
        }

        public static int CompareRegisterTreeNodesValues(RegisterTreeNode a, RegisterTreeNode b, string? aVal, string? bVal, bool invert = false)
        {
            if (!AreNodesAndValuesValid(a, b, aVal, bVal, invert, out var cmp))
            {
                return cmp;
            }

            // Values are compared as strings, so "10" sorts before "9".
            return aVal!.CompareTo(bVal);
        }
    }
}
