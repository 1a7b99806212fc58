using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;
using ValueType = Modbus.Domain.Enums.ValueType;


namespace Modbus.Domain.Aggregates.Base
{
    /// <summary>
    /// Represents a base class for aggregates containing collections of Tag value objects.
    /// Provides methods for managing and manipulating tags.
    /// </summary>
    internal abstract class TagAggregateBase : AggregateBase, ITagAggregate
    {

        /// <summary>
        /// Gets or sets the start address.
        /// </summary>
        public string StartAddress { get; set; } = "0";

        /// <summary>
        /// Gets the start address as an integer.
        /// </summary>
        /// <returns>The start address as an integer, or -1 if parsing fails.</returns>
        public int GetStartAddress()
        {
            // Returns -1 for empty, non-numeric or out-of-range text, so callers must test for it
            // before using the value as an address.
            return int.TryParse(StartAddress, out int value) ? value : -1;
        }

        /// <summary>
        /// Gets or sets the byte word order.
        /// </summary>
        public ModbusOrders ByteWordOrder { get; set; } = ModbusOrders.ORDER_NATIVE;

        /// <summary>
        /// Gets or sets the maximum registers count.
        /// </summary>
        public int MaxRegistersCount { get; set; } = 0;

        /// <summary>
        /// Gets or sets the collection of Tag value objects associated with this aggregate.
        /// </summary>
        [DoNotCompare]
        protected Dictionary<Guid, Tag> Tags { get; set; } = [];

        protected TagAggregateBase() { }

        protected TagAggregateBase(Guid componentUId, string instanceName, string componentPath, Type controllerType) :
            base(componentUId, instanceName, componentPath, controllerType)
        { }

        /// <summary>
        /// Gets a list of all tags in the collection.
        /// </summary>
        /// <returns>A list of Tag value objects.</returns>
        public List<Tag> GetAllTags()
        {
            return Tags.Values.ToList();
        }

        /// <summary>
        /// Gets a list of valid tags - those with a valid address.
        /// </summary>
        /// <returns>A list of valid Tag value objects.</returns>
        public List<Tag> GetValidTags()
        {
            // Order follows the dictionary enumeration, not tag address.
            return [.. Tags.Values.Where(x => x.IsAddressValid)];
        }

        /// <summary>
        /// Adds the specified Tags to the collection.
        /// </summary>
        /// <param name="tagList">The collection of Tags to add.</param>
        public virtual void AddTags(IEnumerable<Tag>? tagList)
        {
            if (tagList != null)
            {
                foreach (var tag in tagList)
                {
                    AddTag(tag);
                }
            }
        }

        /// <summary>
        /// Checks if the specified Tag exists in the collection.
        /// </summary>
        /// <param name="tag">The Tag to check.</param>
        /// <returns>True if the Tag exists; otherwise, false.</returns>
        public bool DoesTagExist(Tag tag)
        {
            // Identity is the TagGuid alone; two tags with the same address but different Guids
            // both fit.
            return Tags.TryGetValue(tag.TagGuid, out _);
        }

        /// <summary>
        /// Adds the specified Tag to the collection if it does not already exist.
        /// </summary>
        /// <param name="tag">The Tag to add.</param>
        public virtual void AddTag(Tag tag)
        {
            if (!DoesTagExist(tag))
            {
                // Duplicates by TagGuid are ignored silently, so the first tag added wins.
                Tags.Add(tag.TagGuid, tag);
            }
        }

        /// <summary>
        /// Removes the specified Tag from the collection.
        /// </summary>
        /// <param name="tag">The Tag to remove.</param>
        public void RemoveTag(Tag tag)
        {
            // Removing a tag that is absent does nothing.
            Tags.Remove(tag.TagGuid);
        }

        /// <summary>
        /// Removes multiple Tags from the collection.
        /// </summary>
        /// <param name="tagList">The list of Tags to remove.</param>
        public void RemoveTags(IList<Tag>? tagList)
        {
            if (tagList != null)
            {
                foreach (var tag in tagList)
                {
                    Tags.Remove(tag.TagGuid);
                }
            }
        }
        /// <summary>
        ///     Clear the tags from the block
        ///     This is not the same as deleting tags
        ///     This basically creates a copy of the block without any tags
        /// 
        /// </summary>
        public void ClearTags()
        {
            Tags.Clear();
        }

        /// <summary>
        /// Compares this object with another for equality.
        /// </summary>
        /// <param name="other">The object to compare with.</param>
        /// <returns>True if the objects are equal, otherwise false.</returns>
        public override bool CompareWith(IAggregate other)
        {
            // Tags are excluded from the reflective pass, so they are compared separately here.
            var root = base.CompareWith(other);
            // When other is not an ITagAggregate its list is null and the result is false unless
            // this list is also null.
            return root && TagsEqual(GetAllTags(), (other as ITagAggregate)?.GetAllTags());
        }


        /// <summary>
        /// Both lists are sorted in place; callers passing lists they keep will see their order
        /// changed.
        /// </summary>
        public static bool TagsEqual(List<Tag> listA, List<Tag> listB)
        {
            // Check for reference equality
            if (ReferenceEquals(listA, listB))
                return true;

            // Check for null values
            if (listA == null || listB == null)
                return false;

            // Check if lists are the same length
            var count = listA.Count;
            if (count != listB.Count)
                return false;

            // Quick check for empty lists
            if (count == 0)
                return true;

            // Sort both lists
            listA.Sort(CompareTags); //Sorted on address because it only deals with integers
            // Tags sharing an address are ordered by TagGuid, so equal sets pair the same tags.
            listB.Sort(CompareTags);

            // Compare elements for small lists
            if (count < 500)
            {
                // Below 500 elements a plain loop is used; at 500 or more the work is split across
                // threads.
                for (int i = 0; i < count; i++)
                {
                    if (!listA[i].Equals(listB[i], false))
                        return false;
                }
            }
            else
            {
                // Compare elements for large lists
                var equal = true;
                Parallel.For(0, count, (i, state) =>
                {
                    if (!listA[i].Equals(listB[i], false))
                    {
                        // Only false is ever written, so concurrent writes from several iterations
                        // agree.
                        equal = false;
                        // Stop ends scheduling of further iterations early; ones already running
                        // still finish.
                        state.Stop();
                    }
                });
                return equal;
            }
            return true;
        }
        private static int CompareTags(Tag x, Tag y)
        {
            var result = x.AddressInt.CompareTo(y.AddressInt);
            return result != 0 ? result : x.TagGuid.CompareTo(y.TagGuid);
        }
        public void SetByteWordOrder(ByteOrder byteOrder, WordOrder wordOrder)
        {
            // Byte native and word native gives NATIVE; word swap alone gives SWAP_WORDS; byte
            // swap alone gives SWAP_BYTES; both swapped gives SWAP_ALL.
            ByteWordOrder = byteOrder == ByteOrder.Native ? (wordOrder == WordOrder.Native ? ModbusOrders.ORDER_NATIVE : ModbusOrders.ORDER_SWAP_WORDS) : (wordOrder == WordOrder.Native ? ModbusOrders.ORDER_SWAP_BYTES : ModbusOrders.ORDER_SWAP_ALL);
        }
        public ByteOrder GetByteOrder()
        {
            // The byte order is swapped only for SWAP_BYTES and SWAP_ALL.
            return ((ByteWordOrder == ModbusOrders.ORDER_NATIVE) || (ByteWordOrder == ModbusOrders.ORDER_SWAP_WORDS)) ? ByteOrder.Native : ByteOrder.Swap;
        }
        public WordOrder GetWordOrder()
        {
            // The word order is swapped only for SWAP_WORDS and SWAP_ALL.
            return ((ByteWordOrder == ModbusOrders.ORDER_NATIVE) || (ByteWordOrder == ModbusOrders.ORDER_SWAP_BYTES)) ? WordOrder.Native : WordOrder.Swap;
        }

        public override void Dispose()
        {
            Tags.Clear();
            // TrimExcess frees the dictionary's storage, which Clear alone keeps.
            Tags.TrimExcess();
            base.Dispose();
        }
    }
}
