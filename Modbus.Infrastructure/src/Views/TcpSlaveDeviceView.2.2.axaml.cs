/*
 * Creates in code the item visuals for the TCP slave device screen: text cells that pass their
 * bound value through the EnumToLocalizedStringConverter resource, and data templates for
 * RegisterTreeNode rows. Every builder makes its own context from the service provider. It pushes
 * each element onto the context's parent stack before setting its properties and pops it
 * afterwards, so resource lookups begin at the right parent; the stack must end balanced. The row
 * templates defer content to another builder, which makes a new control tree per row. The address
 * cell binds one-way to its node through CreateNodeBinding.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Markup.Xaml.Converters;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Styling;
using System;
using System.Globalization;
using Modbus.Infrastructure.Presentation.ViewModels;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Modbus.Infrastructure.Presentation.Converter;

namespace Modbus.Infrastructure.Presentation.Views;
public partial class TcpSlaveDeviceView : UserControl
{
    private partial class XamlClosure_15
    {
        /// <summary>
        /// Creates a text cell showing the bound item converted to text by the
        /// EnumToLocalizedStringConverter resource.
        /// </summary>
        public static object Build_12(IServiceProvider serviceProvider)
        {
            var context = CreateContext(serviceProvider);
            var textBlock = new TextBlock();
            // The text block is recorded as the root of the returned tree.
            context.IntermediateRoot = textBlock;
            ((ISupportInitialize)textBlock).BeginInit();
            // Pushing the text block first makes the resource lookup below begin from it.
            context.PushParent(textBlock);

            // With no path, the binding takes the element's DataContext as its value and passes it
            // whole to the converter.
            var binding = new ReflectionBindingExtension();
            context.PushParent(binding);
            // The converter has to be assigned before ProvideValue, since that call builds the
            // binding from the extension's current settings. An unknown resource key fails during
            // the build of the cell.
            binding.Converter = (IValueConverter)new StaticResourceExtension("EnumToLocalizedStringConverter").ProvideValue(context);
            context.PopParent();
            textBlock.Bind(TextBlock.TextProperty, binding.ProvideValue(context));

            // Pops run in reverse order of the pushes, and EndInit waits until the binding is
            // attached.
            context.PopParent();
            ((ISupportInitialize)textBlock).EndInit();
            return textBlock;
        }

        /// <summary>
        /// Identical to Build_12, kept separate so each use gets its own text block and converter
        /// binding.
        /// </summary>
        public static object Build_13(IServiceProvider serviceProvider)
        {
            var context = CreateContext(serviceProvider);
            var textBlock = new TextBlock();
            context.IntermediateRoot = textBlock;
            ((ISupportInitialize)textBlock).BeginInit();
            context.PushParent(textBlock);

            var binding = new ReflectionBindingExtension();
            context.PushParent(binding);
            binding.Converter = (IValueConverter)new StaticResourceExtension("EnumToLocalizedStringConverter").ProvideValue(context);
            context.PopParent();
            textBlock.Bind(TextBlock.TextProperty, binding.ProvideValue(context));

            context.PopParent();
            ((ISupportInitialize)textBlock).EndInit();
            return textBlock;
        }

        /// <summary>
        /// Creates a DataTemplate limited to RegisterTreeNode items. Its content is Build_15, given
        /// by function address and run again each time the template is applied.
        /// </summary>
        public static unsafe object Build_14(IServiceProvider serviceProvider)
        {
            var context = CreateContext(serviceProvider);
            var template = new DataTemplate();
            context.PushParent(template);
            template.DataType = typeof(RegisterTreeNode);
            // The context travels with the deferred factory, so later builds still reach resources
            // and the view as root object.
            template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&Build_15, context);
            context.PopParent();
            return template;
        }

        /// <summary>
        /// Creates one address cell: a named border whose dock panel holds an arrow image, an add
        /// icon and the address text.
        /// </summary>
        public static object Build_15(IServiceProvider serviceProvider)
        {
            var context = CreateContext(serviceProvider);
            var border = new Border();
            context.IntermediateRoot = border;
            ((ISupportInitialize)border).BeginInit();
            context.PushParent(border);
            border.Name = "AddressCellBorder";
            // With the name registered, code can find this border by name inside the built row's
            // name scope.
            context.AvaloniaNameScope.Register("AddressCellBorder", border);

            var dockPanel = new DockPanel();
            ((ISupportInitialize)dockPanel).BeginInit();
            border.Child = dockPanel;
            context.PushParent(dockPanel);
            dockPanel.Margin = new Thickness(0, 0, 0, 0);

            var arrowImage = new Image();
            ((ISupportInitialize)arrowImage).BeginInit();
            // Without a Dock value, DockPanel lays children left in the order added, and by
            // default the last one, the address text, takes the leftover width.
            dockPanel.Children.Add(arrowImage);
            context.PushParent(arrowImage);
            // The bitmap comes from the asset path on every row build and is drawn at 20 by 20.
            arrowImage.Source = (IImage)new BitmapTypeConverter().ConvertFrom(context, CultureInfo.InvariantCulture, "/Presentation/Assets/ic_bitmask_arrow.png");
            arrowImage.Width = 20;
            arrowImage.Height = 20;
            // The add icon and the address text use the same hover flag, so the three appear and
            // hide together when the node raises PropertyChanged for IsAddressCellHover.
            arrowImage.Bind(Visual.IsVisibleProperty, CreateNodeBinding(nameof(RegisterTreeNode.IsAddressCellHover), node => node.IsAddressCellHover).ProvideValue(context));
            context.PopParent();
            ((ISupportInitialize)arrowImage).EndInit();

            var addIcon = new PathIcon();
            ((ISupportInitialize)addIcon).BeginInit();
            dockPanel.Children.Add(addIcon);
            context.PushParent(addIcon);
            addIcon.Data = Geometry.Parse("M5.46387 0C5.87808 -1.47514e-07 6.21387 0.335786 6.21387 0.75V4.71387H10.1777C10.5919 4.71387 10.9276 5.04974 10.9277 5.46387C10.9277 5.87808 10.5919 6.21387 10.1777 6.21387H6.21387V10.1777C6.21387 10.5919 5.87808 10.9277 5.46387 10.9277C5.04974 10.9276 4.71387 10.5919 4.71387 10.1777V6.21387H0.75C0.335786 6.21387 -2.10734e-08 5.87808 0 5.46387C9.58278e-05 5.04974 0.335846 4.71387 0.75 4.71387H4.71387V0.75C4.71387 0.335846 5.04974 9.56231e-05 5.46387 0Z");
            // Bound as a dynamic resource, so the icon follows a replaced DarkGray9, whereas the
            // text brush below stays fixed.
            addIcon.Bind(PathIcon.ForegroundProperty, new DynamicResourceExtension("DarkGray9").ProvideValue(context));
            addIcon.Bind(Visual.IsVisibleProperty, CreateNodeBinding(nameof(RegisterTreeNode.IsAddressCellHover), node => node.IsAddressCellHover).ProvideValue(context));
            addIcon.Width = 11;
            addIcon.Height = 11;
            // The handler is the view's AddTag_PointerPressed, read from the root object. Because
            // handledEventsToo is false, it is skipped for presses already handled. The icon's
            // DataContext is the row's RegisterTreeNode.
            addIcon.AddHandler(InputElement.PointerPressedEvent, context.RootObject.AddTag_PointerPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
            context.PopParent();
            ((ISupportInitialize)addIcon).EndInit();

            var addressTextBlock = new TextBlock();
            ((ISupportInitialize)addressTextBlock).BeginInit();
            dockPanel.Children.Add(addressTextBlock);
            context.PushParent(addressTextBlock);
            addressTextBlock.Name = "displayAddressTextBlock";
            context.AvaloniaNameScope.Register("displayAddressTextBlock", addressTextBlock);
            // Text tracks the node's Address each time the node raises PropertyChanged with that
            // name.
            addressTextBlock.Bind(TextBlock.TextProperty, CreateNodeBinding(nameof(RegisterTreeNode.Address), node => node.Address).ProvideValue(context));
            addressTextBlock.Bind(Visual.IsVisibleProperty, CreateNodeBinding(nameof(RegisterTreeNode.IsAddressCellHover), node => node.IsAddressCellHover).ProvideValue(context));
            // A fixed packed color, not a resource, so resource changes leave it as is.
            addressTextBlock.Foreground = new ImmutableSolidColorBrush(4291283406u);
            addressTextBlock.Padding = new Thickness(0, 4, 0, 4);
            addressTextBlock.Margin = new Thickness(0, 0, 0, 0);
            // The node's HoverBackground sets the background, so hover highlighting is driven from
            // the node.
            addressTextBlock.Bind(TextBlock.BackgroundProperty, CreateNodeBinding(nameof(RegisterTreeNode.HoverBackground), node => node.HoverBackground).ProvideValue(context));
            addressTextBlock.VerticalAlignment = VerticalAlignment.Center;
            // Center placement plus these offsets moves the tooltip 10 units left and 32 down from
            // the text block's center, shown after 150 milliseconds of hover.
            ToolTip.SetHorizontalOffset(addressTextBlock, -10);
            ToolTip.SetVerticalOffset(addressTextBlock, 32);
            ToolTip.SetPlacement(addressTextBlock, PlacementMode.Center);
            ToolTip.SetShowDelay(addressTextBlock, 150);

            var toolTip = new ToolTip();
            ((ISupportInitialize)toolTip).BeginInit();
            // The tooltip becomes the text block's tip first and is then pushed, so the
            // TransparentToolTip lookup begins from it.
            ToolTip.SetTip(addressTextBlock, toolTip);
            context.PushParent(toolTip);
            toolTip.Theme = (ControlTheme)new StaticResourceExtension("TransparentToolTip").ProvideValue(context);
            // Content is the node's ToolTip value, displayed with the transparent theme.
            toolTip.Bind(ContentControl.ContentProperty, CreateNodeBinding(nameof(RegisterTreeNode.ToolTip), node => node.ToolTip).ProvideValue(context));
            context.PopParent();
            ((ISupportInitialize)toolTip).EndInit();

            // Unwinds from the innermost element out: tooltip, text block, dock panel, border,
            // each popped before its EndInit.
            context.PopParent();
            ((ISupportInitialize)addressTextBlock).EndInit();

            context.PopParent();
            ((ISupportInitialize)dockPanel).EndInit();

            context.PopParent();
            ((ISupportInitialize)border).EndInit();
            return border;
        }

        /// <summary>
        /// Another RegisterTreeNode template shaped like Build_14, whose content is deferred to
        /// Build_17.
        /// </summary>
        public static unsafe object Build_16(IServiceProvider serviceProvider)
        {
            var context = CreateContext(serviceProvider);
            var template = new DataTemplate();
            context.PushParent(template);
            template.DataType = typeof(RegisterTreeNode);
            template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&Build_17, context);
            context.PopParent();
            return template;
        }

        /// <summary>
        /// Creates a compiled binding with a single property step that reads through getter.
        /// Casting the target to RegisterTreeNode throws InvalidCastException if the DataContext is
        /// another type, and the null setter keeps the binding read-only.
        /// </summary>
        private static CompiledBindingExtension CreateNodeBinding<T>(string propertyName, Func<RegisterTreeNode, T> getter)
        {
            var propertyInfo = new ClrPropertyInfo(propertyName, target => getter((RegisterTreeNode)target), null, typeof(T));
            // The INPC accessor watches the node's PropertyChanged and reads again through getter
            // when the name equals propertyName; nameof keeps those names in step. For example,
            // PropertyChanged("Address") updates only the address text.
            return new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .Property(propertyInfo, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
        }
    }
}
