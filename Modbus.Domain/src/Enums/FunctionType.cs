/*
 * Kinds of register access a tag uses; NotSet marks a tag with none chosen.
 */
namespace Modbus.Domain.Enums
{
    /// <summary>
    /// Modbus Function Codes to handle variables.
    /// </summary>
    internal enum FunctionType
    {
        NotSet = 0,
        ReadHold,
        ReadInput,
        WriteSingle,
        WriteMultiple
    }
}
