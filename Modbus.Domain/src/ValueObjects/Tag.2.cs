/*
 * Models one Modbus register tag. It holds the address, kept both as the typed text and as a
 * parsed integer, along with the read and write variables, access, data type, function code,
 * comment and an optional list of per-bit Bitmask entries. UpdateField is the single edit entry
 * point: it routes a field and a string value either to the tag or, when a bit index is given, to
 * the matching bitmask. Equality compares content and, by default, TagGuid. FastCopy returns a
 * shallow clone that gets its own bitmask objects only when bitmasks are in use.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Immutable;
using System.Globalization;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.Enums;
using Modbus.Domain.Properties;

namespace Modbus.Domain.ValueObjects;

#pragma warning disable RS0030 // IaEnumerableValue - ImmutabelArray или другая коллекция ImmutableValue должны быть инициализированы сразу
internal class Tag
{
    /// <summary>
    /// The backing value of AddressInt; -1 marks an address text that failed to parse.
    /// </summary>
    private int _addressInt;
    /// <summary>
    /// Each constructor call assigns a new guid; FastCopy keeps it, so a copy still equals its
    /// source under Equals.
    /// </summary>
    public readonly Guid TagGuid;

    /// <summary>
    /// False after AddressName receives text that ParseTargetAddress rejects, or after a negative
    /// number is assigned to AddressInt directly.
    /// </summary>
    public bool IsAddressValid => AddressInt >= 0;
    /// <summary>
    /// Setting the number rewrites the text in decimal, so a tag typed as 0x10 shows 16 after
    /// AddressInt = 16.
    /// </summary>
    public int AddressInt {
        get => _addressInt;
        set
        {
            _addressInt = value;
            _addressName = value.ToString();
        }
    }


    private string _addressName = "0";
    /// <summary>
    /// Keeps the text exactly as typed and derives the number from it: 16#0FD8 gives 4056, while
    /// abc gives -1 and makes IsAddressValid false.
    /// </summary>
    public string AddressName
    {
        get => _addressName;
        set
        {
            _addressName = value;
            _addressInt = ParseTargetAddress(value, out var targetAddress) ? targetAddress : -1;
        }
    }
    
    
    public string VariableRead { get; set; }
    public string VariableWrite { get; set; }
    public AccessType Access { get; set; }
    public string DataType { get; set; }
    public string Comment { get; set; }

    public bool UsingBitmask { get; set; }

    public bool BitmaskExpanded { get; set; }

    /// <summary>
    /// Null when the constructor received no bitmasks. The list is immutable, but the UpdateBitmask
    /// methods edit its Bitmask items in place.
    /// </summary>
    public ImmutableList<Bitmask>? Bitmasks { get; set; }

    /// <summary>
    /// The constructor never sets this; FastCopy reads it to decide whether bitmasks are
    /// deep-copied.
    /// </summary>
    public bool CanUseBitmasks { get; set; }

    public string FunctionCode { get; set; }

    /// <summary>
    /// True when any bitmask has a read variable, a write variable or a comment. A function code
    /// alone does not count, and a null list gives false.
    /// </summary>
    public bool HasActiveBitmasks => Bitmasks?.Any(bitmask => 
                                             !string.IsNullOrEmpty(bitmask.VariableRead) 
                                             || !string.IsNullOrEmpty(bitmask.VariableWrite) 
                                             || !string.IsNullOrEmpty(bitmask.Comment)) == true;

    /// <summary>
    /// Like CanUseBitmasks, it is also left out of Equals and GetHashCode.
    /// </summary>
    [DoNotCompare]
    public bool IsBeingAdded { get; set; }

    /// <summary>
    /// Throws for a null or empty address; any other text is accepted, and unparsable text leaves
    /// AddressInt at -1. A null bitmasks argument leaves Bitmasks null.
    /// </summary>
    public Tag(string address, string variableRead, string variableWrite, AccessType access, string type,
            string comment, bool bitmaskExpanded = true, bool usingBitmask = false, IEnumerable<Bitmask> bitmasks = null, string function = null)
    {
        if (string.IsNullOrEmpty(address))
            throw new ArgumentException(nameof(address));
        AddressName  = address;
        VariableRead  = variableRead;
        VariableWrite = variableWrite;
        Access      = access;
        DataType    = type;
        Comment     = comment;
        UsingBitmask = usingBitmask;
        BitmaskExpanded = bitmaskExpanded;
        if (bitmasks is not null)
            Bitmasks = bitmasks.ToImmutableList();
        FunctionCode = function;
        TagGuid = Guid.NewGuid();
    }

    /// <summary>
    /// Returns the first bitmask with that index, or null when none matches or the list is null.
    /// </summary>
    private Bitmask? GetBitmaskByIndex(int bitIndex)
    {
        return Bitmasks?.FirstOrDefault(b => b.Index == bitIndex);
    }

    /// <summary>
    /// Like the three methods after it, this throws InvalidOperationException when no bitmask has
    /// the index. It edits the Bitmask object in place, so any tag sharing that object sees the
    /// change, including a FastCopy that did not get its own bitmasks.
    /// </summary>
    public void UpdateBitmaskComment(int bitIndex, string comment)
    {
        var bitmask = GetBitmaskByIndex(bitIndex);
        if (bitmask is null)
            throw new InvalidOperationException(string.Format(ExceptionMessages.BitmaskIndexNotFound, bitIndex));
        bitmask.Comment = comment;
    }

    public void UpdateBitmaskFunctionCode(int bitIndex, string functionCode)
    {
        var bitmask = GetBitmaskByIndex(bitIndex);
        if (bitmask is null)
            throw new InvalidOperationException(string.Format(ExceptionMessages.BitmaskIndexNotFound, bitIndex));
        bitmask.FunctionCode = functionCode;
    }

    public void UpdateBitmaskVariableRead(int bitIndex, string variableRead)
    {
        var bitmask = GetBitmaskByIndex(bitIndex);
        if (bitmask is null)
            throw new InvalidOperationException(string.Format(ExceptionMessages.BitmaskIndexNotFound, bitIndex));
        bitmask.VariableRead = variableRead;
    }

    public void UpdateBitmaskVariableWrite(int bitIndex, string variableWrite)
    {
        var bitmask = GetBitmaskByIndex(bitIndex);
        if (bitmask is null)
            throw new InvalidOperationException(string.Format(ExceptionMessages.BitmaskIndexNotFound, bitIndex));
        bitmask.VariableWrite = variableWrite;
    }
    
    /// <summary>
    /// Routes one edit: with bitIndex the bit's field changes, without it the tag's field changes.
    /// DataType is never set per bit and ignores empty values, and an unknown update type throws.
    /// </summary>
    public void UpdateField(TagUpdateType updateType, string newValue, int? bitIndex = null)
    {
        switch (updateType)
        {
            case TagUpdateType.DataType:
                if (!bitIndex.HasValue && !string.IsNullOrEmpty(newValue))
                    DataType = newValue;
                break;

            case TagUpdateType.FunctionCode:
                if (bitIndex.HasValue)
                    UpdateBitmaskFunctionCode(bitIndex.Value, newValue);
                else
                    FunctionCode = newValue;
                break;

            case TagUpdateType.Comment:
                if (bitIndex.HasValue)
                    UpdateBitmaskComment(bitIndex.Value, newValue);
                else
                    Comment = newValue;
                break;

            case TagUpdateType.VariableRead:
                if (bitIndex.HasValue)
                    UpdateBitmaskVariableRead(bitIndex.Value, newValue);
                else
                    VariableRead = newValue;
                break;

            case TagUpdateType.VariableWrite:
                if (bitIndex.HasValue)
                    UpdateBitmaskVariableWrite(bitIndex.Value, newValue);
                else
                    VariableWrite = newValue;
                break;

            case TagUpdateType.UsingBitmask:
                // Text that parses as true or false sets the flag. Turning the flag off clears the
                // read, write, comment and function code of every bitmask but keeps the list and
                // its indexes. Any other text is stored as a read variable, on the bit when
                // bitIndex is given.
                if (bool.TryParse(newValue, out var usingBitmask))
                {
                    UsingBitmask = usingBitmask;
                    if(!usingBitmask)
                    foreach (var bit in Bitmasks ?? ImmutableList<Bitmask>.Empty)
                    {
                        bit.Clear();
                    }
                }
                else if(bitIndex.HasValue)
                    UpdateBitmaskVariableRead(bitIndex.Value, newValue);
                else
                    VariableRead = newValue;
                break;

            case TagUpdateType.BitmaskExpanded:
                // Unparsable text is ignored without an error, here and for IsBeingAdded below.
                if (bool.TryParse(newValue, out var bitmaskExpanded))
                    BitmaskExpanded = bitmaskExpanded;
                break;

            case TagUpdateType.IsBeingAdded:
                if (bool.TryParse(newValue, out var isBeingAdded))
                    IsBeingAdded = isBeingAdded;
                break;
            
            default:
                throw new ArgumentException(nameof(updateType));
        }
    }


    /// <summary>
    /// Parse modbus adress string to int.
    /// </summary>
    /// <param name="value">Modbus adress string. Example: 4056 or 0x0FD8 or 16#0FD8. </param>
    /// <param name="address">Out parameter int.</param>
    /// <returns>Status of parse.</returns>
    public static bool ParseTargetAddress(string value, out int address)
    {
        // Decimal text uses the current culture, while hex after 0x, 0X or 16# uses the invariant
        // culture; 0x0FD8 and 16#0FD8 both give 4056.
        var res = false;
        address = 0;
        if (!string.IsNullOrEmpty(value))
        {
            if (value.StartsWith("0x") || value.StartsWith("0X"))
            {
                // A bare prefix such as 0x leaves res false and address 0.
                if (value.Length > 2)
                {
                    res = int.TryParse(value.Substring(2, value.Length - 2),
                                       NumberStyles.HexNumber,
                                       CultureInfo.InvariantCulture,
                                       out address);
                }
            }
            else if (value.StartsWith("16#"))
            {
                if (value.Length > 3)
                {
                    res = int.TryParse(value.Substring(3, value.Length - 3),
                                       NumberStyles.HexNumber,
                                       CultureInfo.InvariantCulture,
                                       out address);
                }
            }
            else
            {
                res = int.TryParse(value, out address);
            }
        }

        // Negative results are rejected. For example, -5 parses as decimal but returns false with
        // address 0. Hex FFFFFFFF parses to the int -1 and is rejected here too.
        if (address < 0)
        {
            res = false;
            address = 0;
        }

        return res;
    }
    
    #region Equals

    /// <summary>
    /// Includes TagGuid, so two equal-content tags with different guids hash differently; the
    /// bitmasks count by content, so a copy with its own list hashes as the original.
    /// </summary>
    public override int GetHashCode()
    {
        // Fields are mixed in a fixed order, and the bitmasks in list order, so reordering
        // bitmasks changes the hash.
        var hashCode = new HashCode();
        hashCode.Add(AddressInt);
        hashCode.Add(AddressName);
        hashCode.Add(VariableRead);
        hashCode.Add(VariableWrite);
        hashCode.Add(Comment);
        hashCode.Add(FunctionCode);
        hashCode.Add(Access);
        hashCode.Add(DataType);
        hashCode.Add(UsingBitmask);
        foreach (var bitmask in Bitmasks ?? ImmutableList<Bitmask>.Empty)
            hashCode.Add(bitmask);
        hashCode.Add(BitmaskExpanded);
        hashCode.Add(TagGuid);
        return hashCode.ToHashCode();
    }

    /// <summary>
    /// With compareGuid false only content is compared, so a tag can match an edited copy that has
    /// another guid. Scalar fields are checked first, using ordinal string comparison.
    /// </summary>
    public bool Equals(object? obj, bool compareGuid)
    {
        // If parameter is null return false.
        var condition = obj as Tag;
        if (condition is null)
            return false;
        if ((compareGuid && condition.TagGuid != TagGuid) ||
            condition.AddressInt != AddressInt ||
            !string.Equals(condition.AddressName, AddressName, StringComparison.Ordinal) ||
            !string.Equals(condition.VariableRead, VariableRead, StringComparison.Ordinal) ||
            !string.Equals(condition.VariableWrite, VariableWrite, StringComparison.Ordinal) ||
            condition.Access != Access ||
            !string.Equals(condition.DataType, DataType, StringComparison.Ordinal) ||
            !string.Equals(condition.Comment, Comment, StringComparison.Ordinal) ||
            condition.UsingBitmask != UsingBitmask ||
            condition.BitmaskExpanded != BitmaskExpanded ||
            !string.Equals(condition.FunctionCode, FunctionCode, StringComparison.Ordinal))
        {
            return false;
        }

        // If either side has no bitmask list, bitmasks are not compared at all, so a tag with null
        // Bitmasks equals one with bits set when its scalar fields match.
        if (Bitmasks is null || condition.Bitmasks is null)
            return true;
        var b = Bitmasks;
        var c = condition.Bitmasks;
        // Lists are compared position by position, so the same bitmasks in a different order count
        // as different.
        if (c.Count != b.Count)
            return false;
        if (b.Count == 0)
            return true;
        var bCount = b.Count;
        for (var i = 0; i < bCount; i++)
        {
            var bb = b[i];
            var cb = c[i];
            if (bb.Index != cb.Index)
                return false;
            if (!string.Equals(bb.Address, cb.Address, StringComparison.Ordinal))
                return false;
            if (!string.Equals(bb.VariableRead, cb.VariableRead, StringComparison.Ordinal))
                return false;
            if (!string.Equals(bb.VariableWrite, cb.VariableWrite, StringComparison.Ordinal))
                return false;
            if (!string.Equals(bb.Comment, cb.Comment, StringComparison.Ordinal))
                return false;
            if (!string.Equals(bb.FunctionCode, cb.FunctionCode, StringComparison.Ordinal))
                return false;
        }

        return true;
    }
    
    /// <summary>
    /// Default equality includes TagGuid, matching GetHashCode.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return Equals(obj, true);
    }
    #endregion
    
    #region Copiing
    /// <summary>
    /// MemberwiseClone copies every field, TagGuid included, and shares the Bitmasks list. New
    /// Bitmask objects are made only when CanUseBitmasks is set and bitmasks are in use or hold
    /// data; otherwise both tags point at the same Bitmask objects.
    /// </summary>
    public Tag FastCopy()
    {
        var copy = (Tag)MemberwiseClone();
        if (CanUseBitmasks && (HasActiveBitmasks || UsingBitmask))
        {
            var bitmasks = new Bitmask[Bitmasks!.Count];
            for (var i = 0; i < Bitmasks!.Count; i++)
            {
                var origin = Bitmasks[i];
                bitmasks[i] = new Bitmask(origin.Index, origin.Address, origin.VariableRead, origin.VariableWrite, origin.Comment,
                                          origin.FunctionCode);
            }
            // The copy gets its own immutable list, so edits to its bits leave the source's bits
            // unchanged.
            copy.Bitmasks = ImmutableList.Create(bitmasks);
        }
        return copy;
    }
   #endregion
}
#pragma warning restore RS0030 // IaEnumerableValue - ImmutabelArray или другая коллекция ImmutableValue должны быть инициализированы сразу
