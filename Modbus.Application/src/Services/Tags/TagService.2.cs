/*
 * Manages tags stored in an ITagAggregate by combining configuration lookups with address
 * allocation. The constructor creates its own configuration service and passes that same instance
 * to the allocator, so both always see the same type tables. Adding tags and changing a tag's
 * address both go through TryAddTags, which asks the allocator for free, aligned addresses around
 * the tags already in the model. Address-span queries turn a tag's data type into a register count
 * through the configuration.
 */
using System.Linq;
using System.Collections.Generic;
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;

namespace Modbus.Application.Services.Tags
{
    /// <summary>
    /// Service for managing Modbus tags within a model and device.
    /// </summary>
    internal class TagService : ITagService
    {
        public ITagConfigurationService TagConfig { get; }
        public ITagAllocationService TagAllocator { get; }
        public TagServiceType ServiceType { get; init; }

        public TagService()
        {
            TagConfig = new TagConfigurationService();
            TagAllocator = new TagAllocationService(TagConfig);
            ServiceType = TagServiceType.Slave;
        }

        /// <summary>
        /// A null tag counts as valid. Otherwise the address must be a multiple of the type's
        /// alignment, so address 5 fails for a type with alignment 2. An unknown type throws.
        /// </summary>
        public virtual bool IsTagValid(Tag? tag)
        {
            if (tag == null)
            {
                return true;
            }

            var alignment = TagConfig.GetAlignment(tag.DataType);
            return tag.AddressInt % alignment == 0;
        }

        /// <summary>
        /// Side effect: valid tags whose last register lies below startAddress are removed from the
        /// model before the allocation call. A null model returns an empty list and changes
        /// nothing.
        /// </summary>
        protected List<Tag> TryAddTags(ITagAggregate? model, int firstAddress, string dataType, int tagCount, int startAddress)
        {
            if (model != null)
            {
                var tags = model.GetValidTags();
                var tagsToProceed = tags.Where(t => t.AddressInt + TagConfig.GetRegisterSize(t.DataType) - 1 < startAddress).ToList();
                model.RemoveTags(tagsToProceed);

                return TagAllocator.AllocateTags(tags.AsReadOnly(), dataType, tagCount, startAddress, firstAddress);
            }

            return new List<Tag>();
        }

        /// <summary>
        /// The returned list is the same one added to the model. It is empty when the model is null
        /// or tagCount is below 1.
        /// </summary>
        public virtual List<Tag> AddTags(ITagAggregate model, int firstAddress, string dataType, int tagCount, int startAddress)
        {
            var tagsToAdd = TryAddTags(model, firstAddress, dataType, tagCount, startAddress);
            if (tagsToAdd.Any())
            {
                model?.AddTags(tagsToAdd);
                return tagsToAdd;
            }
            else
            {
                return tagsToAdd;
            }
        }

        public virtual bool UpdateTag(ITagAggregate model, Tag tag, string value, TagUpdateType updateType, int? bitIndex = null)
        {
            if (model == null)
            {
                return false;
            }
            if (updateType == TagUpdateType.Address)
            {
                bool success = false;
                // A negative start address rejects the update without removing the tag.
                var startAddress = model.GetStartAddress();
                // 'value' is the potential new address as a string
                // ValidationService.ParseAddress handles basic format validation and conversion
                if (ValidationService.ParseAddress(value, out int newAddress) && startAddress >= 0)
                {
                    model.RemoveTag(tag);
                    // The allocator scans from the requested address and aligns it, so the update
                    // succeeds only if that exact address is aligned and free. For example, a
                    // request for 5 on an alignment-2 type yields 6 and fails. The tag is added
                    // back either way and keeps its old address on failure.
                    var taggedAdded = TryAddTags(model, newAddress, tag.DataType, 1, startAddress);
                    if (taggedAdded.Count == 1 && taggedAdded[0].AddressInt == newAddress)
                    {
                        tag.AddressInt = newAddress;
                        success = true;
                    }

                    model.AddTag(tag);
                }

                return success;
            }
            if (updateType == TagUpdateType.Delete)
            {
                model.RemoveTag(tag);
                return true;
            }

            tag.UpdateField(updateType, value, bitIndex);
            // Field updates report true, except BitMask updates, which are applied but return
            // false.
            return updateType != TagUpdateType.BitMask;
        }

        public void ApplyNewStartAddress(ITagAggregate model, int startAddress)
        {
            if (model != null)
            {
                // Shifts every valid tag by the same offset so the lowest address becomes
                // startAddress. No limit is checked here, and CanChangeStartAddress is the
                // separate check against MaxRegisters.
                TagAllocator.Reallocate(model.GetValidTags().AsReadOnly(), startAddress);
            }
        }

        /// <summary>
        /// Gets maximal used address based on available tags and start address.
        /// </summary>
        public int GetMaximumUsedAddress(IEnumerable<Tag> tags, int startAddress)
        {
            // Uses the last non-null tag in sequence order, not the highest address. The result is
            // one past its final register, so a 2-register tag at 10 gives 12.
            var lastTag = tags.LastOrDefault(x => x != null);
            if (lastTag == null)
                return startAddress; // Return the start address if no valid tags exist

            return lastTag.AddressInt + TagConfig.GetRegisterSize(lastTag.DataType);
        }

        public int GetMaximumUsedEndAddress(Tag tag)
        {
            // Like GetMaximumUsedAddress, this is an exclusive end: the tag's address plus its
            // register count.
            var size = TagConfig.GetRegisterSize(tag.DataType);
            return tag.AddressInt + size;
        }

        /// <summary>
        /// Gets register size based on tag type.
        /// </summary>
        public int GetRegisterSize(string type) => TagConfig.GetRegisterSize(type);


        /// <summary>
        /// Determines whether the start address can be changed to the specified value.
        /// </summary>
        public bool CanChangeStartAddress(ITagAggregate model, int startAddress)
        {
            // A null model reports that the start address cannot be changed.
            if (model == null)
            {
                return false;
            }

            var tags = model.GetValidTags();

            return TagAllocator.CanChangeStartAddress(tags.AsReadOnly(), startAddress);
        }
    }
}
