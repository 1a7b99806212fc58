/*
 * Identifies which aspect of a tag changed, so an update can name the field it touches.
 */
namespace Modbus.Domain.Enums
{
    /// <summary>
    /// Tag Update Type.
    /// </summary>
    internal enum TagUpdateType
    {
        Comment = 0,
        VariableRead,
        VariableWrite,
        UsingBitmask,
        BitmaskExpanded,
        Delete,
        FunctionCode,
        Address,
        DataType,
        IsBeingAdded,
        DiagnosticError
    }
}
