/*
 * Declares address allocation for tags in a register space. New tags are placed around those
 * already present, and the range they would take can be previewed first. When the start address
 * changes, existing tags are checked for room and then moved.
 */
using Modbus.Domain.ValueObjects;
using System.Collections.Generic;

namespace Modbus.Application.Services.Interfaces.Tags
{
    /// <summary>
    /// AllocateTags and PreviewAllocationRange take identical arguments, so a preview made with the
    /// same input matches the allocation. CanChangeStartAddress is the only method given the
    /// register limit.
    /// </summary>
    internal interface ITagAllocationService
    {
        /// <summary>
        /// Выделяет адреса для новых тегов с учётом уже существующих.
        /// </summary>
        List<Tag> AllocateTags(
            IReadOnlyCollection<Tag> existingTags,
            string type,
            int count,
            int startAddress,
            int firstAddress);

        /// <summary>
        /// Расчитывает диапазон адресов, который будет занят, при выделении адресов новым тегам.
        /// </summary>
        (int start, int end) PreviewAllocationRange(
            IReadOnlyCollection<Tag> existingTags,
            string type,
            int count,
            int startAddress,
            int firstAddress);

        /// <summary>
        /// Перераспределяет существующие теги при изменении стартового адреса,
        /// начиная с указанной позиции. Меняет их адреса, оставляя порядок.
        /// </summary>
        void Reallocate(IReadOnlyCollection<Tag> tags, int lastStartAddress, int newStartAddress);

        /// <summary>
        /// Проверяет, хватит ли места при изменении старотвого адреса
        /// </summary>
        bool CanChangeStartAddress(
            IReadOnlyCollection<Tag> existingTags,
            int lastStartAddress,
            int newStartAddress,
            int maxRegisters);
    }
}
