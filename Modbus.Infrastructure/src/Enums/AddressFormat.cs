namespace Modbus.Infrastructure.Presentation.Enums
{
    /// <summary>
    /// How register addresses are shown: decimal, hexadecimal, or hexadecimal with a 0x prefix.
    /// </summary>
    public enum AddressFormat
    {
        DEC,
        HEX,
        HEX_0x_Prefix
    }
}
