/*
 * Opens editor tabs for UART components: CreateDocument builds a UartViewModel (created directly,
 * there is no view-model factory for it), loads the found Uart into it and wraps both in a
 * presenter.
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

internal sealed class UartDocumentFactory(
    UartController controller,
    IValidationService validationService,
    ITargetRepository targetRepository,
    IErrorChannel errorChannel) : IDocumentFactoryV2
{
    public Urn DocumentUrn { get; } = Urn.FromNss(Constants.UartPluginName);

    /// <summary>
    /// Completes synchronously. A null result means the id did not resolve to a Uart.
    /// </summary>
    public Task<TabDocument?> CreateDocument(Guid componentUId)
    {
        if (controller.Find(componentUId) is not Uart aggregate)
            return Task.FromResult<TabDocument?>(null);
        var viewModel = new UartViewModel(controller, validationService, targetRepository, errorChannel);
        viewModel.Load(aggregate);
        return Task.FromResult<TabDocument?>(new UartPresenter(componentUId, viewModel, controller));
    }
}
