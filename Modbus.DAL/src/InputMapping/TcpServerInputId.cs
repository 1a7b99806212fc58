/*
 * Numbers the three input fields of the TCP server settings, from 1 to 3.
 */
namespace Modbus.DAL.InputMapping
{
    /// <summary>
    /// Mapping is asigning the each written value for display name
    /// </summary>
    internal enum TcpServerInputId
    {
        TcpPort = 1,
        SubnetMask = 2,
        MaxConnections = 3
    }
}
