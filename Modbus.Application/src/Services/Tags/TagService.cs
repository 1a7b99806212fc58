/*
 * Manages the data points of a tag aggregate on behalf of callers. It creates a configuration
 * service and an allocator that shares that same configuration instance, so Initialize on
 * TagConfig changes every later allocation. Adding points first drops points that end below the
 * start address, then asks the allocator for a free block. Address edits reuse that path as a
 * probe, checking that the point fits exactly where requested. Start-address changes are checked
 * and applied through the allocator.
 */
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;

namespace Modbus.Application.Services.Tags;

/// <summary>
/// Provides services for managing and allocating tags in the Modbus application.
/// </summary>
/// <remarks>The <see cref="TagService"/> class is designed to handle the configuration, allocation, and
/// modification of tags, which are essential for Modbus communication. It initializes configuration and allocation
/// services, ensuring that tag addresses are valid and allocated correctly. This service is crucial for applications
/// that interact with Modbus devices, as it maintains the integrity and organization of tags.</remarks>
internal class TagService : ITagService
{
    /// <summary>
    /// Tag configuration service
    /// </summary>
    public ITagConfigurationService TagConfig { get; }

    /// <summary>
    /// Tag allocation service
    /// </summary>
    public ITagAllocationService TagAllocator { get; }

    /// <summary>
    /// Type of the tag service (slave or master).
    /// </summary>
    public TagServiceType ServiceType { get; init; }

    /// <summary>
    /// Constructor.
    /// </summary>
    public TagService()
    {
        TagConfig = new TagConfigurationService();
        TagAllocator = new TagAllocationService(TagConfig);
        // Slave is the default. Because the property is init-only, an object initializer can
        // override it after this constructor runs.
        ServiceType = TagServiceType.Slave;
    }

    #region ITagService Members

    /// <summary>
    /// Check tag address validity.
    /// </summary>
    /// <param name="tag">Tag.</param>
    /// <returns>True when tag address is valid.</returns>
    public virtual bool IsTagAddressValid(Tag? tag)
    {
        if (tag == null)
        {
            // A null tag counts as valid.
            return true;
        }

        int alignment = TagConfig.GetAlignment(tag.DataType);
        // Unknown data types throw from GetAlignment. Example: a DWORD (alignment 2) at 3 gives 3
        // % 2 = 1, so it is invalid.
        return (tag.AddressInt % alignment) == 0;
    }

    /// <summary>
    /// Validates the input parameters for adding a tag.
    /// </summary>
    /// <remarks>This method checks that the provided tag parameters are within acceptable bounds before
    /// adding the tag.</remarks>
    /// <param name="model">The model to which the tags are to be added.</param>
    /// <param name="firstAddress">The address of the first tag to be added.</param>
    /// <param name="dataType">The type of data for the tags.</param>
    /// <param name="tagCount">The number of tags to add.</param>
    /// <param name="startAddress">The starting address for the tags.</param>
    /// <returns>A tuple containing a list of added tags and a list of tags that were removed.
    /// An item is <see langword="null"/> when its list would be empty.</returns>
    protected Tuple<List<Tag>?, List<Tag>?> TryAddTags(ITagAggregate? model, int firstAddress, string dataType, int tagCount, int startAddress)
    {
        List<Tag>? removed = null;
        List<Tag>? added = null;

        // A null model gives (null, null).
        if (model != null)
        {
            // Calculate ranges of existing reserved addresses
            List<Tag> existingTags = model.GetValidTags();

            // Tags that fall below the original address (should be removed)
            removed = existingTags.Where(t => (t.AddressInt + TagConfig.GetRegisterSize(t.DataType) - 1) < startAddress).ToList();

            // Remove all invalid tags
            model.RemoveTags(removed);

            // Allocate tags to tag aggregate model
            added = TagAllocator.AllocateTags(existingTags.AsReadOnly(), dataType, tagCount, startAddress, firstAddress);
        }

        // Empty lists are returned as null, so callers test for null and not for Count.
        if (removed != null && removed.Count == 0)
        {
            removed = null;
        }

        if (added != null && added.Count == 0)
        {
            added = null;
        }

        // return back to user
        return new(added, removed);
    }

    /// <summary>
    /// Add tags.
    /// </summary>
    /// <param name="model">The model to which the tags are to be added.</param>
    /// <param name="firstAddress">The address of the first tag to be added.</param>
    /// <param name="dataType">The type of data for the tags.</param>
    /// <param name="tagCount">The number of tags to add.</param>
    /// <param name="startAddress">The starting address for the tags.</param>
    /// <returns>A tuple containing a list of added tags and a list of tags that were removed.
    /// An item is <see langword="null"/> when its list would be empty.</returns>
    public virtual Tuple<List<Tag>?, List<Tag>?> AddTags(ITagAggregate? model, int firstAddress, string dataType, int tagCount, int startAddress)
    {
        // This call only computes the result and already removes out-of-range points from the
        // model. Nothing is added to the model until the next step.
        Tuple<List<Tag>?, List<Tag>?> result = TryAddTags(model, firstAddress, dataType, tagCount, startAddress);

        // Add new tags to tag aggregate model
        model?.AddTags(result.Item1);

        return result;
    }

    /// <summary>
    /// Update tag value.
    /// </summary>
    /// <param name="model">Tag aggregate.</param>
    /// <param name="tag">Tag to be updated.</param>
    /// <param name="value">New value.</param>
    /// <param name="updateType">Invoke type.</param>
    /// <param name="bitIndex">Bit index.</param>
    /// <returns>New start address should be stored/used</returns>
    public virtual bool UpdateTag(ITagAggregate? model, Tag tag, string value, TagUpdateType updateType, int? bitIndex = null)
    {
        if (model == null)
        {
            // Without a model no field is changed and false is returned.
            return false;
        }

        // Check address conflicts
        if (updateType == TagUpdateType.Address)
        {
            bool success = false;
            // A negative start address makes the edit fail without changing anything.
            int startAddress = model.GetStartAddress();

            if (ValidationService.ParseAddress(value, out int address) && startAddress >= 0)
            {
                // The tag is taken out first so its own old range does not count as a conflict.
                model.RemoveTag(tag);

                // Allocate tags to tag aggregate model
                Tuple<List<Tag>?, List<Tag>?> result = TryAddTags(model, address, tag.DataType, 1, startAddress);

                // Conflicted address?
                if (result.Item1 != null && result.Item1.Count == 1 && result.Item1[0].AddressInt == address)
                {
                    // Set new address
                    tag.AddressInt = address;
                    // Success needs the allocator to place the single probed point exactly at the
                    // requested address. A conflict or an unaligned request moves it elsewhere.
                    // Example: a DWORD requested at 5 is aligned to 6, so the edit fails. The
                    // probed point is never added.
                    success = true;
                }

                // The tag goes back into the model whether or not the edit succeeded. Its address
                // changes only on success.
                model.AddTag(tag);
            }

            return success;
        }
        else if (updateType == TagUpdateType.Delete)
        {
            model.RemoveTag(tag);
            // Removal always reports true.
            return true;
        }
        else
        {
            tag.UpdateField(updateType, value, bitIndex);
            // Other edits are handed to the tag. Only a function-code change returns false.
            return updateType != TagUpdateType.FunctionCode;
        }
    }

    /// <summary>
    /// Apply new start address and reallocation.
    /// </summary>
    /// <param name="model">Tag aggregate.</param>
    /// <param name="lastStartAddress">Last start address.</param>
    /// <param name="newStartAddress">New start address.</param>
    public void ApplyNewStartAddress(ITagAggregate? model, int lastStartAddress, int newStartAddress)
    {
        if (model != null)
        {
            // Points are shifted in place without any bound check; CanChangeStartAddress is the
            // separate check.
            TagAllocator.Reallocate(model.GetValidTags().AsReadOnly(), lastStartAddress, newStartAddress);
        }
    }

    /// <summary>
    /// Gets maximum end address that covers all tags.
    /// </summary>
    /// <param name="tag">Tag to go through.</param>
    /// <returns>Maximum allowed end address that covers all tags.</returns>
    public int GetMaximumUsedEndAddress(Tag tag)
    {
        // Calculate register length for a tag based on tag's data type
        int size = TagConfig.GetRegisterSize(tag.DataType);
        // The end is exclusive, one past the last register. Example: a WORD at 10 gives 11, and a
        // DWORD at 10 gives 12.
        return tag.AddressInt + size;
    }

    /// <summary>
    /// Get tag data type register size.
    /// </summary>
    /// <param name="type">Tag type.</param>
    /// <returns>Registers size for tag type.</returns>
    public int GetRegisterSize(string type)
    {
        // Unknown types throw from the configuration service.
        return TagConfig.GetRegisterSize(type);
    }

    /// <summary>
    /// Check if start address can be changed for tags.
    /// </summary>
    /// <param name="model">Tag aggregate.</param>
    /// <param name="lastStartAddress">Last start address.</param>
    /// <param name="newStartAddress">New start address.</param>
    /// <returns>True when change is valid, false otherwise.</returns>
    public bool CanChangeStartAddress(ITagAggregate? model, int lastStartAddress, int newStartAddress)
    {
        if (model == null)
        {
            // Without a model any start address is accepted.
            return true;
        }

        List<Tag> tags = model.GetValidTags();
        // Only the valid tags are checked, in the order the aggregate returns them, because the
        // allocator measures the last one.
        return TagAllocator.CanChangeStartAddress(tags.AsReadOnly(), lastStartAddress, newStartAddress, TagConfig.MaxRegisters);
    }

    #endregion
}
