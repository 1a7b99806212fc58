/*
 * Serial slave devices reuse the TCP slave device repository's behaviour unchanged, with their own
 * converter passed in.
 */
using Modbus.DAL.Contracts;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Repositories
{
    internal class SerialSlaveDeviceRepository(IMemoryStorage memoryStorage, IFileStorage fileStorage, ITargetRepository targetRepository, JsonConverter converter)
        : TcpSlaveDeviceRepository(memoryStorage, fileStorage, targetRepository, converter)
    {
    }
}
