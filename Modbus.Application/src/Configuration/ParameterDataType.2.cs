using Modbus.DAL.Models.Base;

namespace Modbus.Application.Configuration;

/// <summary>
///     Типы параметров.
/// </summary>
internal enum ParameterDataType
{
    /// <summary>
    ///     Логический тип.
    /// </summary>
    Bool = 0,

    /// <summary>
    ///     8-битный тип.
    /// </summary>
    Byte = 1,

    /// <summary>
    ///     16-битный тип.
    /// </summary>
    Word = 2
}
