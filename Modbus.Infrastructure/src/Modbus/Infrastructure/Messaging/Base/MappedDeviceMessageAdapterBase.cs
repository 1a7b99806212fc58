/*
 * Extends the message adapter for device components that appear in the mapped device list kept by
 * the base. Remove, rename, save and open-from-file each call the list update around the base
 * operation, in an order that matters for rename. A link request is posted to the UI thread, where
 * an import confirmation dialog decides whether the controller links the device. Session storage,
 * keyed by the dialog's type name, remembers a "don't ask again" choice.
 */
using EditorModule.Messages.Commands;
using EditorModule.MessageSystem;
using EditorModule.Messages;
using System;
using System.Collections.Generic;
using Modbus.Application.Services.Interfaces;
using Modbus.Application.Controllers.Base;
using System.Threading.Tasks;
using EditorModule.Messages.Commands.Modbus;
using EditorModule.Messages.CommandResults;
using Avalonia.Threading;
using Avalonia;
using Modbus.Infrastructure.Presentation.Views.Dialogs;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace Modbus.Infrastructure.Messaging.Base
{
    abstract class MappedDeviceMessageAdapterBase : MessageAdapterBase
    {
        protected MappedDeviceMessageAdapterBase(IErrorChannel errorChannel, 
                                                 IEventHandler eventHandler,
                                                 IList<IDomainController> controllers,
                                                 ISessionStorageService sessionStorageService) 
            : base(errorChannel, eventHandler, controllers, sessionStorageService)
        {
            RegisterCommandHandlers();
        }

        protected virtual async Task HandleLinkToDevice(LinkToDeviceCommand command)
        {
            // Post queues the work and returns at once, so this method finishes before the
            // user answers. The reply to the caller, a failure included, is sent from inside the
            // posted lambda.
            Dispatcher.UIThread.Post(async () =>
            {
                try
                {
                    if (await ShowImportConfirmationDialog())
                    {
                        // Links only after confirmation. Declining skips the link but still
                        // replies with success below.
                        GetController().LinkToDevice(command.SlaveDeviceComponentUId, command.ExternalDeviceUId, command.TagMap);
                    }
                    await command.Header.ReturnChannel.Send(SuccessfulResult.Instance);
                }
                catch(Exception ex)
                {
                    await command.Header.ReturnChannel.Send(new EditorModule.MessageSystem.SystemErrorResult(ex));
                }
            });
        }

        private async Task<bool> ShowImportConfirmationDialog()
        {
            var dialog = new ImportTagsDialogView
            {
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // Once a true flag is stored, the method confirms at once without showing the window.
            if (_sessionStorageService.GetAsBool(Guid.Empty, typeof(ImportTagsDialogView).ToString()))
                return true;

            // Without a classic desktop lifetime, the owner is null.
            var owner = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            var result = await dialog.ShowDialog<bool>(owner);
            // The checkbox state is written after every dialog shown, so a later dialog can reset
            // the flag to false until a true value is stored.
            _sessionStorageService?.Store(Guid.Empty, typeof(ImportTagsDialogView).ToString(), dialog.DontAskAgain);

            return result;
        }

        protected internal override void ExecuteRemoveComponent(RemoveComponentCommand command)
        {
            // The list entry is removed before the base removes the component; -1 is passed
            // because the remove mode uses no index.
            UpdateMappedDeviceList(command.ComponentUId, UpdateMode.Remove, -1);
            base.ExecuteRemoveComponent(command);
        }

        protected internal override RenameComponentResult ExecuteRenameComponent(RenameComponentCommand command)
        {
            // The index is looked up before the rename, while the entry still matches the old
            // state. If the index is -1, the component is not listed and the update is skipped;
            // otherwise the entry is refreshed in that same position.
            int index = UpdateMappedDeviceList(command.ComponentUId, UpdateMode.FindIndex, -1);
            RenameComponentResult result = base.ExecuteRenameComponent(command);
            if (index >= 0)
            {
                UpdateMappedDeviceList(command.ComponentUId, UpdateMode.Update, index);
            }
            return result;
        }

        protected internal override bool ExecuteSave(SaveComponentCommand command)
        {
            bool result = base.ExecuteSave(command);
            // Runs after the save so the list reflects the saved state. The save result is
            // returned unchanged.
            UpdateMappedDeviceList(command.ComponentUId, UpdateMode.Update, -1);
            return result;
        }

        protected internal override void ExecuteOpenFromFile(OpenComponentFromFileCommand command)
        {
            base.ExecuteOpenFromFile(command);
            // Refreshes the list after loading, so the entry matches the component's contents from
            // the file.
            UpdateMappedDeviceList(command.ComponentUId, UpdateMode.Update, -1);
        }
    }
}
