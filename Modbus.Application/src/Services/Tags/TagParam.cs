namespace Modbus.Application.Services.Tags;

/// <summary>
/// Represents the parameters associated with a tag.
/// </summary>
internal class TagParam
{
    /// <summary>
    /// Gets or sets the id of the tag (unique for every tag).
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the size of the tag.
    /// </summary>
    public int Size { get; set; }

    /// <summary>
    /// Gets or sets the alignment of the tag.
    /// </summary>
    public int Alignment { get; set; }

    /// <summary>
    /// Gets or sets the bitmask associated with the tag.
    /// </summary>
    public IDictionary<string, string>? Bitmask { get; set; }

    /// <summary>
    /// Gets or sets the functions associated with the tag.
    /// </summary>
    public List<TagFunction>? Functions { get; set; }
}
