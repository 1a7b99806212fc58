namespace Modbus.Infrastructure.Presentation.Enums
{
    /// <summary>
    /// Severity of an error tooltip; it picks the default icon.
    /// </summary>
    public enum ErrorToolTipSeverity
    {
        Error,
        Warning,
        Info,
        Hint
    }
}
