/*
 * Represents one bit of a tag's register: a fixed index and address, plus editable read and write
 * variable names, a comment and a function code. Tag builds lists of these, edits them by index
 * and copies them field by field. Equals and GetHashCode cover only the index, address and four
 * text fields, so the two Ls GUIDs never affect a comparison.
 */
using System;

namespace Modbus.Domain.ValueObjects
{
    internal class Bitmask
    {
        public int Index { get; }
        public string Address { get; }

        public string VariableRead { get; set; }
        public string VariableWrite { get; set; }
        public string Comment { get; set; }
        public string FunctionCode { get; set; }

        public Guid LsVariableRead { get; set; } = Guid.Empty;
        public Guid LsVariableWrite { get; set; } = Guid.Empty;

        /// <summary>
        /// Copies only the six fields that the full constructor takes, so LsVariableRead and
        /// LsVariableWrite start again at Guid.Empty. Tag.FastCopy sets them explicitly after
        /// constructing.
        /// </summary>
        public Bitmask(Bitmask bm) : this(bm.Index, bm.Address, bm.VariableRead, bm.VariableWrite,
            bm.Comment, bm.FunctionCode) { }

        public Bitmask(int index, string address)
        {
            Index = index;
            Address = address;
        }

        public Bitmask(int index, string address, 
            string variableRead, string variableWrite,
            string comment, string functionCode) : this(index, address)
        {
            VariableRead = variableRead;
            VariableWrite = variableWrite;
            Comment = comment;
            FunctionCode = functionCode;
        }

        /// <summary>
        /// Resets the editable text to empty strings, not null, while Index, Address and both Ls
        /// GUIDs stay. Tag calls this on every bitmask when bitmask use is switched off.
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
            return HashCode.Combine(Index, Address,
                VariableRead, VariableWrite, Comment, FunctionCode);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Bitmask other))
                return false;
            if (other.Index != Index)
                return false;
            if (other.Address != Address)
                return false;
            if (other.VariableRead != VariableRead)
                return false;
            if (other.VariableWrite != VariableWrite)
                return false;
            if (other.Comment != Comment)
                return false;
            if (other.FunctionCode != FunctionCode)
                return false;

            return true;
        }

        public override string ToString()
        {
            return $"Bitmask:Idx={Index},Addr={Address},Fc={FunctionCode};";
        }
    }
}
