/*
 * Builds the view models for the dialogs that add data points. It pairs three services, held for
 * the factory's lifetime, with values the caller supplies for each dialog. Create serves the
 * general case and takes the existing tags and a register limit. CreateForSlaveDevice serves
 * device screens and takes the current tag count instead.
 */
using System.Collections.Generic;
using EditorModule.MessageSystem;
using Modbus.Application.Services.Interfaces;
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.Domain.ValueObjects;
using Modbus.Infrastructure.Presentation.Enums;
using Modbus.Infrastructure.Presentation.Factories.Interfaces;
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Infrastructure.Presentation.Factories
{
    /// <summary>
    /// Factory for creating AddTagsDialogViewModel instances with dependencies injected.
    /// </summary>
    internal class AddTagsDialogViewModelFactory : IAddTagsDialogViewModelFactory
    {
        /// <summary>
        /// These services are passed unchanged into every dialog, so all dialogs from one factory
        /// share the same instances.
        /// </summary>
        private readonly IValidationService _validationService;
        private readonly ITagService _tagService;
        private readonly IErrorChannel _errorChannel;

        public AddTagsDialogViewModelFactory(IErrorChannel errorChannel,
                                             IValidationService validationService,
                                             ITagService tagService)
        {
            _errorChannel = errorChannel;
            _validationService = validationService;
            _tagService = tagService;
        }

        /// <summary>
        /// Creates a new AddTagsDialogViewModel with specified parameters.
        /// </summary>
        public AddTagsDialogViewModel Create(
            IReadOnlyCollection<Tag> existingTags,
            int maxRegisters,
            int startAddress,
            int firstAddress,
            AddressFormat addressFormat)
        {
            // The per-call values (existing tags, maxRegisters, startAddress, firstAddress,
            // addressFormat) go straight through with no checks made in this factory.
            return new AddTagsDialogViewModel(
                _errorChannel,
                _validationService,
                _tagService,
                existingTags,
                maxRegisters,
                startAddress,
                firstAddress,
                addressFormat
            );
        }

        public AddTagsSlaveDeviceDialogViewModel CreateForSlaveDevice(int firstAddress, AddressFormat addressFormat , int currentTagCount)
        {
            // Unlike Create, this passes no existing-tag collection and no register limit; the
            // dialog receives only the count of tags already present.
            return new AddTagsSlaveDeviceDialogViewModel(_errorChannel,
                                         _validationService,
                                         _tagService,
                                         firstAddress,
                                         addressFormat,
                                         currentTagCount);
        }
    }
}
