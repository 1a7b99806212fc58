/*
 * Wraps one mapped slave device as a grid row. Assigning Device copies its address, port, unit id,
 * name and comment into observable strings, and the polling label is worked out from the device
 * each time it is read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EditorModule.MessageSystem;
using Modbus.Domain.ValueObjects;
using Modbus.Infrastructure.Presentation.ViewModels.Base;
using Modbus.Infrastructure.Properties;

namespace Modbus.Infrastructure.Presentation.ViewModels;

internal partial class DeviceTreeNode(IErrorChannel errorChannel) : BaseViewModel(errorChannel)
{
    private MappedSlaveDevice _device;
    [ObservableProperty]
    private string _ipAddress = string.Empty;
    [ObservableProperty]
    private string _port = string.Empty;
    [ObservableProperty]
    private string _slaveId = string.Empty;
    [ObservableProperty]
    private string _name = string.Empty;
    [ObservableProperty]
    private string _comment = string.Empty;

    /// <summary>
    /// Reads the current device on every call, so the grid only sees a new value when
    /// UpdateProperties raises the change. A row with no device shows an empty string.
    /// </summary>
    public string IsPolling => _device is not null
        ? _device.IsPolling
            ? ModbusMasterUILabels.PollingEnabled
            : ModbusMasterUILabels.PollingDisabled
        : string.Empty;
    public MappedSlaveDevice Device
    {
        get => _device;
        set
        {
            // The copies run only when SetProperty reports a change. A null device clears every
            // field to empty.
            if (SetProperty(ref _device, value))
            {
                IpAddress = value?.IpAddress ?? string.Empty;
                Port = value?.Port ?? string.Empty;
                SlaveId = value?.SlaveId ?? string.Empty;
                Name = value?.Name ?? string.Empty;
                Comment = value?.Comment ?? string.Empty;
                UpdateProperties();
            }
        }
    }

    private void UpdateProperties()
    {
        OnPropertyChanged(nameof(IsPolling));
    }
}
