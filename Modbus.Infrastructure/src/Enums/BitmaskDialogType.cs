namespace Modbus.Infrastructure.Presentation.Enums
{
    /// <summary>
    /// The question a bitmask confirmation dialog asks.
    /// </summary>
    internal enum BitmaskDialogType
    {
        RemoveBitmask,
        ChangeDataType,
        ImportRegistersWithBitmaskFlags
    }
}
