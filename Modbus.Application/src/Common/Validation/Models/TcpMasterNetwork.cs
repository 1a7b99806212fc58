/*
 * Channel ids of the TCP network settings that the editors validate against the target.
 */
using Modbus.DAL.InputMapping;

namespace Modbus.Application.Common.Validation.Models;

internal static class TcpMasterNetwork
{
    /// <summary>
    /// The channel that describes the subnet mask.
    /// </summary>
    public const int SubnetMaskChannelId = (int)TcpServerInputId.SubnetMask;
}
