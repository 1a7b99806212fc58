/*
 * Holds fixed names shared across the application: the editor and device plugin file names, the
 * save folder for slave data, and a default hostname part length.
 */
namespace Modbus.Application
{
	/// <summary>
	/// Defines global constants used across the Modbus application.
	/// </summary>
	public static class Constants
	{
		public static string SlavePluginName => "modbus_slave_editor.plugin";
		public static string TcpServerPluginName => "modbus_slave_tcp_server_editor.plugin";

		public static string UartPluginName => "modbus_slave_uart_editor.plugin";
		public static string MasterTcpPluginName => "modbus_tcp_master_editor.plugin";

		public static string TcpSlaveDevicePluginName => "modbus_tcp_slave_device.plugin";

		public static string MasterSerialPluginName => "modbus_serial_master_editor.plugin";

		public static string SerialSlaveDevicePluginName => "modbus_serial_slave_device.plugin";

		public static string UartDevicePluginName => "modbus_master_uart_editor.plugin";

		/// NOTE - MUST BE THE SAME AS DA
		public static string ModbusSlaveSaveFolder => "Communications";

		/// <summary>
		/// Unlike the get-only properties above, this is a plain static field, so code elsewhere
		/// can assign it.
		/// </summary>
		public static int DefaultHostnamePartLength = 63;
	}
}
