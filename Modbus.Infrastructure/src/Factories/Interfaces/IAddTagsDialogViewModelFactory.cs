/*
 * Creates the view models of the dialogs that add tags.
 */
using Modbus.Domain.ValueObjects;
using Modbus.Infrastructure.Presentation.Enums;
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Infrastructure.Presentation.Factories.Interfaces
{
    internal interface IAddTagsDialogViewModelFactory
    {
        /// <summary>
        /// Takes the tags already in the map, the register limit, minAddr, curFirstAddr, and the
        /// format in which the dialog shows addresses.
        /// </summary>
        AddTagsDialogViewModel Create(
            IReadOnlyCollection<Tag> existingTags,
            int maxRegisters,
            int minAddr,
            int curFirstAddr,
            AddressFormat addressFormat);

        /// <summary>
        /// The slave-device variant takes only firstAddress, the format and currentTagCount, not
        /// the existing tags.
        /// </summary>
        AddTagsSlaveDeviceDialogViewModel CreateForSlaveDevice(int firstAddress, AddressFormat addressFormat, int currentTagCount);
    }
}
