/*
 * TagParam is a mutable holder for one data type's register size, alignment, bitmask map and
 * function list, and TagFunction describes one selectable Modbus function.
 */
using System.Collections.Generic;

namespace Modbus.Application.Services.Tags;
internal class TagParam
{
    public int Size { get; set; }
    public int Alignment { get; set; }
    public IDictionary<string, string> Bitmask { get; set; }
    public List<TagFunction> Functions { get; set; }
}

internal class TagFunction
{
    public string Name { get; set; }
    public string EnumValue { get; set; }
    public string Description { get; set; }
}
