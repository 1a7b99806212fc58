/*
 * Numeric ids 1 to 4 for TCP settings inputs.
 */
namespace Modbus.DAL.InputMapping;
internal enum TcpInputId
{
    TcpPort = 1,
    SubnetMask = 2,
    MaxConnections = 3,
    Enabled = 4
}
