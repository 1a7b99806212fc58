/*
 * Places new data points in a register space so they never overlap existing ones, and shifts every
 * point when the start address moves. Sizes and alignments come from the injected configuration
 * service, which is asked about each data type, so an unknown type on any point raises its
 * exception. PreviewAllocationRange finds the first free aligned block, and AllocateTags builds
 * consecutive points across that block. CanChangeStartAddress checks a shift and Reallocate
 * applies it, changing the tags' addresses in place.
 */
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.Domain.ValueObjects;

namespace Modbus.Application.Services.Tags;

/// <summary>
/// Tag allocation service implementation.
/// </summary>
internal class TagAllocationService : ITagAllocationService
{
    /// <summary>
    /// Configuration service.
    /// </summary>
    private readonly ITagConfigurationService _tagConfig;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="tagConfig">Configuration service.</param>
    public TagAllocationService(ITagConfigurationService tagConfig)
    {
        _tagConfig = tagConfig;
    }

    /// <summary>
    /// Allocate tags.
    /// </summary>
    /// <param name="existingTags">Existing tags.</param>
    /// <param name="type">Tag data type.</param>
    /// <param name="count">Tag count.</param>
    /// <param name="startAddress">Start address.</param>
    /// <param name="firstAddress">First address.</param>
    /// <returns>Allocated tags.</returns>
    public List<Tag> AllocateTags(IReadOnlyCollection<Tag> existingTags, string type, int count, int startAddress, int firstAddress)
    {
        (int addr, _) = PreviewAllocationRange(existingTags, type, count, startAddress, firstAddress);

        // Every new point has the same size. Only the first address was aligned by the preview;
        // the later ones are spaced by this size.
        int registerSize = _tagConfig.GetRegisterSize(type);
        var bitmaskConfig = _tagConfig.GetBitmask(type);
        // Example: three DWORDs (size 2) starting at 4 get the addresses 4, 6 and 8. A count of
        // zero gives an empty list. A point can use bitmasks only when its type has a bitmask
        // configuration.
        return Enumerable.Range(0, count).Select(i => new Tag((addr + (i * registerSize)).ToString(), access: Domain.Enums.AccessType.ReadWrite, dataType: type) { CanUseBitmasks = bitmaskConfig is not null }).ToList();
    }

    /// <inheritdoc />
    public (int, int) PreviewAllocationRange(IReadOnlyCollection<Tag> existingTags, string type, int count, int startAddress, int firstAddress)
    {
        // A zero or negative count returns an empty range at the start address and does no search.
        if (count < 1)
        {
            return (startAddress, startAddress);
        }

        // The whole block must be free, so its length covers all requested points together.
        int blockSize = _tagConfig.GetRegisterSize(type) * count;
        int alignment = _tagConfig.GetAlignment(type);

        // Ranges are inclusive. A WORD at 10 occupies 10..10, and a DWORD at 10 occupies 10..11.
        List<(int Start, int End)> occupiedRanges = existingTags.Select(t => (t.AddressInt, t.AddressInt + _tagConfig.GetRegisterSize(t.DataType) - 1)).ToList();

        // A negative firstAddress means "append": the search starts just past the highest occupied
        // end, or at startAddress when there are no points. A non-negative firstAddress is tried
        // first even if it lies below other points.
        int candidate = firstAddress < 0 ? (occupiedRanges.Count == 0 ? startAddress : occupiedRanges.Max(r => r.End + 1)) : firstAddress;

        while (true)
        {
            int aligned = _tagConfig.AlignAddress(candidate, alignment);
            int candidateEnd = aligned + blockSize - 1;

            // Three cases count as overlap: the block starts inside a range, it ends inside one,
            // or it encloses one.
            bool conflict = occupiedRanges.Any(r => aligned >= r.Start && aligned <= r.End || candidateEnd >= r.Start && candidateEnd <= r.End || aligned <= r.Start && candidateEnd >= r.End);

            if (!conflict)
            {
                return (aligned, candidateEnd);
            }

            // On a conflict the search jumps past the whole candidate block. Example: a DWORD
            // occupies 2..3 and firstAddress is 1. The aligned candidate 2..3 conflicts, the next
            // candidate is 4, and the result is (4,5).
            candidate = candidateEnd + 1;
        }
    }

    /// <inheritdoc />
    public bool CanChangeStartAddress(IReadOnlyCollection<Tag> existingTags, int lastStartAddress, int newStartAddress, int maxRegisters)
    {
        if (!existingTags.Any())
        {
            return true;
        }

        // Only the collection's last element is measured, not the point with the highest address.
        Tag? lastTag = existingTags.Last();
        int registerSize = _tagConfig.GetRegisterSize(lastTag.DataType);

        // The check passes when the last point's end address after the shift is no more than
        // 0xFFFF. Example: lastStart 0, a DWORD at 100, newStart 65435 gives 65435+100+2-1 =
        // 65536, so the result is false.
        return newStartAddress + lastTag.AddressInt + registerSize - 1 - lastStartAddress <= TagConfigurationService.DefaultNumberOfRegisters;
    }

    /// <summary>
    /// Reallocate tags.
    /// </summary>
    /// <param name="tags">Tags.</param>
    /// <param name="lastStartAddress">Last start address.</param>
    /// <param name="newStartAddress">New start address.</param>
    public void Reallocate(IReadOnlyCollection<Tag> tags, int lastStartAddress, int newStartAddress)
    {
        if (tags == null || !tags.Any())
        {
            return;
        }

        int difference;
        if (lastStartAddress < 0)
        {
            // With no previous start address, the lowest point is moved onto the new start.
            // Example: points at 10 and 12 with newStart 0 give a difference of -10, so they end
            // up at 0 and 2.
            int minAddress = tags.Min(t => t.AddressInt);
            difference = newStartAddress - minAddress;
        }
        else
        {
            difference = newStartAddress - lastStartAddress;
        }

        foreach (Tag tag in tags)
        {
            // The tags are changed in place. Relative spacing is kept, and no bound or alignment
            // check is made.
            tag.AddressInt += difference;
        }
    }
}
