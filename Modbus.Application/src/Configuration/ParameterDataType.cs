/*
 * Names the value kinds a configuration parameter can hold.
 */
namespace Modbus.Application.Configuration
{
    internal enum ParameterDataType
    {
        Bool,
        Byte,
        Word,
    }
}
