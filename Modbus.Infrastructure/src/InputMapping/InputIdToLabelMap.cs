/*
 * Turns setting identifiers from eight separate enums into the text shown beside each input on
 * screen. Each enum has its own private static dictionary, filled once when the class is first
 * used, and a matching GetLabel overload looks the id up there. Any id with no entry falls back to
 * its enum name through ToString, so a missing mapping shows a raw name instead of failing. The
 * dictionaries are only read after they are filled, and several of them point at the same label
 * properties, so changing one label can change several screens.
 */
using System.Collections.Generic;
using Modbus.DAL.InputMapping;
using Modbus.Infrastructure.Properties;

namespace Modbus.Infrastructure.Presentation.InputMapping;

/// <summary>
/// Static dictionary for mapping ValueId to localized UI labels (internal).
/// Provides O(1) lookup performance.
/// </summary>
internal static class InputIdToLabelMap
{
    /// <summary>
    /// The label strings are read from the resource properties once, when the static initializer
    /// runs, so later changes to what those properties return are not seen here. Key names need not
    /// match label names: WatchdogMs maps to WatchdogTimeout.
    /// </summary>
    private static readonly Dictionary<ModbusSlaveInputId, string> _modbusSlaveMap = new()
    {
        [ModbusSlaveInputId.SlaveId] = ModbusSlaveUILabels.SlaveId,
        [ModbusSlaveInputId.WatchdogMs] = ModbusSlaveUILabels.WatchdogTimeout,
        [ModbusSlaveInputId.ResponseDelay] = ModbusSlaveUILabels.ResponseDelay
    };

    /// <summary>
    /// TcpServerInputId labels come from the same resource class as the map above.
    /// </summary>
    private static readonly Dictionary<TcpServerInputId, string> _tcpMap = new()
    {
        [TcpServerInputId.TcpPort] = ModbusSlaveUILabels.TcpPort,
        [TcpServerInputId.SubnetMask] = ModbusSlaveUILabels.SubnetMask,
        [TcpServerInputId.MaxConnections] = ModbusSlaveUILabels.MaxConnections
    };

    /// <summary>
    /// The serial and TCP client maps list the same three labels under different enum types. Each
    /// GetLabel overload picks its map by the parameter's compile-time type, so an entry added to
    /// one map does not appear in the other.
    /// </summary>
    private static readonly Dictionary<ModbusMasterSerialInputId, string> _modbusMasterSerialMap = new()
    {
        [ModbusMasterSerialInputId.RetryCount] = ModbusMasterUILabels.RetryCount,
        [ModbusMasterSerialInputId.InterrequestPause] = ModbusMasterUILabels.InterrequestPause,
        [ModbusMasterSerialInputId.ResponseTimeout] = ModbusMasterUILabels.ResponseTimeout
    };

    /// <summary>
    /// Mirrors the serial client map; add a setting shared by both transports to both maps.
    /// </summary>
    private static readonly Dictionary<ModbusMasterTcpInputId, string> _modbusMasterTcpMap = new()
    {
        [ModbusMasterTcpInputId.RetryCount] = ModbusMasterUILabels.RetryCount,
        [ModbusMasterTcpInputId.InterrequestPause] = ModbusMasterUILabels.InterrequestPause,
        [ModbusMasterTcpInputId.ResponseTimeout] = ModbusMasterUILabels.ResponseTimeout
    };

    /// <summary>
    /// Holds the serial device entries plus IpAddress and Port; any TcpSlaveDeviceInputId member
    /// not listed is shown by its enum name.
    /// </summary>
    private static readonly Dictionary<TcpSlaveDeviceInputId, string> _tcpSlaveDeviceMap = new()
    {
        [TcpSlaveDeviceInputId.PollPeriod] = ModbusSlaveDeviceUILabels.PollPeriod,
        [TcpSlaveDeviceInputId.SlaveId] = ModbusSlaveDeviceUILabels.SlaveId,
        [TcpSlaveDeviceInputId.IpAddress] = ModbusSlaveDeviceUILabels.IpAddress,
        [TcpSlaveDeviceInputId.Port] = ModbusSlaveDeviceUILabels.Port,
        [TcpSlaveDeviceInputId.ResponseTimeout] = ModbusSlaveDeviceUILabels.ResponseTimeout,
        [TcpSlaveDeviceInputId.RetryCount] = ModbusSlaveDeviceUILabels.RetryCount
    };

    /// <summary>
    /// Same labels as the network device map, without the address and port entries.
    /// </summary>
    private static readonly Dictionary<SerialSlaveDeviceInputId, string> _serialSlaveDeviceMap = new()
    {
        [SerialSlaveDeviceInputId.PollPeriod] = ModbusSlaveDeviceUILabels.PollPeriod,
        [SerialSlaveDeviceInputId.SlaveId] = ModbusSlaveDeviceUILabels.SlaveId,
        [SerialSlaveDeviceInputId.ResponseTimeout] = ModbusSlaveDeviceUILabels.ResponseTimeout,
        [SerialSlaveDeviceInputId.RetryCount] = ModbusSlaveDeviceUILabels.RetryCount
    };

    /// <summary>
    /// A value with no named member in the nested InputId enum comes back from ToString as its
    /// number, so it shows as digits instead of a label.
    /// </summary>
    private static readonly Dictionary<UartInputId.InputId, string> _uartMap = new()
    {
        [UartInputId.InputId.Baudrate] = ModbusSlaveUILabels.Baudrate,
        [UartInputId.InputId.Parity] = ModbusSlaveUILabels.Parity,
        [UartInputId.InputId.NumDataBits] = ModbusSlaveUILabels.DataBits,
        [UartInputId.InputId.NumStopBits] = ModbusSlaveUILabels.StopBits
    };


    /// <summary>
    /// Same label set as the map above, keyed by a different nested enum, so a new line setting
    /// needs an entry in each.
    /// </summary>
    private static readonly Dictionary<UartDeviceInputId.InputId, string> _uartDeviceMap = new()
    {
        [UartDeviceInputId.InputId.Baudrate] = ModbusSlaveUILabels.Baudrate,
        [UartDeviceInputId.InputId.Parity] = ModbusSlaveUILabels.Parity,
        [UartDeviceInputId.InputId.NumDataBits] = ModbusSlaveUILabels.DataBits,
        [UartDeviceInputId.InputId.NumStopBits] = ModbusSlaveUILabels.StopBits
    };


    /// <summary>
    /// Gets localized UI label for Modbus Slave input ID.
    /// </summary>
    public static string GetLabel(ModbusSlaveInputId id) =>
        _modbusSlaveMap.TryGetValue(id, out var label) ? label : id.ToString();

    /// <summary>
    /// Gets localized UI label for TCP Server input ID.
    /// </summary>
    public static string GetLabel(TcpServerInputId id) =>
        _tcpMap.TryGetValue(id, out var label) ? label : id.ToString();

    /// <summary>
    /// Gets localized UI label for Modbus Master Serial input ID.
    /// </summary>
    public static string GetLabel(ModbusMasterSerialInputId id) =>
        _modbusMasterSerialMap.TryGetValue(id, out var label) ? label : id.ToString();

    /// <summary>
    /// Gets localized UI label for Modbus Master TCP input ID.
    /// </summary>
    public static string GetLabel(ModbusMasterTcpInputId id) =>
        _modbusMasterTcpMap.TryGetValue(id, out var label) ? label : id.ToString();

    /// <summary>
    /// Gets localized UI label for TCP Slave Device input ID.
    /// </summary>
    public static string GetLabel(TcpSlaveDeviceInputId id) =>
        _tcpSlaveDeviceMap.TryGetValue(id, out var label) ? label : id.ToString();

    /// <summary>
    /// Gets localized UI label for Serial Slave Device input ID.
    /// </summary>
    public static string GetLabel(SerialSlaveDeviceInputId id) =>
        _serialSlaveDeviceMap.TryGetValue(id, out var label) ? label : id.ToString();

    /// <summary>
    /// Gets localized UI label for UARTInput ID.
    /// </summary>
    public static string GetLabel(UartInputId.InputId id) =>
        _uartMap.TryGetValue(id, out var label) ? label : id.ToString();


    /// <summary>
    /// Gets localized UI label for UARTInput ID.
    /// </summary>
    public static string GetLabel(UartDeviceInputId.InputId id) =>
        _uartDeviceMap.TryGetValue(id, out var label) ? label : id.ToString();

    /// <summary>
    /// Gets the label for an id of any of the enums above, by its type.
    /// </summary>
    public static string GetLabel<TInputId>(TInputId id) where TInputId : struct, System.Enum => id switch
    {
        ModbusSlaveInputId x => GetLabel(x),
        TcpServerInputId x => GetLabel(x),
        ModbusMasterSerialInputId x => GetLabel(x),
        ModbusMasterTcpInputId x => GetLabel(x),
        TcpSlaveDeviceInputId x => GetLabel(x),
        SerialSlaveDeviceInputId x => GetLabel(x),
        UartInputId.InputId x => GetLabel(x),
        UartDeviceInputId.InputId x => GetLabel(x),
        _ => id.ToString()
    };

}
