/*
 * Models one register tag: its address as both entered text and parsed integer, its read and write
 * variables, access, data type, comment and an optional list of per-bit Bitmask entries. Edits
 * arrive as text through UpdateField, which routes each one either to the tag or, by bit index, to
 * one bitmask. Equals and GetHashCode detect changes. FastCopy produces the copies that aggregates
 * store in snapshots, and it deep-copies bitmasks only when they are in use.
 */
namespace Modbus.Domain.ValueObjects
{
    using Properties;
    using System;
    using System.Globalization;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Collections.Generic;
    using Aggregates.Base;
    using Enums;

    internal class Tag
    {
        /// <summary>
        /// _addressName keeps the text exactly as entered and _addressInt keeps its parsed value or
        /// -1; the two setters below keep them in step.
        /// </summary>
        private string _addressName = "0";
        private int _addressInt;

        public Guid LsVariableRead { get; set; } = Guid.Empty;
        public Guid LsVariableWrite { get; set; } = Guid.Empty;
        /// <summary>
        /// Set once per construction from Guid.NewGuid; FastCopy's MemberwiseClone keeps it, so a
        /// copy shares the original's identity and dictionary key.
        /// </summary>
        public readonly Guid TagGuid;
        public bool? IsEnabled { get; set; }

        public bool IsAddressValid => AddressInt >= 0;

        public int AddressInt
        {
            get => _addressInt;
            // Writing the number rewrites the text in decimal, so an entered "0x10" becomes "16"
            // after AddressInt = 16.
            set { _addressInt = value; _addressName = value.ToString(); }
        }

        public string AddressName
        {
            get => _addressName;
            // A value that ParseTargetAddress rejects stores -1, which makes IsAddressValid false
            // while the raw text is kept. For example, "0x1A" gives 26, and "abc" or "-5" gives
            // -1.
            set { _addressName = value; _addressInt = ParseTargetAddress(value, out var addr) ? addr : -1; }
        }

        public string VariableRead { get; set; }
        public string VariableWrite { get; set; }
        public AccessType Access { get; set; }

        public string DataType { get; set; }
        public string Comment { get; set; }
        public bool UsingBitmask { get; set; }
        public bool BitmaskExpanded { get; set; }
        public ImmutableList<Bitmask> Bitmasks { get; set; }
        public bool CanUseBitmasks { get; set; }
        public string FunctionCode { get; set; }

        /// <summary>
        /// True when any bitmask carries a read variable, a write variable or a comment; a
        /// FunctionCode alone does not count, and a null list yields false.
        /// </summary>
        public bool HasActiveBitmasks
        {
            get
            {
                if (Bitmasks is null)
                    return false;
                return Bitmasks.Any(bitmask => 
                (!string.IsNullOrEmpty(bitmask.VariableRead) || 
                !string.IsNullOrEmpty(bitmask.VariableWrite) || 
                !string.IsNullOrEmpty(bitmask.Comment)));
            }
        }

        [DoNotCompare]
        public bool IsBeingAdded { get; set; }
        [DoNotCompare]
        public bool HasDiagnosticError { get; set; }

        public Tag(string address, string variableRead = null, string variableWrite = null, AccessType access = default,
            string dataType = null, string comment = null, bool bitmaskExpanded = false, bool usingBitmask = false,
            IEnumerable<Bitmask> bitmasks = null, string functionCode = null, bool? isEnabled = null, bool canUseBitmasks = false)
        {
            if (string.IsNullOrEmpty(address))
                throw new ArgumentException(nameof(address));

            AddressName = address;
            VariableRead = variableRead;
            VariableWrite = variableWrite;
            Access = access;
            DataType = dataType;
            Comment = comment;

            var _bitmasks = bitmasks is not null ? bitmasks.ToImmutableList() : null;
            var hasBitmasks = _bitmasks is not null && _bitmasks.Count > 0;

            Bitmasks = _bitmasks;

            // The bitmask flags are forced off when there are no bitmasks: usingBitmask true with
            // an empty list gives UsingBitmask and BitmaskExpanded both false. With a non-empty
            // list, usingBitmask true also turns BitmaskExpanded on.
            UsingBitmask = usingBitmask && hasBitmasks;
            BitmaskExpanded = hasBitmasks && (bitmaskExpanded || UsingBitmask);
            FunctionCode = functionCode;
            TagGuid = Guid.NewGuid();
            IsEnabled = isEnabled;
            CanUseBitmasks = canUseBitmasks;
        }

        /// <summary>
        /// Copy of another tag, made like FastCopy (same TagGuid, bitmasks deep-copied when in use).
        /// </summary>
        public Tag(Tag other) : this(other.AddressName)
        {
            var copy = other.FastCopy();
            TagGuid = copy.TagGuid;
            _addressInt = copy._addressInt;
            (LsVariableRead, LsVariableWrite, IsEnabled) = (copy.LsVariableRead, copy.LsVariableWrite, copy.IsEnabled);
            (VariableRead, VariableWrite, Access, DataType, Comment) = (copy.VariableRead, copy.VariableWrite, copy.Access, copy.DataType, copy.Comment);
            (UsingBitmask, BitmaskExpanded, Bitmasks, CanUseBitmasks) = (copy.UsingBitmask, copy.BitmaskExpanded, copy.Bitmasks, copy.CanUseBitmasks);
            (FunctionCode, IsBeingAdded, HasDiagnosticError) = (copy.FunctionCode, copy.IsBeingAdded, copy.HasDiagnosticError);
        }

        public void UpdateBitmaskComment(int bitIndex, string comment)
        {
            // The bitmask is looked up by Bitmask.Index, not by list position; an index with no
            // bitmask, or a null list, throws InvalidOperationException with the localized
            // message.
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

        private Bitmask GetBitmaskByIndex(int bitIndex)
        {
            if (Bitmasks is null)
                return null;
            // FirstOrDefault returns the first match, so if indices are duplicated only the
            // earliest bitmask is ever edited.
            return Bitmasks.FirstOrDefault(b => b.Index == bitIndex);
        }

        /// <summary>
        /// Routes one edited cell to the tag or, when bitIndex is given, to the bitmask with that
        /// index. Boolean fields take their value as text and ignore anything bool.TryParse
        /// rejects, and an unlisted update type throws ArgumentException.
        /// </summary>
        public void UpdateField(TagUpdateType updateType, string newValue, int? bitIndex = null)
        {
            switch (updateType)
            {
                case TagUpdateType.DataType:
                    // DataType exists only on the tag itself, so a bit-level edit or an empty
                    // value leaves it as it is.
                    if (bitIndex == null && !string.IsNullOrEmpty(newValue))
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
                    // Text that is not "true" or "false" (in any letter case) is treated as a
                    // read-variable edit instead.
                    if (bool.TryParse(newValue, out bool useBitmask))
                    {
                        UsingBitmask = useBitmask;

                        // Clear bitmasks if using mask is changed by user
                        if (!useBitmask)
                        {
                            // Only the bitmasks' text fields are cleared: the list, its Ls GUIDs
                            // and BitmaskExpanded stay, and switching bitmasks back on restores
                            // nothing.
                            foreach (var bitmask in Bitmasks ?? ImmutableList<Bitmask>.Empty)
                                bitmask.Clear();
                        }
                    }
                    else
                    {
                        // Tag valueread on variable column can be edited in bitmask section
                        if (bitIndex.HasValue)
                            UpdateBitmaskVariableRead(bitIndex.Value, newValue);
                        else
                            VariableRead = newValue;
                    }
                    break;
                case TagUpdateType.BitmaskExpanded:
                    if (bool.TryParse(newValue, out bool expanded))
                        BitmaskExpanded = expanded;
                    break;
                case TagUpdateType.IsBeingAdded:
                    if (bool.TryParse(newValue, out bool beingAdded))
                        IsBeingAdded = beingAdded;
                    break;
                case TagUpdateType.DiagnosticError:
                    if (bool.TryParse(newValue, out bool diagnosticError))
                        HasDiagnosticError = diagnosticError;
                    break;
                default:
                    throw new ArgumentException(nameof(updateType));
            }
        }

        /// <summary>
        /// Accepts decimal text, or hexadecimal text with a "0x", "0X" or "16#" prefix; a bare
        /// prefix, unparseable text or a negative result returns false with address 0.
        /// </summary>
        public static bool ParseTargetAddress(string value, out int address)
        {
            var parsed = false;
            address = 0;

            if (!string.IsNullOrEmpty(value))
            {
                // Both hex forms parse only the digits after the prefix; a bare "0x" or "16#"
                // never reaches TryParse, so parsed stays false.
                if (value.StartsWith("0x") || value.StartsWith("0X"))
                {
                    if (value.Length > 2)
                        parsed = int.TryParse(value.Substring(2, value.Length - 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address);
                }
                else if (value.StartsWith("16#"))
                {
                    if (value.Length > 3)
                        parsed = int.TryParse(value.Substring(3, value.Length - 3), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address);
                }
                else
                    parsed = int.TryParse(value, out address);
            }

            // Catches negatives from every form: "-5" passes the decimal parse (current culture,
            // sign allowed), and "0xFFFFFFFF" passes hex parsing as two's-complement -1. Both end
            // here as false with address 0.
            if (address < 0)
            {
                parsed = false;
                address = 0;
            }

            return parsed;
        }

        /// <summary>
        /// Built from the same fields that Equals checks plus TagGuid; all of them except TagGuid
        /// are settable, so editing a tag changes its hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(AddressInt);
            hash.Add(AddressName);
            hash.Add(VariableRead);
            hash.Add(VariableWrite);
            hash.Add(Comment);
            hash.Add(FunctionCode);
            hash.Add(Access);
            hash.Add(DataType);
            hash.Add(UsingBitmask);
            foreach (var bm in Bitmasks ?? ImmutableList<Bitmask>.Empty)
                hash.Add(bm);
            hash.Add(BitmaskExpanded);
            hash.Add(TagGuid);
            hash.Add(IsEnabled);

            return hash.ToHashCode();
        }

        /// <summary>
        /// Compares field by field with ordinal string matching; with compareGuid false, a copy
        /// with a different TagGuid can match on content alone. IsBeingAdded, HasDiagnosticError,
        /// CanUseBitmasks and the Ls GUIDs are not compared.
        /// </summary>
        public bool Equals(object obj, bool compareGuid)
        {
            if (!(obj is Tag other))
                return false;

            if (compareGuid && other.TagGuid != TagGuid)
                return false;

            if (other.AddressInt != AddressInt)
                return false;

            if (!string.Equals(other.AddressName, AddressName, StringComparison.Ordinal))
                return false;

            if (!string.Equals(other.VariableRead, VariableRead, StringComparison.Ordinal))
                return false;

            if (!string.Equals(other.VariableWrite, VariableWrite, StringComparison.Ordinal))
                return false;

            if (other.Access != Access)
                return false;

            if (!string.Equals(other.DataType, DataType, StringComparison.Ordinal))
                return false;

            if (!string.Equals(other.Comment, Comment, StringComparison.Ordinal))
                return false;

            if (other.UsingBitmask != UsingBitmask)
                return false;

            if (other.BitmaskExpanded != BitmaskExpanded)
                return false;

            if (!string.Equals(other.FunctionCode, FunctionCode, StringComparison.Ordinal))
                return false;

            if (!Equals(other.IsEnabled, IsEnabled))
                return false;

            // A side with no bitmask list is compared as an empty list.
            if (Bitmasks == null && other.Bitmasks == null)
                return true;

            var bitmasks1 = Bitmasks ?? ImmutableList<Bitmask>.Empty;
            var bitmasks2 = other.Bitmasks ?? ImmutableList<Bitmask>.Empty;

            var len = bitmasks1.Count;
            if (bitmasks2.Count != len)
                return false;
            if (len == 0)
                return true;

            // Bitmasks are matched by list position, so the same bits in a different order count
            // as a change.
            for (var index = 0; index < len; index++)
            {
                var x = bitmasks1[index];
                var y = bitmasks2[index];

                if (x.Index != y.Index)
                    return false;

                if (!string.Equals(x.Address, y.Address, StringComparison.Ordinal))
                    return false;

                if (!string.Equals(x.VariableRead, y.VariableRead, StringComparison.Ordinal))
                    return false;

                if (!string.Equals(x.VariableWrite, y.VariableWrite, StringComparison.Ordinal))
                    return false;

                if (!string.Equals(x.Comment, y.Comment, StringComparison.Ordinal))
                    return false;

                if (!string.Equals(x.FunctionCode, y.FunctionCode, StringComparison.Ordinal))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Default equality includes TagGuid, so two separately constructed tags never match, even
        /// with identical content.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj, true);
        }

        /// <summary>
        /// Returns a shallow clone with the same TagGuid. The bitmask list is rebuilt with fresh
        /// Bitmask objects, Ls GUIDs included, only when CanUseBitmasks holds and the bitmasks are
        /// in use or carry data. Otherwise both tags share one list and one set of Bitmask objects,
        /// so a bitmask edit through either tag shows in both.
        /// </summary>
        public Tag FastCopy()
        {
            var newTag = (Tag)MemberwiseClone();

            if (CanUseBitmasks)
            {
                // Bitmasks passed by reference is not reliable since they are classes
                // and they can be updated by user before consuming the copy of bitmask.
                if (Bitmasks is not null && (HasActiveBitmasks || UsingBitmask))
                {
                    var bitmasks = new Bitmask[Bitmasks.Count];

                    for (var i = 0; i < Bitmasks.Count; i++)
                    {
                        var bm = Bitmasks[i];
                        bitmasks[i] = new Bitmask(bm.Index, bm.Address, 
                            bm.VariableRead, bm.VariableWrite, bm.Comment, bm.FunctionCode) 
                        { 
                            LsVariableRead = bm.LsVariableRead, LsVariableWrite = bm.LsVariableWrite 
                        };
                    }

                    newTag.Bitmasks = ImmutableList.Create(bitmasks);
                }
            }

            return newTag;
        }

        public override string ToString()
        {
            return $"Tag:Addr={AddressName},DT={DataType},UID={TagGuid},FC={FunctionCode},UseBm={UsingBitmask};";
        }
    }
}
