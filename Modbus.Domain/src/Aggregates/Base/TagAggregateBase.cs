/*
 * Adds to the base aggregate a tag dictionary keyed by Guid, a start address, a register limit and
 * one combined byte-and-word order. A tag is added only if its Guid is absent. Comparison runs the
 * base property check first, then sorts both tag lists by address and compares them element by
 * element. The order is stored as one ModbusOrders value and split back into a ByteOrder and a
 * WordOrder on demand.
 */
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;

namespace Modbus.Domain.Aggregates.Base
{
    internal abstract class TagAggregateBase : AggregateBase, ITagAggregate
    {
        public string StartAddress { get; set; } = "0";
        public ModbusOrders ByteWordOrder { get; set; }
        public int MaxRegistersCount { get; set; }

        /// <summary>
        /// Because this is protected, TypeDescriptor does not list it, so CompareWith checks tags
        /// separately through TagsEqual.
        /// </summary>
        [DoNotCompare]
        protected Dictionary<Guid, Tag> Tags { get; set; } = [];

        protected TagAggregateBase()
        {
        }

        protected TagAggregateBase(Guid componentUId, string instanceName, string componentPath, Type controllerType)
            : base(componentUId, instanceName, componentPath, controllerType)
        {
        }

        public int GetStartAddress()
        {
            // Any text that does not parse as an int returns -1, for example "", "abc" or "0x10",
            // so callers must treat -1 as no address.
            if (!int.TryParse(StartAddress, out int address))
                return -1;
            return address;
        }

        public List<Tag> GetAllTags()
        {
            // Returns a new list on each call, so sorting it does not reorder the dictionary.
            return [.. Tags.Values];
        }

        public List<Tag> GetValidTags()
        {
            return [.. Tags.Values.Where(x => x.IsAddressValid)];
        }

        public virtual void AddTags(IEnumerable<Tag>? tagList)
        {
            if (tagList == null) return;
            foreach (Tag tag in tagList)
                AddTag(tag);
        }

        public bool DoesTagExist(Tag tag)
        {
            return Tags.TryGetValue(tag.TagGuid, out _);
        }

        public virtual void AddTag(Tag tag)
        {
            // A Guid that already exists is ignored, and the stored tag is kept.
            if (DoesTagExist(tag)) return;
            Tags.Add(tag.TagGuid, tag);
        }

        public void RemoveTag(Tag tag)
        {
            Tags.Remove(tag.TagGuid);
        }

        public void RemoveTags(IList<Tag>? tagList)
        {
            if (tagList == null) return;
            foreach (var tag in tagList)
            {
                Tags.Remove(tag.TagGuid);
            }
        }

        public void ClearTags()
        {
            Tags.Clear();
        }

        public override bool CompareWith(IAggregate other)
        {
            if (!base.CompareWith(other))
                return false;
            // If the other aggregate has no tags interface, null is passed, and TagsEqual then
            // returns false.
            return TagsEqual(GetAllTags(), (other as ITagAggregate)?.GetAllTags()!);
        }

        public static bool TagsEqual(List<Tag> listA, List<Tag> listB)
        {
            // The same reference, or both null, counts as equal before any counting or sorting.
            if (listA == listB) return true;
            if (listA == null || listB == null) return false;

            int count = listA.Count;
            if (count != listB.Count) return false;

            if (count == 0) return true;

            // The lists are sorted in place, so callers passing their own lists see them reordered
            // by AddressInt.
            listA.Sort((x, y) => x.AddressInt.CompareTo(y.AddressInt));
            listB.Sort((x, y) => x.AddressInt.CompareTo(y.AddressInt));

            // Below 500 tags a plain loop stops at the first mismatch; at 500 or more,
            // Parallel.For checks the pairs concurrently, and state.Stop halts any further
            // iterations once one fails.
            const int parallelThreshold = 500;
            if (count < parallelThreshold)
            {
                for (int i = 0; i < count; i++)
                {
                    if (!TagMatches(listA, listB, i)) return false;
                }
                return true;
            }

            bool equal = true;
            Parallel.For(0, count, (i, state) =>
            {
                if (!TagMatches(listA, listB, i))
                {
                    equal = false;
                    state.Stop();
                }
            });
            return equal;
        }

        // Tags sharing one address may sit in any order after sorting, so an unmatched tag is
        // accepted when both lists hold the same number of equal tags at that address.
        private static bool TagMatches(List<Tag> listA, List<Tag> listB, int i)
        {
            Tag tag = listA[i];
            if (tag.Equals(listB[i], false)) return true;
            int address = tag.AddressInt;
            int inA = listA.Count(t => t.AddressInt == address && tag.Equals(t, false));
            int inB = listB.Count(t => t.AddressInt == address && tag.Equals(t, false));
            return inA == inB;
        }

        /// <summary>
        /// Sets the Byte and Word Order from the ModbusOrders.
        /// </summary>
        /// <param name="byteOrder"></param>
        /// <param name="wordOrder"></param>
        public void SetByteWordOrder(ByteOrder byteOrder, WordOrder wordOrder)
        {
            // Mapping: Native+Native gives NATIVE, Native+Swap gives SWAP_WORDS, Swap+Native gives
            // SWAP_BYTES, and Swap+Swap gives SWAP_ALL.
            if (byteOrder == ByteOrder.Native)
            {
                ByteWordOrder = wordOrder == WordOrder.Native
                    ? ModbusOrders.ORDER_NATIVE
                    : ModbusOrders.ORDER_SWAP_WORDS;
                return;
            }

            ByteWordOrder = wordOrder == WordOrder.Native
                ? ModbusOrders.ORDER_SWAP_BYTES
                : ModbusOrders.ORDER_SWAP_ALL;
        }

        /// <summary>
        /// Gets the Byte order from the ModbusOrder.
        /// </summary>
        /// <returns></returns>
        public ByteOrder GetByteOrder()
        {
            // Inverts the mapping in SetByteWordOrder, so setting and then reading returns the
            // same pair.
            return ByteWordOrder is ModbusOrders.ORDER_NATIVE or ModbusOrders.ORDER_SWAP_WORDS
                ? ByteOrder.Native
                : ByteOrder.Swap;
        }

        /// <summary>
        /// Gets the Word order from the ModbusOrder.
        /// </summary>
        /// <returns></returns>
        public WordOrder GetWordOrder()
        {
            return ByteWordOrder is ModbusOrders.ORDER_NATIVE or ModbusOrders.ORDER_SWAP_BYTES
                ? WordOrder.Native
                : WordOrder.Swap;
        }

        public override void Dispose()
        {
            // Clearing and then trimming frees the dictionary's storage before the base disposal
            // runs.
            Tags.Clear();
            Tags.TrimExcess();
            base.Dispose();
        }
    }
}
