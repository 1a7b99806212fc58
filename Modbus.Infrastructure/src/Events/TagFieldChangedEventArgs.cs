/*
 * Carries a change a register row makes to one field of its tag: the tag, the new value as text,
 * which field, and for a bit of a bitmask its index.
 */
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;

namespace Modbus.Infrastructure.Presentation.Events
{
    internal class TagFieldChangedEventArgs : EventArgs
    {
        public TagFieldChangedEventArgs(Tag? tag, string? newValue, TagUpdateType updateType, bool isBitElement, int? bitIndex = null)
        {
            Tag = tag;
            NewValue = newValue;
            UpdateType = updateType;
            IsBitElement = isBitElement;
            BitIndex = bitIndex;
        }

        public Tag? Tag { get; }
        public string? NewValue { get; }
        public TagUpdateType UpdateType { get; }
        public bool IsBitElement { get; }
        public int? BitIndex { get; }
    }
}
