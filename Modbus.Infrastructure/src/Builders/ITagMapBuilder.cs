/*
 * Builds one page of register rows from the tags of a map.
 */
using Modbus.Domain.ValueObjects;
using Modbus.Infrastructure.Presentation.ViewModels;
using System.Collections.Generic;

namespace Modbus.Infrastructure.Presentation.Builders
{
    internal interface ITagMapBuilder
    {
        List<RegisterTreeNode> BuildMap(IReadOnlyCollection<Tag> tags, int maxRegisters, int startAddress);
    }
}
