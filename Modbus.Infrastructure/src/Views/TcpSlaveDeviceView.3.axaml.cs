/*
 * Builds the per-item visuals of the TCP slave device screen in code: two text cells that show
 * their bound value through the EnumToLocalizedStringConverter resource, and data templates for
 * RegisterTreeNode rows. Each builder makes a context from the service provider, pushes every
 * element onto the context's parent stack before setting its properties and pops it afterwards, so
 * resource lookups start from the right parent; pushes and pops must stay balanced. The row
 * templates defer their content to a separate builder, so each row gets a fresh control tree. The
 * address cell reads its node through one-way bindings made by CreateNodeBinding.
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
        /// Builds a text cell whose Text is the bound item itself, turned into display text by the
        /// EnumToLocalizedStringConverter resource.
        /// </summary>
        public static object Build_12(IServiceProvider serviceProvider)
        {
            var context = CreateContext(serviceProvider);
            var textBlock = new TextBlock();
            // Marks the text block as the root of the tree this builder returns.
            context.IntermediateRoot = textBlock;
            ((ISupportInitialize)textBlock).BeginInit();
            // Pushed first so the resource lookup below starts from this text block.
            context.PushParent(textBlock);

            // No path is set, so the binding reads the element's DataContext as a whole and hands
            // it to the converter.
            var binding = new ReflectionBindingExtension();
            context.PushParent(binding);
            // The converter must be set before ProvideValue on the binding, because that call
            // produces the binding from the extension's settings at that moment. A missing
            // resource key makes the lookup fail while the cell is being built.
            binding.Converter = (IValueConverter)new StaticResourceExtension("EnumToLocalizedStringConverter").ProvideValue(context);
            context.PopParent();
            textBlock.Bind(TextBlock.TextProperty, binding.ProvideValue(context));

            // Pops mirror the pushes in reverse order, and EndInit comes only after the binding is
            // in place.
            context.PopParent();
            ((ISupportInitialize)textBlock).EndInit();
            return textBlock;
        }

        /// <summary>
        /// Same cell as Build_12, built separately so each caller gets its own text block and
        /// converter binding.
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
        /// Returns a DataTemplate that matches only RegisterTreeNode items. Its content is
        /// Build_15, passed by function address and run each time the template is applied.
        /// </summary>
        public static unsafe object Build_14(IServiceProvider serviceProvider)
        {
            var context = CreateContext(serviceProvider);
            var template = new DataTemplate();
            context.PushParent(template);
            template.DataType = typeof(RegisterTreeNode);
            // The current context is passed along so that deferred builds can still resolve
            // resources and reach the view as root object.
            template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&Build_15, context);
            context.PopParent();
            return template;
        }

        /// <summary>
        /// Builds one address cell: a named border around a dock panel holding an arrow image, an
        /// add icon and the address text.
        /// </summary>
        public static object Build_15(IServiceProvider serviceProvider)
        {
            var context = CreateContext(serviceProvider);
            var border = new Border();
            context.IntermediateRoot = border;
            ((ISupportInitialize)border).BeginInit();
            context.PushParent(border);
            border.Name = "AddressCellBorder";
            // Registering the name lets code look this border up by name within the built row's
            // name scope.
            context.AvaloniaNameScope.Register("AddressCellBorder", border);

            var dockPanel = new DockPanel();
            ((ISupportInitialize)dockPanel).BeginInit();
            border.Child = dockPanel;
            context.PushParent(dockPanel);
            dockPanel.Margin = new Thickness(0, 0, 0, 0);

            var arrowImage = new Image();
            ((ISupportInitialize)arrowImage).BeginInit();
            // No Dock is set on any child, so DockPanel docks each one left in insertion order,
            // and by default the last child, the address text, fills the remaining width.
            dockPanel.Children.Add(arrowImage);
            context.PushParent(arrowImage);
            // The bitmap is loaded from the asset path each time a row is built, at a fixed 20 by
            // 20 size.
            arrowImage.Source = (IImage)new BitmapTypeConverter().ConvertFrom(context, CultureInfo.InvariantCulture, "/Presentation/Assets/ic_bitmask_arrow.png");
            arrowImage.Width = 20;
            arrowImage.Height = 20;
            // The add icon and the address text bind to the same hover flag, so all three toggle
            // together when the node raises PropertyChanged for IsAddressCellHover.
            arrowImage.Bind(Visual.IsVisibleProperty, CreateNodeBinding(nameof(RegisterTreeNode.IsAddressCellHover), node => node.IsAddressCellHover).ProvideValue(context));
            context.PopParent();
            ((ISupportInitialize)arrowImage).EndInit();

            var addIcon = new PathIcon();
            ((ISupportInitialize)addIcon).BeginInit();
            dockPanel.Children.Add(addIcon);
            context.PushParent(addIcon);
            addIcon.Data = Geometry.Parse("M5.46387 0C5.87808 -1.47514e-07 6.21387 0.335786 6.21387 0.75V4.71387H10.1777C10.5919 4.71387 10.9276 5.04974 10.9277 5.46387C10.9277 5.87808 10.5919 6.21387 10.1777 6.21387H6.21387V10.1777C6.21387 10.5919 5.87808 10.9277 5.46387 10.9277C5.04974 10.9276 4.71387 10.5919 4.71387 10.1777V6.21387H0.75C0.335786 6.21387 -2.10734e-08 5.87808 0 5.46387C9.58278e-05 5.04974 0.335846 4.71387 0.75 4.71387H4.71387V0.75C4.71387 0.335846 5.04974 9.56231e-05 5.46387 0Z");
            // A dynamic resource, so the icon picks up a replaced DarkGray9 at run time, unlike
            // the fixed text brush below.
            addIcon.Bind(PathIcon.ForegroundProperty, new DynamicResourceExtension("DarkGray9").ProvideValue(context));
            addIcon.Bind(Visual.IsVisibleProperty, CreateNodeBinding(nameof(RegisterTreeNode.IsAddressCellHover), node => node.IsAddressCellHover).ProvideValue(context));
            addIcon.Width = 11;
            addIcon.Height = 11;
            // Runs the view's AddTag_PointerPressed, taken from the root object. Because
            // handledEventsToo is false, presses already marked handled skip it. The icon's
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
            // Text follows the node's Address whenever the node raises PropertyChanged for it.
            addressTextBlock.Bind(TextBlock.TextProperty, CreateNodeBinding(nameof(RegisterTreeNode.Address), node => node.Address).ProvideValue(context));
            addressTextBlock.Bind(Visual.IsVisibleProperty, CreateNodeBinding(nameof(RegisterTreeNode.IsAddressCellHover), node => node.IsAddressCellHover).ProvideValue(context));
            // A fixed packed color rather than a theme resource, so it does not follow resource
            // changes.
            addressTextBlock.Foreground = new ImmutableSolidColorBrush(4291283406u);
            addressTextBlock.Padding = new Thickness(0, 4, 0, 4);
            addressTextBlock.Margin = new Thickness(0, 0, 0, 0);
            // Background follows HoverBackground, so the node itself drives the hover highlight.
            addressTextBlock.Bind(TextBlock.BackgroundProperty, CreateNodeBinding(nameof(RegisterTreeNode.HoverBackground), node => node.HoverBackground).ProvideValue(context));
            addressTextBlock.VerticalAlignment = VerticalAlignment.Center;
            // With Center placement these offsets shift the tooltip 10 units left and 32 units
            // down from the text block's center, and it opens after 150 milliseconds of hover.
            ToolTip.SetHorizontalOffset(addressTextBlock, -10);
            ToolTip.SetVerticalOffset(addressTextBlock, 32);
            ToolTip.SetPlacement(addressTextBlock, PlacementMode.Center);
            ToolTip.SetShowDelay(addressTextBlock, 150);

            var toolTip = new ToolTip();
            ((ISupportInitialize)toolTip).BeginInit();
            // Attached as the text block's tip first, then pushed as parent so the
            // TransparentToolTip lookup starts from the tooltip.
            ToolTip.SetTip(addressTextBlock, toolTip);
            context.PushParent(toolTip);
            toolTip.Theme = (ControlTheme)new StaticResourceExtension("TransparentToolTip").ProvideValue(context);
            // The node's ToolTip value becomes the content, drawn with the transparent theme.
            toolTip.Bind(ContentControl.ContentProperty, CreateNodeBinding(nameof(RegisterTreeNode.ToolTip), node => node.ToolTip).ProvideValue(context));
            context.PopParent();
            ((ISupportInitialize)toolTip).EndInit();

            // Unwinds innermost first: tooltip, text block, dock panel, border. Each EndInit
            // follows its own pop.
            context.PopParent();
            ((ISupportInitialize)addressTextBlock).EndInit();

            context.PopParent();
            ((ISupportInitialize)dockPanel).EndInit();

            context.PopParent();
            ((ISupportInitialize)border).EndInit();
            return border;
        }

        /// <summary>
        /// Second RegisterTreeNode template, same shape as Build_14 but deferring its content to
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
        /// Makes a compiled binding with one property step read through getter. The target is cast
        /// to RegisterTreeNode, so a DataContext of another type throws InvalidCastException on
        /// read. The null setter makes the binding read-only.
        /// </summary>
        private static CompiledBindingExtension CreateNodeBinding<T>(string propertyName, Func<RegisterTreeNode, T> getter)
        {
            var propertyInfo = new ClrPropertyInfo(propertyName, target => getter((RegisterTreeNode)target), null, typeof(T));
            // The INPC accessor listens for PropertyChanged on the node and re-reads through
            // getter when the raised name equals propertyName; nameof at the call sites keeps the
            // names matching. For example, raising PropertyChanged("HoverBackground") refreshes
            // only the address text background.
            return new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .Property(propertyInfo, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
        }
    }
}
