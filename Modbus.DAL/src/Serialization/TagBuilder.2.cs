/*
 * Mutable accumulator for one tag while CSV rows are read. Build turns it into a Tag, converting
 * the collected bit builders into Bitmask values ordered by index.
 */
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Modbus.DAL.Serialization;

internal class TagBuilder
{
    public TagBuilder(string address)
    {
        Address = address;
    }

    public string Address { get; }
    public string? VariableRead { get; set; }
    public string? VariableWrite { get; set; }
    public AccessType? Access { get; set; }
    public string? DataType { get; set; }
    public string? Comment { get; set; }
    public string? FunctionCode { get; set; }
    /// <summary>
    /// The list reference is fixed, but serializers add bit builders to it directly.
    /// </summary>
    public readonly List<BitmaskBuilder> Bitmasks = [];

    /// <summary>
    /// Missing access becomes ReadWrite and a missing data type becomes an empty string. The
    /// bitmask flag is true only when at least one bit builder exists, and the bitmask sequence is
    /// null when there are none.
    /// </summary>
    public Tag Build()
    {
        IOrderedEnumerable<Bitmask> sortedBitmasks = Bitmasks
            .Select(b => new Bitmask(b.Index, b.Address, b.VariableRead, b.VariableWrite, b.Comment, b.FunctionCode))
            .OrderBy(b => b.Index);

        return new(
            Address,
            VariableRead,
            VariableWrite,
            Access ?? AccessType.ReadWrite,
            DataType ?? string.Empty,
            Comment,
            true,
            sortedBitmasks.Any(),
            sortedBitmasks.Any() ? sortedBitmasks : null,
            FunctionCode
        );
    }

    /// <summary>
    /// Address holds the bit name text after the dot, and Index the number parsed from it.
    /// </summary>
    public class BitmaskBuilder
    {
        public int Index { get; set; }
        public string Address { get; set; } = string.Empty;
        public string? VariableRead { get; set; }
        public string? VariableWrite { get; set; }
        public string? Comment { get; set; }
        public string? FunctionCode { get; set; }
    }
}
