/*
 * Holds fixed names shared by the application: the file names of eight plugin editors and devices,
 * a save folder name, and the default maximum length of one host-name label.
 * ValidationService.ValidateIpAddress uses that length to cap each dot-separated part.
 * DefaultHostnamePartLength is a writable static field, so changing it alters host-name validation
 * everywhere.
 */
namespace Modbus.Application
{
    public static class Constants
    {
        #region References

        public static string SlavePluginName { get { return "modbus_slave_editor.plugin"; } }
        public static string TcpServerPluginName { get { return "modbus_slave_tcp_server_editor.plugin"; } }
        public static string UartPluginName { get { return "modbus_slave_uart_editor.plugin"; } }
        public static string MasterTcpPluginName { get { return "modbus_tcp_master_editor.plugin"; } }
        public static string TcpSlaveDevicePluginName { get { return "modbus_tcp_slave_device.plugin"; } }
        public static string MasterSerialPluginName { get { return "modbus_serial_master_editor.plugin"; } }
        public static string SerialSlaveDevicePluginName { get { return "modbus_serial_slave_device.plugin"; } }
        public static string UartDevicePluginName { get { return "modbus_uart_slave_device.plugin"; } }

        #endregion

        public static string ModbusSlaveSaveFolder { get { return "Communications"; } }

        public static int DefaultHostnamePartLength = 63;
    }
}
