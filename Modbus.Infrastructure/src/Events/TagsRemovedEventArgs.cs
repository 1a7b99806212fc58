/*
 * The tags a register map removed, and for bits of a bitmask their index.
 */
using Modbus.Domain.ValueObjects;

namespace Modbus.Infrastructure.Presentation.Events
{
    internal class TagsRemovedEventArgs : EventArgs
    {
        public TagsRemovedEventArgs(IList<Tag> tags, bool isBitElement, int? bitIndex = null)
        {
            Tags = tags;
            IsBitElement = isBitElement;
            BitIndex = bitIndex;
        }

        public IList<Tag> Tags { get; }
        public bool IsBitElement { get; }
        public int? BitIndex { get; }
    }
}
