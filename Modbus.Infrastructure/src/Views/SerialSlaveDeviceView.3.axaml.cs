/*
 * Builds the tree grid's register cells in code. The template factories return FuncDataTemplate
 * objects typed to RegisterTreeNode, and each call of their build delegate creates new controls
 * for one cell. Named parts are registered in the template's name scope. Every value reaches the
 * controls through bindings on the row's DataContext, so the node type must expose the bound
 * property names used below.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Infrastructure.Presentation.Views;

public partial class SerialSlaveDeviceView : UserControl
{
    /// <summary>
    /// Path data that Geometry.Parse turns into the add-tag icon's shape each time an address cell
    /// is built.
    /// </summary>
    private const string PlusIconGeometry =
        "M5.46387 0C5.87808 -1.47514e-07 6.21387 0.335786 6.21387 0.75V4.71387H10.1777C10.5919 4.71387 10.9276 5.04974 10.9277 5.46387C10.9277 5.87808 10.5919 6.21387 10.1777 6.21387H6.21387V10.1777C6.21387 10.5919 5.87808 10.9277 5.46387 10.9277C5.04974 10.9276 4.71387 10.5919 4.71387 10.1777V6.21387H0.75C0.335786 6.21387 -2.10734e-08 5.87808 0 5.46387C9.58278e-05 5.04974 0.335846 4.71387 0.75 4.71387H4.71387V0.75C4.71387 0.335846 5.04974 9.56231e-05 5.46387 0Z";

    private static readonly Lazy<Bitmap> BitmaskArrowBitmap = new(() =>
    {
        using var stream = AssetLoader.Open(new Uri("avares://Modbus.Infrastructure/Presentation/Assets/ic_bitmask_arrow.png"));
        return new Bitmap(stream);
    });

    private TextBlock CreateLocalizedEnumTextBlock()
    {
        var textBlock = new TextBlock();
        // A Binding with no path binds Text to the DataContext itself, so the enum value goes
        // through the converter. If the resource is not found, the as cast gives null and the
        // value is shown unconverted.
        textBlock.Bind(TextBlock.TextProperty, new Binding
        {
            Converter = this.FindResource("EnumToLocalizedStringConverter") as IValueConverter
        });
        return textBlock;
    }

    private IDataTemplate CreateAddressCellTemplate()
    {
        // The item argument is ignored, because the controls take their values through DataContext
        // bindings rather than from the item at build time.
        return new FuncDataTemplate<RegisterTreeNode>((_, nameScope) => BuildAddressCell(nameScope));
    }

    private IDataTemplate CreateNameCellTemplate()
    {
        return new FuncDataTemplate<RegisterTreeNode>((_, nameScope) => BuildNameCell(nameScope));
    }

    private Control BuildAddressCell(INameScope nameScope)
    {
        var addressCellBorder = new Border { Name = "AddressCellBorder" };
        // Registering the border in the cell's name scope lets a lookup by name within that cell
        // find it.
        nameScope.Register("AddressCellBorder", addressCellBorder);

        // Children dock left in the order they are added. Because LastChildFill defaults to true,
        // the address text block, added last, fills the remaining width.
        var dockPanel = new DockPanel { Margin = new Thickness(0, 0, 0, 0) };
        addressCellBorder.Child = dockPanel;

        var bitmaskArrow = new Image
        {
            Source = BitmaskArrowBitmap.Value,
            Width = 20,
            Height = 20
        };
        bitmaskArrow.Bind(Visual.IsVisibleProperty, new Binding("IsBitmaskBit"));
        dockPanel.Children.Add(bitmaskArrow);

        var addTagIcon = new PathIcon
        {
            Data = Geometry.Parse(PlusIconGeometry),
            Width = 11,
            Height = 11
        };
        // GetResourceObservable keeps the foreground in step with later changes to the DarkGray9
        // resource.
        addTagIcon.Bind(TemplatedControl.ForegroundProperty, addTagIcon.GetResourceObservable("DarkGray9"));
        addTagIcon.Bind(Visual.IsVisibleProperty, new Binding("IsAddTagVisible"));
        addTagIcon.AddHandler(InputElement.PointerPressedEvent, AddTag_PointerPressed);
        dockPanel.Children.Add(addTagIcon);

        var displayAddressTextBlock = new TextBlock
        {
            Name = "displayAddressTextBlock",
            Foreground = new ImmutableSolidColorBrush(0xFFC7C9CEu),
            Padding = new Thickness(0, 4, 0, 4),
            Margin = new Thickness(0, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        nameScope.Register("displayAddressTextBlock", displayAddressTextBlock);
        displayAddressTextBlock.Bind(TextBlock.TextProperty, new Binding("DisplayAddress"));
        displayAddressTextBlock.Bind(Visual.IsVisibleProperty, new Binding("IsAddressVisible"));
        displayAddressTextBlock.Bind(TextBlock.BackgroundProperty, new Binding("AddressBackground"));

        // With Center placement, the tooltip is centred on the text and then shifted 10 left and
        // 32 down. It appears after 150 ms.
        ToolTip.SetHorizontalOffset(displayAddressTextBlock, -10);
        ToolTip.SetVerticalOffset(displayAddressTextBlock, 32);
        ToolTip.SetPlacement(displayAddressTextBlock, PlacementMode.Center);
        ToolTip.SetShowDelay(displayAddressTextBlock, 150);

        // If the TransparentToolTip resource is missing, Theme is null and the default tooltip
        // theme applies.
        var toolTip = new ToolTip
        {
            Theme = this.FindResource("TransparentToolTip") as ControlTheme
        };
        toolTip.Bind(ContentControl.ContentProperty, new Binding("AddressToolTip"));
        ToolTip.SetTip(displayAddressTextBlock, toolTip);

        dockPanel.Children.Add(displayAddressTextBlock);

        return addressCellBorder;
    }
}
