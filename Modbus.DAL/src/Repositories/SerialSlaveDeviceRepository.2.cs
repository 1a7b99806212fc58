/*
 * Reuses TcpSlaveDeviceRepository unchanged, so serial slave devices are read, checked and written
 * as TcpSlaveDevice aggregates, with the same JSON file and CSV tag file.
 */
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates.Base;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Repositories
{
    internal class SerialSlaveDeviceRepository(
        IMemoryStorage memoryStorage,
        IFileStorage fileStorage,
        ITargetRepository targetRepository,
        JsonConverter converter
    ) : TcpSlaveDeviceRepository(memoryStorage, fileStorage, targetRepository, converter)
    {
    }
}
