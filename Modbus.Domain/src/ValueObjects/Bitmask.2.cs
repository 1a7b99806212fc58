/*
 * Describes one bit of a tag's register: a fixed index and address, plus an editable read
 * variable, write variable, comment and function code. Equality and hashing use all six values, so
 * two bitmasks with the same content are equal. Clear empties the four editable fields but keeps
 * the index and address.
 */
using System.Diagnostics.CodeAnalysis;
namespace Modbus.Domain.ValueObjects;

internal class Bitmask
{
    public int    Index       { get; }
    public string Address     { get; }
    public string VariableRead { get; set; }
    public string VariableWrite { get; set; }
    public string Comment { get; set; }
    public string FunctionCode { get; set; }

    /// <summary>
    /// A copy constructor; every field is an int or a string, so the copy shares no mutable state
    /// with bm.
    /// </summary>
    public Bitmask(Bitmask bm) : this(bm.Index, bm.Address, bm.VariableRead, bm.VariableWrite, bm.Comment, bm.FunctionCode)
    {
        
    }
    /// <summary>
    /// Leaves the four editable strings null rather than empty until they are assigned.
    /// </summary>
    public Bitmask(int index, string address)
    {
        Index     = index;
        Address   = address;
    }

    public Bitmask(int index, string address, string variableRead, string variableWrite, string comment, string functionCode) : this(index, address)
    {
        VariableRead = variableRead;
        VariableWrite = variableWrite;
        Comment = comment;
        FunctionCode = functionCode;
    }

    /// <summary>
    /// After Clear, a bitmask no longer counts toward Tag.HasActiveBitmasks.
    /// </summary>
    public void Clear()
    {
        VariableRead = string.Empty;
        VariableWrite = string.Empty;
        Comment = string.Empty;
        FunctionCode = string.Empty;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Index, Address, VariableRead, VariableWrite, Comment, FunctionCode);
    }

    public override bool Equals(object? obj)
    {
        var b = obj as Bitmask;
        if (b is null)
            return false;
        if (b.Index != Index ||
            b.Address != Address ||
            b.VariableRead != VariableRead ||
            b.VariableWrite != VariableWrite ||
            b.Comment != Comment ||
            b.FunctionCode != FunctionCode)
            return false;
        return true;
    }
}
