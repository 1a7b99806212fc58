/*
 * Backs a sort-aware address column header whose arrow highlighting follows a single nullable sort
 * direction. Assigning SortDirection stores it and recomputes two highlight flags. The markup
 * binds these flags to pairs of dim and lit arrow paths. Pressing the label toggles the
 * number-format dropdown.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using System.ComponentModel;
using System.Dynamic;

namespace Modbus.Infrastructure.Presentation.Views.SlaveDeviceHeaders
{
    public partial class AddressHeader : UserControl
    {
        private static readonly StyledProperty<ListSortDirection?> SortDirectionProperty =
            AvaloniaProperty.Register<AddressHeader, ListSortDirection?>(nameof(SortDirection));
        /// <summary>
        /// Holds true only for Ascending; the markup shows the lit ascending path when true and the
        /// dim one otherwise.
        /// </summary>
        private static readonly StyledProperty<bool?> AscGlyphHighlightProperty =
            AvaloniaProperty.Register<AddressHeader, bool?>(nameof(AscGlyphHighlight));
        private static readonly StyledProperty<bool?> DescGlyphHighlightProperty =
            AvaloniaProperty.Register<AddressHeader, bool?>(nameof(DescGlyphHighlight));
        /// <summary>
        /// Parsed once per instance and exposed read-only, so both paths of a pair share one
        /// geometry object.
        /// </summary>
        private readonly Geometry _ascGlyph = Geometry.Parse("M0.647423 3.35355C0.842685 3.54882 1.15927 3.54882 1.35453 3.35355L3.00098 1.70711L4.64742 3.35355C4.84269 3.54882 5.15927 3.54882 5.35453 3.35355C5.54979 3.15829 5.54979 2.84171 5.35453 2.64645L3.35453 0.646446C3.15927 0.451184 2.84269 0.451184 2.64742 0.646446L0.647423 2.64645C0.452161 2.84171 0.452161 3.15829 0.647423 3.35355Z");
        private readonly Geometry _descGlyph = Geometry.Parse("M5.35453 0.646447C5.15927 0.451184 4.84269 0.451184 4.64742 0.646447L3.00098 2.29289L1.35453 0.646446C1.15927 0.451184 0.842685 0.451184 0.647423 0.646446C0.452161 0.841708 0.452161 1.15829 0.647423 1.35355L2.64742 3.35355C2.84268 3.54882 3.15927 3.54882 3.35453 3.35355L5.35453 1.35355C5.54979 1.15829 5.54979 0.841709 5.35453 0.646447Z");
        public bool? AscGlyphHighlight => GetValue(AscGlyphHighlightProperty);
        public bool? DescGlyphHighlight => GetValue(DescGlyphHighlightProperty);
        public Geometry AscGlyphData => _ascGlyph;
        public Geometry DescGlyphData => _descGlyph;
        public ListSortDirection? SortDirection
        {
            get => GetValue(SortDirectionProperty);
            // Both flags are derived from the value read back after storing. For example,
            // Descending yields false and true, and null yields false and false. The flags are
            // recomputed only in this setter.
            set
            {
                SetValue(SortDirectionProperty, value);
                SetValue(AscGlyphHighlightProperty, SortDirection == ListSortDirection.Ascending);
                SetValue(DescGlyphHighlightProperty, SortDirection == ListSortDirection.Descending);
            }
        }

        public AddressHeader()
        {
            this.InitializeComponent();

            // Runs the setter so both flags become false instead of their unset null default,
            // which shows the dim arrows.
            SortDirection = null;
        }

        private void AddressText_MousePressed(object sender, PointerPressedEventArgs e)
        {
            // Inverting the current state means a second press closes a dropdown the first one
            // opened.
            addressFormatBox.IsDropDownOpen = !addressFormatBox.IsDropDownOpen;
        }
    }
}
