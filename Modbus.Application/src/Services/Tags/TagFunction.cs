namespace Modbus.Application.Services.Tags;

/// <summary>
/// Represents a tag's function definition with name, enum value, and optional description.
/// </summary>
internal class TagFunction
{
    /// <summary>
    /// Gets or sets the name of the function.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the enumeration value for the function.
    /// </summary>
    public string? EnumValue { get; set; }

    /// <summary>
    /// Gets or sets the description of the function.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Gets or sets the Function mode (I/O).
    /// </summary>
    public FunctionMode Mode { get; set; }
}
