/*
 * Keeps a master's view of one slave device: the device link as Id, plus the display and
 * connection values taken from the device. UpdateParameters refreshes these values from a
 * TcpSlaveDevice or a UartDevice. AreDevicesEqual compares them, and CompareDevices uses it to
 * compare a master's device lists.
 */
using System.Diagnostics.CodeAnalysis;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;

namespace Modbus.Domain.ValueObjects;

internal class MappedSlaveDevice
{
    #region constructors

    public MappedSlaveDevice(Guid deviceId)
    {
        Id = deviceId;
    }

    /// <summary>
    /// Id is taken from device.Link before the values are copied.
    /// </summary>
    public MappedSlaveDevice(IDevice device)
            : this(device.Link)
    {
        UpdateParameters(device);
    }
    #endregion
    #region Properties

    public Guid Id { get; }

    public string IpAddress { get; set; }
    
    public string Port { get; set; }
    
    public string SlaveId { get; set; }
    
    public string Name { get; set; }

    public bool IsPolling { get; set; }

    public string Comment { get; set; }
    #endregion

    public void UpdateParameters(IDevice device)
    {
        switch (device)
        {
            case TcpSlaveDevice tcpDevice:
                IpAddress = tcpDevice.IpAddress;
                Port = tcpDevice.Port;
                SlaveId = tcpDevice.SlaveId;
                Name = tcpDevice.InstanceName;
                IsPolling = tcpDevice.IsPollingEnabled;
                Comment = tcpDevice.Comment;
                break;
            // For a UART device only Name is set; the address, port, id, polling flag and comment
            // keep their earlier values, which are null on a new entry. Any other device type
            // changes nothing.
            case UartDevice uartDevice:
                Name     = uartDevice.InstanceName;
                break;
        }
    }

    /// <summary>
    /// Id is not compared, so entries for different devices that hold the same values count as
    /// equal.
    /// </summary>
    public bool AreDevicesEqual(MappedSlaveDevice newDevice)
    {
        return IpAddress == newDevice.IpAddress &&
               Port == newDevice.Port &&
               SlaveId == newDevice.SlaveId &&
               Name == newDevice.Name &&
               IsPolling == newDevice.IsPolling &&
               Comment == newDevice.Comment;
    }

}
