/*
 * Constructs three visual trees as plain objects, each static method taking a service provider and
 * returning the root element for the caller to host. Build_32 and Build_33 first call
 * CreateContext to get a context. Build_32 uses that context's root object for a key handler, and
 * Build_33 uses its name scope to register named parts and its resource lookup. Values set with
 * BindingPriority.Template rank below local values, so a local value set on the same property
 * outranks them. Bindings built from a path or a Binding name resolve against each element's
 * DataContext, and TemplateBinding reads from the control that applies the template.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using Modbus.Infrastructure.Presentation.Behaviors;
namespace Modbus.Infrastructure.Presentation.Views;

public partial class TcpSlaveDeviceView : UserControl
{
private partial class XamlClosure_15
{
    public static object Build_32(IServiceProvider serviceProvider)
    {
        // The context's RootObject is the owning view, which supplies the KeyDown handler attached
        // further down.
        var context = CreateContext(serviceProvider);
        var border = new Border();
        // Setting a fully transparent brush (alpha byte zero) on hover keeps the cell unchanged in
        // appearance.
        border.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu))
            }
        });

        var textBox = new TextBox();
        border.Child = textBox;

        // Two-way, so typed text flows back into the bound property as well as being shown.
        var textBinding = new CompiledBindingExtension(new CompiledBindingPathBuilder()
            .Property(CompiledAvaloniaXaml.XamlIlHelpers.aln(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
            .Build())
        {
            Mode = BindingMode.TwoWay
        };
        textBox.Bind(TextBox.TextProperty, textBinding);

        // The target property belongs to LostFocusBehavior, which receives the bound command value
        // on this TextBox.
        var lostFocusBinding = new CompiledBindingExtension(new CompiledBindingPathBuilder()
            .Property(CompiledAvaloniaXaml.XamlIlHelpers.ani(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
            .Build());
        textBox.Bind(LostFocusBehavior.LostFocusCommandProperty, lostFocusBinding);

        // Zero border and a transparent background make the resting TextBox blend into the cell;
        // the focus style below restores a visible frame.
        textBox.BorderThickness = new Thickness(0, 0, 0, 0);
        textBox.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
        textBox.Foreground = new ImmutableSolidColorBrush(0xFFC7C9CEu);
        // Direct covers key events raised on the TextBox itself, and Bubble covers those coming up
        // from its template children. Events already marked handled are not delivered because
        // handledEventsToo is not passed.
        textBox.AddHandler(InputElement.KeyDownEvent,
            new EventHandler<KeyEventArgs>(context.RootObject.Tag_EditableCell_TextBox_KeyDown),
            RoutingStrategies.Direct | RoutingStrategies.Bubble);
        textBox.VerticalAlignment = VerticalAlignment.Center;
        textBox.Padding = new Thickness(8, 5, 8, 5);

        var visibilityBinding = new CompiledBindingExtension(new CompiledBindingPathBuilder()
            .Property(CompiledAvaloniaXaml.XamlIlHelpers.ank(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
            .Build());
        textBox.Bind(Visual.IsVisibleProperty, visibilityBinding);

        // Attached through Interaction so it is added to this TextBox's behavior collection.
        Interaction.GetBehaviors(textBox).Add(new SelectAllOnFocusBehavior());

        // The selector reaches into the TextBox template and targets only the Border named
        // PART_BorderElement while the box has focus. The thickness is uneven, 1 at the sides, 3
        // at the top and 4 at the bottom.
        textBox.Styles.Add(new Style(x => x.OfType<TextBox>().Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"))
        {
            Setters =
            {
                new Setter(Border.BorderThicknessProperty, new Thickness(1, 3, 1, 4)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF5684DDu)),
                new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF26282Cu)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(0, 0, 0, 0)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 0)),
                new Setter(Decorator.PaddingProperty, new Thickness(8, 0, 8, 0))
            }
        });

        return border;
    }

    public static object Build_33(IServiceProvider serviceProvider)
    {
        // The context gives access to the name scope and to resource lookup, both used below.
        var context = CreateContext(serviceProvider);
        var cellBorder = new Border { Name = "CellBorder" };
        // Registering the name is what lets lookups by "CellBorder" in this scope find the
        // element; setting Name alone does not add it to the scope.
        context.AvaloniaNameScope.Register("CellBorder", cellBorder);
        cellBorder.Bind(Border.BackgroundProperty, new Binding("AddressCellValidColor"));
        // Brush, thickness and radius come from the templated control, while the background comes
        // from the data item.
        cellBorder.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
        cellBorder.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
        cellBorder.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
        cellBorder.SetValue(Layoutable.MarginProperty, new Thickness(0, 0, 0, 0), BindingPriority.Template);
        cellBorder.SetValue(Decorator.PaddingProperty, new Thickness(0, 0, 0, 0), BindingPriority.Template);

        var dockPanel = new DockPanel();
        cellBorder.Child = dockPanel;

        var expanderBorder = new Border();
        dockPanel.Children.Add(expanderBorder);
        // Docked left, and the later PART_Content child fills whatever width remains.
        expanderBorder.SetValue(DockPanel.DockProperty, Dock.Left, BindingPriority.Template);
        // The "!" negates the bound value, so the 12×12 expander slot disappears whenever
        // AddressIsInEditMode is true.
        expanderBorder.Bind(Visual.IsVisibleProperty, new Binding("!AddressIsInEditMode"));
        expanderBorder.SetValue(Layoutable.MarginProperty, new Thickness(6, 0, 6, 0), BindingPriority.Template);
        expanderBorder.SetValue(Layoutable.WidthProperty, 12d, BindingPriority.Template);
        expanderBorder.SetValue(Layoutable.HeightProperty, 12d, BindingPriority.Template);

        var expanderToggle = new ToggleButton();
        expanderBorder.Child = expanderToggle;
        var chevronTheme = new StaticResourceExtension("TreeDataGridExpandCollapseChevron").ProvideValue(context) as ControlTheme;
        expanderToggle.SetValue(StyledElement.ThemeProperty, chevronTheme, BindingPriority.Template);
        // A non-focusable toggle lets a click change expansion without taking focus from the cell.
        expanderToggle.SetValue(InputElement.FocusableProperty, false, BindingPriority.Template);
        // Two-way ties the chevron to IsExpanded, so a click expands or collapses the row, and
        // expansion changed elsewhere updates the chevron.
        expanderToggle.Bind(ToggleButton.IsCheckedProperty, new TemplateBinding(TreeDataGridExpanderCell.IsExpandedProperty)
        {
            Mode = BindingMode.TwoWay
        });
        expanderToggle.Bind(Visual.IsVisibleProperty, new TemplateBinding(TreeDataGridExpanderCell.ShowExpanderProperty));

        var content = new Decorator();
        dockPanel.Children.Add(content);
        content.Name = "PART_Content";
        // Registered under the PART_Content name so the cell can find the host for its content.
        context.AvaloniaNameScope.Register("PART_Content", content);

        return cellBorder;
    }

    public static object Build_34(IServiceProvider serviceProvider)
    {
        // Unlike the other builders, this one creates no context, since it uses no name scope,
        // resources or root-object handlers.
        var border = new Border();
        border.SetValue(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(4, 4, 4, 4), BindingPriority.Template);
        border.SetValue(Decorator.PaddingProperty, new Thickness(6, 0, 6, 0), BindingPriority.Template);
        border.SetValue(Layoutable.MarginProperty, new Thickness(20, 0, 6, 0), BindingPriority.Template);
        border.SetValue(Layoutable.MinWidthProperty, 334d, BindingPriority.Template);
        border.SetValue(Layoutable.MinHeightProperty, 32d, BindingPriority.Template);
        // On hover the transparent background is replaced with an opaque brush, highlighting the
        // header.
        border.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF40444Bu))
            }
        });

        var grid = new Grid();
        border.Child = grid;

        var starColumn = new ColumnDefinition();
        starColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Star), BindingPriority.Template);
        grid.ColumnDefinitions.Add(starColumn);
        var autoColumn = new ColumnDefinition();
        // The second column is sized Auto and holds no child here, so it collapses to zero width
        // and the title gets the whole star column.
        autoColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(0, GridUnitType.Auto), BindingPriority.Template);
        grid.ColumnDefinitions.Add(autoColumn);

        var title = new TextBlock();
        grid.Children.Add(title);
        title.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
        title.Bind(TextBlock.TextProperty, new Binding("BitmaskContextMenuTitle"));
        title.SetValue(TextBlock.FontSizeProperty, 14d, BindingPriority.Template);
        // uint.MaxValue gives all four ARGB bytes 0xFF, which is opaque white.
        title.SetValue(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(uint.MaxValue), BindingPriority.Template);
        title.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
        title.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);

        return border;
    }
}
}
