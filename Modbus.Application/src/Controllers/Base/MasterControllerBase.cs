/*
 * Base for master controllers that relays changes to subscribers through two events. One carries a
 * changed device. The other carries new communication settings of a master component, passed on as
 * the master's id with the response timeout and retry count as text.
 */
using Modbus.Application.Services.Interfaces;
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates.Base;
using TargetParser;

namespace Modbus.Application.Controllers.Base;

internal abstract class MasterControllerBase : DomainControllerBase
{
    public event Action<Guid, string, string> CommunicationParametersChanged;
    public event Action<IDevice> DeviceParameterChanged;
    protected MasterControllerBase(IRepository repository, ITargetRepository targetRepository, ITargetParser targetParser, IValidationService validationService, ITargetValidationService targetValidationService) : base(repository, targetRepository, targetParser, validationService, targetValidationService)
    {
    }

    public void NotifyDeviceChanged(IDevice device)
    {
        // Both notify methods raise their event only when it has subscribers; with none, the call
        // does nothing.
        DeviceParameterChanged?.Invoke(device);
    }

    public void NotifyCommunicationParametersChanged(Guid masterComponentId,string responseTimeout, string retryCount) => CommunicationParametersChanged?.Invoke(masterComponentId, responseTimeout, retryCount);
}
