using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;

namespace Modbus.Domain.Aggregates.Base
{
    /// <summary>
    /// Represents a collection of Tag ValueObjects.
    /// Provides methods for manipulating and retrieving tags.
    /// </summary>
    internal interface ITagAggregate : IAggregate
    {
        /// <summary>
        /// Checks if a tag exists in the collection.
        /// </summary>
        /// <param name="tag">The tag to check for existence.</param>
        /// <returns>True if the tag exists, false otherwise.</returns>
        bool DoesTagExist(Tag tag);

        /// <summary>
        /// Adds a tag to the collection.
        /// </summary>
        /// <param name="tag">The tag to add.</param>
        void AddTag(Tag tag);

        /// <summary>
        /// Initializes the collection with a set of tags.
        /// </summary>
        /// <param name="tagList">The collection of tags to add.</param>
        void AddTags(IEnumerable<Tag>? tagList);

        /// <summary>
        /// Removes a specific tag from the collection.
        /// </summary>
        /// <param name="tag">The tag to remove.</param>
        void RemoveTag(Tag tag);

        /// <summary>
        /// Removes a list of tags from the collection.
        /// </summary>
        /// <param name="tagList">The list of tags to remove.</param>
        void RemoveTags(IList<Tag>? tagList);
        /// <summary>
        ///     Clear the tags from the block
        ///     This is not the same as deleting tags
        ///     This basically creates a copy of the block without any tags.
        /// </summary>
        void ClearTags();
        /// <summary>
        /// Gets all tags in the collection.
        /// </summary>
        /// <returns>A list containing all tags.</returns>
        List<Tag> GetAllTags();

        /// <summary>
        /// Gets all valid tags in the collection.
        /// </summary>
        /// <returns>A list containing all valid tags.</returns>
        List<Tag> GetValidTags();

        /// <summary>
        /// Stored combined value; the byte and word accessors below split it into its two halves.
        /// </summary>
        ModbusOrders ByteWordOrder { get; set; }
        /// <summary>
        /// Sets ByteWordOrder from the two separate orders.
        /// </summary>
        void SetByteWordOrder(ByteOrder byteOrder, WordOrder wordOrder);
        ByteOrder GetByteOrder();
        WordOrder GetWordOrder();

        /// <summary>
        /// Kept as text; GetStartAddress parses it and gives -1 on failure.
        /// </summary>
        string StartAddress { get; set; }
        int GetStartAddress();

        /// <summary>
        /// Starts at 0 in TagAggregateBase.
        /// </summary>
        int MaxRegistersCount { get; set; }
    }
}
