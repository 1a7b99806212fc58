/*
 * Opens editor tabs for UART devices under a serial master: CreateDocument builds a
 * UartDeviceViewModel (created directly, there is no view-model factory for it), loads the found
 * UartDevice into it and wraps both in a presenter.
 */
using Modbus.Application.Controllers;
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using EditorModule.MessageSystem;
using UniformResourceName;
using Modbus.Application;
using Modbus.Infrastructure.Presentation.Presenters;
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Infrastructure.DocumentFactory;

internal sealed class UartDeviceDocumentFactory(
    UartDeviceController controller,
    ModbusMasterSerialController masterController,
    IValidationService validationService,
    ITargetRepository targetRepository,
    IErrorChannel errorChannel) : IDocumentFactoryV2
{
    public Urn DocumentUrn { get; } = Urn.FromNss(Constants.UartDevicePluginName);

    /// <summary>
    /// Completes synchronously. A null result means the id did not resolve to a UartDevice.
    /// </summary>
    public Task<TabDocument?> CreateDocument(Guid componentUId)
    {
        if (controller.Find(componentUId) is not UartDevice aggregate)
            return Task.FromResult<TabDocument?>(null);
        var viewModel = new UartDeviceViewModel(controller, masterController, validationService, targetRepository, errorChannel);
        viewModel.Load(aggregate);
        return Task.FromResult<TabDocument?>(new UartDevicePresenter(componentUId, viewModel, controller));
    }
}
