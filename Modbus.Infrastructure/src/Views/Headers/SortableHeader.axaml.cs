/*
 * Draws a table column header with a title and two sort arrows, highlighting the arrow that
 * matches the current sort direction. Assigning SortDirection stores the direction and derives one
 * highlight flag per arrow. The template binds each arrow's geometry and flag, so the highlighted
 * and dimmed versions of that arrow swap visibility.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Metadata;

namespace Modbus.Infrastructure.Presentation.Views.Headers;

public partial class SortableHeader: UserControl 
{
    #region Private Fields
    /// <summary>
    /// Parsed once per instance and only read afterwards through AscGlyphData and DescGlyphData.
    /// </summary>
    private readonly Geometry _ascGlyph = Geometry.Parse("M0.647423 3.35355C0.842685 3.54882 1.15927 3.54882 1.35453 3.35355L3.00098 1.70711L4.64742 3.35355C4.84269 3.54882 5.15927 3.54882 5.35453 3.35355C5.54979 3.15829 5.54979 2.84171 5.35453 2.64645L3.35453 0.646446C3.15927 0.451184 2.84269 0.451184 2.64742 0.646446L0.647423 2.64645C0.452161 2.84171 0.452161 3.15829 0.647423 3.35355Z");
    private readonly Geometry _descGlyph = Geometry.Parse("M5.35453 0.646447C5.15927 0.451184 4.84269 0.451184 4.64742 0.646447L3.00098 2.29289L1.35453 0.646446C1.15927 0.451184 0.842685 0.451184 0.647423 0.646446C0.452161 0.841708 0.452161 1.15829 0.647423 1.35355L2.64742 3.35355C2.84268 3.54882 3.15927 3.54882 3.35453 3.35355L5.35453 1.35355C5.54979 1.15829 5.54979 0.841709 5.35453 0.646447Z");
    #endregion Private Fields

    #region Dependency Properties
    public string HeaderText
    {
        get => GetValue(HeaderTextProperty);
        set => SetValue(HeaderTextProperty, value);
    }

    public ListSortDirection? SortDirection
    {
        get => GetValue(SortDirectionProperty);
        set
        {
            SetValue(SortDirectionProperty, value);
            // Both flags are derived from the stored value. For example, Descending gives false
            // and true, and null gives false for both so no arrow is highlighted.
            SetValue(AscGlyphHighlightProperty, SortDirection is ListSortDirection.Ascending);
            SetValue(DescGlyphHighlightProperty, SortDirection is ListSortDirection.Descending);
        }
    }

    /// <summary>
    /// Read-only views of the derived flags. They change only through the SortDirection setter.
    /// </summary>
    public bool? AscGlyphHighlight => GetValue(AscGlyphHighlightProperty);
    public bool? DescGlyphHighlight => GetValue(DescGlyphHighlightProperty);
    
    /// <summary>
    /// Exposed so the template can bind path data through an ancestor lookup.
    /// </summary>
    public Geometry AscGlyphData => _ascGlyph;
    public Geometry DescGlyphData => _descGlyph;
    #endregion Dependency Properties

    #region Static Fields
    private static readonly StyledProperty<string> HeaderTextProperty = AvaloniaProperty.Register<SortableHeader, string>(nameof(HeaderText));
    private static readonly StyledProperty<ListSortDirection?> SortDirectionProperty = AvaloniaProperty.Register<SortableHeader, ListSortDirection?>(nameof(SortDirection));
    private static readonly StyledProperty<bool?> AscGlyphHighlightProperty = AvaloniaProperty.Register<SortableHeader, bool?>(nameof(AscGlyphHighlight));
    private static readonly StyledProperty<bool?> DescGlyphHighlightProperty = AvaloniaProperty.Register<SortableHeader, bool?>(nameof(DescGlyphHighlight));
    #endregion Static Fields

    #region Public Constructors
    public SortableHeader()
    {
        InitializeComponent();
        // Going through the setter turns both flags into false instead of leaving them at their
        // default null.
        SortDirection = null;
    }
    #endregion Public Constructors
}
