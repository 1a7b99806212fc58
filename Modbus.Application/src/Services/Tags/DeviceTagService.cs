/*
 * Creates and edits register tags for a slave device on top of the shared TagService behaviour.
 * AddTags lays out a block of read-only tags at consecutive register addresses, and
 * IsTagAddressValid keeps each tag's registers within 16-bit addresses. UpdateTag handles name and
 * data type changes itself and passes all other updates to the base class.
 */
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;

namespace Modbus.Application.Services.Tags;

internal class DeviceTagService
    : TagService
{
    public DeviceTagService()
    {
        ServiceType = TagServiceType.SlaveDevice;
    }

    public override bool IsTagAddressValid(Tag? tag)
    {
        if (tag is null)
        {
            return true;
        }

        if (!tag.IsAddressValid)
        {
            return false;
        }

        // The tag's last register must not pass 65535; a type taking 4 registers at 65534 would
        // end at 65537 and is rejected.
        if ((tag.AddressInt + TagConfig.GetRegisterSize(tag.DataType) - 1) > ValidationService.MaxModbusRegistryAddress)
        {
            return false;
        }

        return true;
    }

    public override Tuple<List<Tag>?, List<Tag>?> AddTags(ITagAggregate? model, int firstAddress, string dataType, int tagCount, int startAddress)
    {
        var tags = new List<Tag>();

        if (model is not null)
        {
            // Nothing is created unless the model exists, firstAddress is not negative and
            // tagCount is between 1 and TagConfig.MaxRegisters.
            if (firstAddress >= 0
                && tagCount > 0
                && tagCount <= TagConfig.MaxRegisters)
            {
                var bitmask = TagConfig.GetBitmask(dataType);

                var registerSize = TagConfig.GetRegisterSize(dataType);
                // A size of zero or less counts as one register, so the addresses still advance.
                registerSize = registerSize > 0 ? registerSize : 1;

                for (var i = 0; i < tagCount; i++)
                {
                    // Tags are packed back to back: firstAddress 100, size 2 and count 3 give
                    // addresses 100, 102 and 104.
                    var address = firstAddress + (i * registerSize);

                    var tag = new Tag(address.ToString(), null, null, AccessType.Read, dataType)
                    {
                        CanUseBitmasks = bitmask is not null
                    };

                    tags.Add(tag);
                }

                model.AddTags(tags);
            }
        }

        // An empty result is returned as null, and the second list is always null here.
        if (tags.Count == 0)
        {
            tags = null;
        }

        return new Tuple<List<Tag>?, List<Tag>?>(tags, null);
    }

    public override bool UpdateTag(ITagAggregate? model, Tag tag, string value, TagUpdateType updateType, int? bitIndex = null)
    {
        if (model is null)
        {
            return false;
        }

        var modified = false;
        switch (updateType)
        {
            case TagUpdateType.Address:
                // A different value marks the tag as modified even when that value is empty, in
                // which case the current name is kept.
                if (string.CompareOrdinal(tag.AddressName, value) != 0)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        tag.AddressName = value;
                    }
                    modified = true;
                }
                break;
            case TagUpdateType.DataType:
                if (string.CompareOrdinal(tag.DataType, value) != 0)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        tag.DataType = value;
                        // Bitmasks set for the old type are dropped, and bitmask support is
                        // recomputed for the new type.
                        tag.Bitmasks = null;
                        tag.CanUseBitmasks = TagConfig.GetBitmask(value) is not null;
                    }
                    modified = true;
                }
                break;
            default:
                modified = base.UpdateTag(model, tag, value, updateType, bitIndex);
                break;
        }

        return modified;
    }
}
