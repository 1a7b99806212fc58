/*
 * Mutable holder that the CSV importers fill row by row; Build turns it into a Tag, converting bit
 * builders into bitmasks sorted by index and filling defaults for missing access and data type.
 */
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;

namespace Modbus.DAL.Serialization
{
    internal class TagBuilder
    {
        /// <summary>
        /// Set only by the constructor; one importer finds builders by comparing this text.
        /// </summary>
        public string Address { get; }
        public string? VariableRead { get; set; }
        public string? VariableWrite { get; set; }
        public AccessType? Access { get; set; }
        public string? DataType { get; set; }
        public string? Comment { get; set; }
        public string? FunctionCode { get; set; }
        public readonly List<BitmaskBuilder> Bitmasks = [];
        public bool? Enabled { get; set; }

        public TagBuilder(string address) => Address = address;

        public Tag Build()
        {
            // Duplicate indices are kept, and ordering by index gives the bits in index order
            // whatever order their rows arrived in.
            List<Bitmask>? bitmaskList = Bitmasks.Select(b => new Bitmask(b.Index, b.Address,
                b.VariableRead, b.VariableWrite, b.Comment, b.FunctionCode)).OrderBy(b => b.Index).ToList();

            // With no bits, Bitmasks is null and both UsingBitmask and CanUseBitmasks are false;
            // with bits, both are true.
            bool hasBitmasks = bitmaskList.Count > 0;

            return new Tag(
                address: Address,
                variableRead: VariableRead,
                variableWrite: VariableWrite,
                access: Access ?? AccessType.ReadWrite,
                dataType: DataType ?? string.Empty,
                comment: Comment,
                usingBitmask: hasBitmasks,
                canUseBitmasks: hasBitmasks,
                bitmasks: hasBitmasks ? [.. bitmaskList] : null,
                functionCode: FunctionCode,
                isEnabled: Enabled);
        }

        public class BitmaskBuilder
        {
            public string Address { get; set; } = string.Empty;
            public int Index { get; set; } = 0;
            public string? VariableRead { get; set; }
            public string? VariableWrite { get; set; }
            public string? Comment { get; set; }
            public string? FunctionCode { get; set; }
        }
    }
}
