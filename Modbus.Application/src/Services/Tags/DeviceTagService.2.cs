/*
 * Applies slave-device rules to tags. It checks that a tag's registers fit inside the address
 * space and creates runs of consecutive tags. It handles name and data type edits itself and
 * passes every other kind of edit to the base TagService.
 */
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.ValueObjects;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Modbus.Application.Services.Tags
{
    internal class DeviceTagService : TagService
    {
        public DeviceTagService()
        {
            ServiceType = TagServiceType.SlaveDevice;
        }

        /// <summary>
        /// A null tag is accepted; only a real tag with a bad or overflowing address fails.
        /// </summary>
        public override bool IsTagValid(Tag tag)
        {
            if (tag == null)
            {
                return true;
            }

            if (!tag.IsAddressValid)
            {
                return false;
            }

            // A tag occupies AddressInt through AddressInt + size - 1, so its last register must
            // not pass MaxRegisters; a two-register tag starting at MaxRegisters is rejected.
            if (tag.AddressInt + TagConfig.GetRegisterSize(tag.DataType) > TagConfig.MaxRegisters + 1)
            {
                return false;
            }

            return true;
        }

        public override List<Tag> AddTags(ITagAggregate model, int firstAddress, string dataType, int tagCount, int startAddress)
        {
            var addedTags = new List<Tag>();

            // Rejected input returns the empty list without touching the model.
            if (model == null || firstAddress < 0 || tagCount <= 0 || tagCount >= TagConfig.MaxRegisters + 1)
            {
                return addedTags;
            }

            var bitmask = TagConfig.GetBitmask(dataType);
            int size = TagConfig.GetRegisterSize(dataType);
            // A register size of zero or less is treated as one, so addresses still advance.
            size = size > 0 ? size : 1;

            for (int i = 0; i < tagCount; i++)
            {
                // Addresses step by register size: firstAddress 10, size 2 and three tags give
                // "10", "12" and "14".
                var tag = new Tag((firstAddress + i * size).ToString(), null, null, Domain.Enums.AccessType.ReadWrite, dataType, null, false, false, null, null)
                {
                    CanUseBitmasks = bitmask != null
                };
                model.AddTag(tag);

                addedTags.Add(tag);
            }

            return addedTags;
        }

        public override bool UpdateTag(ITagAggregate model, Tag tag, string value, Domain.Enums.TagUpdateType updateType, int? bitIndex = null)
        {
            if (model == null)
            {
                return false;
            }

            bool tagChanged = false;

            if (updateType == Domain.Enums.TagUpdateType.AddressName)
            {
                // The comparison is ordinal, so a change in letter case alone counts as an edit.
                if (string.CompareOrdinal(tag.AddressName, value) != 0)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        tag.AddressName = value;
                    }

                    tagChanged = true;
                }

                return tagChanged;
            }

            if (updateType == Domain.Enums.TagUpdateType.Type)
            {
                if (string.CompareOrdinal(tag.DataType, value) != 0)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        tag.DataType = value;
                        // Existing bitmasks are cleared because they were set for the old type,
                        // and whether bitmasks are allowed is worked out again from the new type.
                        tag.Bitmasks = null;
                        tag.CanUseBitmasks = TagConfig.GetBitmask(value) != null;
                    }

                    tagChanged = true;
                }

                return tagChanged;
            }

            return base.UpdateTag(model, tag, value, updateType, bitIndex);
        }
    }
}
