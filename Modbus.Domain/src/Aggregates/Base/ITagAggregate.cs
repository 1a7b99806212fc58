/*
 * Contract for components that own tags keyed by Guid, so a second tag with the same Guid is not
 * stored. It adds a start address that is held as text and parsed on demand, a register limit, and
 * one stored value that encodes both the byte order and the word order. The order accessors split
 * and rebuild that combined value, so ByteWordOrder and the SetByteWordOrder, GetByteOrder and
 * GetWordOrder methods always describe the same setting.
 */
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;

namespace Modbus.Domain.Aggregates.Base
{
    internal interface ITagAggregate : IAggregate
    {
        /// <summary>
        /// Checks whether the tag already exists in the List of Tags.
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        bool DoesTagExist(Tag tag);
        /// <summary>
        /// Adds the Tag to the List of Tags.
        /// </summary>
        /// <param name="tag"></param>
        void AddTag(Tag tag);
        /// <summary>
        /// Adds List of Tags.
        /// </summary>
        /// <param name="tagList"></param>
        void AddTags(IEnumerable<Tag> tagList);
        /// <summary>
        /// Removes Tag from the List.
        /// </summary>
        /// <param name="tag"></param>
        void RemoveTag(Tag tag);
        /// <summary>
        /// Removes List of Tags.
        /// </summary>
        /// <param name="tagList"></param>
        void RemoveTags(IList<Tag> tagList);
        /// <summary>
        /// Clears the List of Tags.
        /// </summary>
        void ClearTags();
        /// <summary>
        /// Gets all the tags.
        /// </summary>
        /// <returns></returns>
        List<Tag> GetAllTags();
        /// <summary>
        /// Gets the Valid tags.
        /// </summary>
        /// <returns></returns>
        List<Tag> GetValidTags();
        /// <summary>
        /// Gets the Byte and Word order.
        /// </summary>
        ModbusOrders ByteWordOrder { get; set; }
        /// <summary>
        /// Sets the byte and word order.
        /// </summary>
        /// <param name="byteOrder"></param>
        /// <param name="wordOrder"></param>
        void SetByteWordOrder(ByteOrder byteOrder, WordOrder wordOrder);
        /// <summary>
        /// Gets the Byte order from the ModbusOrders.
        /// </summary>
        /// <returns></returns>
        ByteOrder GetByteOrder();
        /// <summary>
        /// Gets the Word order from the ModbusOrders.
        /// </summary>
        /// <returns></returns>
        WordOrder GetWordOrder();
        /// <summary>
        /// Sets the Starting Address.
        /// </summary>
        string StartAddress { get; set; }
        /// <summary>
        /// Gets the Starting Address as int.
        /// </summary>
        /// <returns></returns>
        int GetStartAddress();
        /// <summary>
        /// Gets or sets the count of MaxRegisters.
        /// </summary>
        int MaxRegistersCount { get; set; }
    }
}
