/*
 * Opens editor tabs for one kind of component: CreateDocument finds the component through the
 * kind's controller and, when it is a TAggregate, has the kind's presenter built for it.
 */
using EditorModule.MessageSystem;
using Modbus.Application.Controllers.Base;
using Modbus.Domain.Aggregates.Base;
using UniformResourceName;

namespace Modbus.Infrastructure.DocumentFactory;

internal sealed class ComponentDocumentFactory<TAggregate>(
    string pluginName,
    IDomainController controller,
    Func<Guid, TAggregate, TabDocument> createPresenter) : IDocumentFactoryV2 where TAggregate : class, IAggregate
{
    public Urn DocumentUrn { get; } = Urn.FromNss(pluginName);

    /// <summary>
    /// Completes synchronously. A null result means the id did not resolve to a TAggregate.
    /// </summary>
    public Task<TabDocument?> CreateDocument(Guid componentUId) =>
        Task.FromResult(controller.Find(componentUId) is TAggregate aggregate
            ? createPresenter(componentUId, aggregate)
            : null);
}
