/*
 * Keeps a flat copy of a slave device's connection settings under the device's link Guid, so a
 * master can list devices and detect edits without holding the device itself. A TCP slave supplies
 * all of the settings, while a UART device supplies only its name.
 */
using System;

namespace Modbus.Domain.ValueObjects
{
    using Aggregates;
    using Aggregates.Base;

    internal class MappedSlaveDevice
    {
        public Guid Id { get; }

        public string IpAddress { get; set; }
        public string Port { get; set; }
        public string SlaveId { get; set; }
        public string Name { get; set; }
        public bool IsPolling { get; set; }
        public string Comment { get; set; }

        public MappedSlaveDevice(Guid deviceId)
        {
            Id = deviceId;
        }

        public MappedSlaveDevice(IAggregate device) : this(device.Link)
        {
            UpdateParameters(device);
        }

        /// <summary>
        /// Any other aggregate type leaves every field unchanged, and a UART device leaves the TCP
        /// fields as they were.
        /// </summary>
        public void UpdateParameters(IAggregate device)
        {
            if (device is TcpSlaveDevice tcp)
            {
                IpAddress = tcp.IpAddress;
                Port = tcp.Port;
                SlaveId = tcp.SlaveId;
                Name = tcp.InstanceName;
                IsPolling = tcp.IsPollingEnabled;
                Comment = tcp.Comment;
            }
            else if (device is UartDevice uart)
            {
                Name = uart.InstanceName;
            }
        }

        /// <summary>
        /// Id is not compared, so entries for two different devices with the same settings count as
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
}
