/*
 * Whether a tag function reads or writes; GetFunctionMode returns it nullable.
 */
namespace Modbus.Application.Services.Tags
{
    public enum FunctionMode
    {
        Read,
        Write
    }
}
