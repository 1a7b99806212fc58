using System;
using System.Collections.Generic;
using System.Linq;
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;

namespace Modbus.Application.Services.Tags;
/// <summary>
/// Service responsible for allocating tags based on configuration.
/// </summary>
internal class TagAllocationService(ITagConfigurationService tagConfig) : ITagAllocationService
{
    /// <summary>
    /// Allocates new tags based on the encapsulated TagConfig.
    /// </summary>
    public List<Tag> AllocateTags(IReadOnlyCollection<Tag> existingTags, string type, int count, int startAddress, int firstAddress)
    {
        // The range is computed first so the new tags land at the same free, aligned start the
        // preview reports.
        var addressRange = PreviewAllocationRange(existingTags, type, count, startAddress, firstAddress);
        var start = addressRange.start;

        var size = tagConfig.GetRegisterSize(type);
        var bitmaskConfig = tagConfig.GetBitmask(type);

        // Tags are packed back to back: with start 10 and size 2, three tags get addresses 10, 12
        // and 14.
        return Enumerable.Range(0, count)
                         .Select(i => new Tag(
                             address: (start + i * size).ToString(),
                             name: null,
                             description: null,
                             accessType: AccessType.ReadWrite,
                             dataType: type,
                             bitmask: null,
                             isValid: true,
                             isSelected: false,
                             bitmasks: null,
                             alias: null
                         )
                         {
                             CanUseBitmasks = bitmaskConfig != null
                         })
                         .ToList();
    }

    /// <summary>
    /// Calculates allocation range for a batch of tags of given type and count.
    /// </summary>
    public (int start, int end) PreviewAllocationRange(IReadOnlyCollection<Tag> existingTags, string type, int count, int startAddress, int firstAddress)
    {
        // Zero or negative counts return an empty range at startAddress without touching the
        // configuration.
        if (count < 1)
        {
            // if you explicitly ask for 0 tags, nothing is allocated
            return (startAddress, startAddress);
        }

        // Throws InvalidOperationException for a type the configuration does not know, and so do
        // the per-tag lookups below.
        var tagSize = tagConfig.GetRegisterSize(type);
        var alignment = tagConfig.GetAlignment(type);

        // gather used ranges
        var taken = existingTags
                    .Select(t => (start: t.AddressInt,
                                  end: t.AddressInt + tagConfig.GetRegisterSize(t.DataType) - 1))
                    .ToList();

        // pick a scan start
        int scanStart = firstAddress < 0
          ? (taken.Count == 0
             ? startAddress
             : taken.Max(r => r.end + 1))
          : firstAddress;

        // find a free, aligned range
        while (true)
        {
            // Rounds up, so with alignment 2 a scan start of 7 becomes 8.
            var aligned = tagConfig.AlignAddress(scanStart, alignment);
            // Inclusive end: 3 tags of size 2 from 8 end at 13.
            var end = aligned + tagSize * count - 1;

            // Any overlap with an existing inclusive range blocks the candidate; the three tests
            // cover start inside, end inside and full cover.
            bool blocked = taken.Any(r =>
              (aligned >= r.start && aligned <= r.end) ||   // range starts inside an existing range
              (end >= r.start && end <= r.end) ||   // range ends inside an existing range
              (aligned <= r.start && end >= r.end)   // range fully covers an existing range
            );

            if (!blocked)
            {
                // No upper bound is checked here; the result may exceed MaxRegisters.
                return (aligned, end);
            }

            // continue scanning right after the tested range
            scanStart = end + 1;
        }
    }

    /// <summary>
    /// Checks whether shifting all tags so the lowest sits at startAddress keeps the last tag
    /// within MaxRegisters.
    /// </summary>
    public bool CanChangeStartAddress(IReadOnlyCollection<Tag> existingTags, int startAddress)
    {
        if (!existingTags.Any())
        {
            return true;
        }

        // Uses the last tag in collection order, not the highest address, so the result depends on
        // the caller's ordering.
        var lastTag = existingTags.Last();
        var dataType = lastTag.DataType;
        var dataTypeSize = tagConfig.GetRegisterSize(dataType);

        var minAddress = existingTags.Min(tag => tag.AddressInt);
        var addressOffset = startAddress - minAddress;
        // Example: tags at 10..20, last tag at 20 of size 2, new start 100 gives offset 90 and end
        // 20+90+2-1 = 111.
        var endAddress = lastTag.AddressInt + addressOffset + dataTypeSize - 1;

        return endAddress <= tagConfig.MaxRegisters;
    }

    /// <summary>
    /// Shifts every tag by the same offset, keeping their spacing; the lowest tag lands on
    /// newStartAddress.
    /// </summary>
    public void Reallocate(IReadOnlyCollection<Tag> tags, int newStartAddress)
    {
        if (tags == null || !tags.Any())
        {
            return; // Handle null or empty tag collections gracefully
        }

        var minAddress = tags.Min(t => t.AddressInt);
        var offset = newStartAddress - minAddress;
        foreach (var t in tags)
        {
            // Alignment is not rechecked, so an odd offset can leave aligned tags misaligned.
            t.AddressInt += offset;
        }
    }
}
