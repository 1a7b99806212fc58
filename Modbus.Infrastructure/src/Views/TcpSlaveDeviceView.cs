/*
 * Builds the row cells of a register tree grid in code: an editable cell that wraps a completion
 * box, and a read-only text cell, each returned as a Border whose hover background stays
 * transparent. Build_29 and Build_31 return DataTemplates typed to RegisterTreeNode whose content
 * is created lazily through a function pointer to a builder, so each cell gets its own control
 * tree. Every builder creates a ViewContext, pushes each object it configures as the current
 * parent and pops them in reverse order. Bindings and resource lookups set ProvideTargetProperty
 * only for the duration of their ProvideValue call.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using CompiledAvaloniaXaml;
using Modbus.Domain.Enums;
using Modbus.Infrastructure.Presentation.Behaviors;
using Modbus.Infrastructure.Presentation.Controls;
using Modbus.Infrastructure.Presentation.ViewModels;
using CompletionBoxControl = Alta.Themes.Controls.CompletionBox.CompletionBox;
using ViewContext = CompiledAvaloniaXaml.XamlIlContext.Context<Modbus.Infrastructure.Presentation.Views.TcpSlaveDeviceView>;

namespace Modbus.Infrastructure.Presentation.Views
{
    public partial class TcpSlaveDeviceView : UserControl
    {
        private partial class XamlClosure_15
        {
            /// <summary>
            /// The top byte is alpha, and zero alpha makes every brush built from this value fully
            /// transparent.
            /// </summary>
            private const uint TransparentWhite = 0x00FFFFFF;
            private const uint CellForeground = 0xFFC7C9CE;

            /// <summary>
            /// Builds the editable cell. The Border is made IntermediateRoot and begins
            /// initialising before its child exists, and EndInit runs only after the bindings and
            /// styles below are attached.
            /// </summary>
            public static object Build_28(IServiceProvider serviceProvider)
            {
                ViewContext context = CreateContext(serviceProvider);
                var cell = new Border();
                context.IntermediateRoot = cell;
                ((ISupportInitialize)cell).BeginInit();
                context.PushParent(cell);

                cell.Classes.Add("completionBoxCell");
                cell.Styles.Add(CreateHoverStyle(
                    Selectors.Class(Selectors.Class(Selectors.OfType(null, typeof(Border)), "completionBoxCell"), ":pointerover")));

                var completionBox = new CellCompletionBox();
                ((ISupportInitialize)completionBox).BeginInit();
                cell.Child = completionBox;
                context.PushParent(completionBox);

                BindCompiled(context, completionBox, CompletionBoxControl.CompletionsProperty, XamlIlHelpers.akv());
                BindCompiled(context, completionBox, CompletionBoxControl.UpdateCompletionListCommandProperty, XamlIlHelpers.akx());
                // Every box built here carries the Rename update type as its fixed parameter.
                completionBox.Parameter = TagUpdateType.Rename;
                // Two-way, so text typed into the box flows back to the bound source property as
                // well as coming from it.
                BindCompiled(context, completionBox, CompletionBoxControl.TextProperty, XamlIlHelpers.akp(), BindingMode.TwoWay);
                completionBox.Background = new ImmutableSolidColorBrush(TransparentWhite);
                completionBox.Foreground = new ImmutableSolidColorBrush(CellForeground);
                // The view's handler sees key presses raised on the box or bubbling up from inside
                // it. The false flag means presses already marked handled by an inner element
                // never reach it.
                completionBox.AddHandler(InputElement.KeyDownEvent, context.RootObject.Tag_EditableCell_TextBox_KeyDown,
                    RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
                completionBox.VerticalAlignment = VerticalAlignment.Center;
                BindCompiled(context, completionBox, Visual.IsVisibleProperty, XamlIlHelpers.ane());
                // LostFocusBehavior runs this bound command when the box loses focus. The added
                // behaviour selects the whole text on focus, so typing replaces the old value
                // instead of appending to it.
                BindCompiled(context, completionBox, LostFocusBehavior.LostFocusCommandProperty, XamlIlHelpers.ang());
                Interaction.GetBehaviors(completionBox).Add(new SelectAllOnFocusBehavior());

                // The style is scoped to this box, and the nested styles use the Nesting selector
                // to reach parts of the box's own template.
                var completionBoxStyle = new Style();
                context.PushParent(completionBoxStyle);
                completionBoxStyle.Selector = Selectors.OfType(null, typeof(CompletionBoxControl));

                // Makes the inner text box look like plain cell text: at least 28 high, padded
                // 8/4/8/5, with no margin or border and a transparent background.
                var textBoxStyle = new Style { Selector = PartTextBox() };
                textBoxStyle.Add(new Setter(Layoutable.MinHeightProperty, 28d));
                textBoxStyle.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(8d, 4d, 8d, 5d)));
                textBoxStyle.Add(new Setter(Layoutable.MarginProperty, new Thickness(0d, 0d, 0d, 0d)));
                textBoxStyle.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)));
                textBoxStyle.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(TransparentWhite)));
                textBoxStyle.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(CellForeground)));
                textBoxStyle.Add(new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center));
                completionBoxStyle.Add(textBoxStyle);

                // Repeats the cell foreground under :focus, so focused text keeps the same colour
                // as unfocused text.
                var focusedTextBoxStyle = new Style { Selector = Selectors.Class(PartTextBox(), ":focus") };
                focusedTextBoxStyle.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(CellForeground)));
                completionBoxStyle.Add(focusedTextBoxStyle);

                // The text box's template border gets zero thickness, a transparent fill and
                // square corners, so no frame shows while the box is unfocused.
                var borderStyle = new Style
                {
                    Selector = Selectors.Name(Selectors.OfType(Selectors.Template(PartTextBox()), typeof(Border)), "PART_BorderElement")
                };
                borderStyle.Add(new Setter(Border.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)));
                borderStyle.Add(new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(TransparentWhite)));
                borderStyle.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(0d, 0d, 0d, 0d)));
                completionBoxStyle.Add(borderStyle);

                var focusedBorderStyle = new Style
                {
                    Selector = Selectors.Name(
                        Selectors.OfType(Selectors.Template(Selectors.Class(PartTextBox(), ":focus")), typeof(Border)),
                        "PART_BorderElement")
                };
                // On focus the border appears as 1 on the left, top and right and 2 on the bottom.
                // No brush is set here, so its colour is whatever BorderBrush already applies.
                focusedBorderStyle.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 2d)));
                focusedBorderStyle.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(0d, 0d, 0d, 0d)));
                completionBoxStyle.Add(focusedBorderStyle);

                var popupHoverStyle = new Style();
                context.PushParent(popupHoverStyle);
                // Matches a Border that is a direct child of the popup named PART_Popup in this
                // box's template, but only while the pointer is over it.
                popupHoverStyle.Selector = Selectors.Class(
                    Selectors.OfType(
                        Selectors.Child(Selectors.Name(
                            Selectors.OfType(Selectors.Template(Selectors.Nesting(null)), typeof(Popup)), "PART_Popup")),
                        typeof(Border)),
                    ":pointerover");

                var popupBackground = new Setter();
                context.PushParent(popupBackground);
                popupBackground.Property = Border.BackgroundProperty;
                // The target property tells the resource extension which property it feeds. It is
                // cleared afterwards so later ProvideValue calls don't see a stale target. As a
                // dynamic resource, the value follows later changes to that resource key.
                context.ProvideTargetProperty = XamlIlHelpers.ajp();
                popupBackground.Value = new DynamicResourceExtension("CompletionWindowBackground")
                    .ProvideValue((IServiceProvider)context);
                context.ProvideTargetProperty = null;
                // The pops unwind the setter, then the hover style, then the box style, in reverse
                // order of their pushes. Without this the parent stack would be left pointing at
                // the wrong object.
                context.PopParent();
                popupHoverStyle.Add(popupBackground);
                context.PopParent();
                completionBoxStyle.Add(popupHoverStyle);
                context.PopParent();
                completionBox.Styles.Add(completionBoxStyle);

                // The box is closed before the cell, mirroring the order in which they were
                // pushed.
                context.PopParent();
                ((ISupportInitialize)completionBox).EndInit();
                context.PopParent();
                ((ISupportInitialize)cell).EndInit();
                return cell;
            }

            /// <summary>
            /// Returns a template that matches only RegisterTreeNode items. Its content is a
            /// deferred factory holding a function pointer to Build_30 and this context, so a fresh
            /// Border and TextBlock are built each time the template is applied. The unsafe
            /// modifier is needed to take the function pointer.
            /// </summary>
            public static unsafe object Build_29(IServiceProvider serviceProvider)
            {
                ViewContext context = CreateContext(serviceProvider);
                var template = new DataTemplate();
                context.PushParent(template);
                template.DataType = typeof(RegisterTreeNode);
                template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                    (nint)(delegate*<IServiceProvider, object>)&Build_30, (IServiceProvider)context);
                context.PopParent();
                return template;
            }

            /// <summary>
            /// Builds the read-only cell: a TextBlock bound one step to the node and wrapped in a
            /// Border with a transparent hover background.
            /// </summary>
            public static object Build_30(IServiceProvider serviceProvider)
            {
                ViewContext context = CreateContext(serviceProvider);
                var cell = new Border();
                context.IntermediateRoot = cell;
                ((ISupportInitialize)cell).BeginInit();
                context.PushParent(cell);

                cell.Styles.Add(CreateHoverStyle(Selectors.Class(Selectors.OfType(null, typeof(Border)), ":pointerover")));

                var textBlock = new TextBlock();
                ((ISupportInitialize)textBlock).BeginInit();
                cell.Child = textBlock;
                context.PushParent(textBlock);

                BindCompiled(context, textBlock, TextBlock.TextProperty, XamlIlHelpers.aln());
                textBlock.Background = new ImmutableSolidColorBrush(TransparentWhite);
                textBlock.Foreground = new ImmutableSolidColorBrush(CellForeground);
                textBlock.VerticalAlignment = VerticalAlignment.Center;
                // The -8 left margin pulls the text 8 units left of the cell edge, and the padding
                // adds 5 above and 5 below the text.
                textBlock.Margin = new Thickness(-8d, 0d, 0d, 0d);
                textBlock.Padding = new Thickness(0d, 5d, 0d, 5d);

                context.PopParent();
                ((ISupportInitialize)textBlock).EndInit();
                context.PopParent();
                ((ISupportInitialize)cell).EndInit();
                return cell;
            }

            /// <summary>
            /// Follows the same deferred-template pattern as Build_29, but its factory points at
            /// Build_32.
            /// </summary>
            public static unsafe object Build_31(IServiceProvider serviceProvider)
            {
                ViewContext context = CreateContext(serviceProvider);
                var template = new DataTemplate();
                context.PushParent(template);
                template.DataType = typeof(RegisterTreeNode);
                template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                    (nint)(delegate*<IServiceProvider, object>)&Build_32, (IServiceProvider)context);
                context.PopParent();
                return template;
            }

            /// <summary>
            /// Selects the TextBox named PART_TextBox inside the template of whatever element the
            /// enclosing style targets. Callers chain further selectors onto the result, so each
            /// call builds a new selector.
            /// </summary>
            private static Selector PartTextBox()
            {
                return Selectors.Name(
                    Selectors.OfType(Selectors.Template(Selectors.Nesting(null)), typeof(TextBox)), "PART_TextBox");
            }

            /// <summary>
            /// Keeps the background transparent while the selector matches, so hovering doesn't
            /// tint the cell.
            /// </summary>
            private static Style CreateHoverStyle(Selector selector)
            {
                var style = new Style { Selector = selector };
                style.Add(new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(TransparentWhite)));
                return style;
            }

            /// <summary>
            /// Builds a single-step compiled path from propertyInfo using an INotifyPropertyChanged
            /// accessor, so change notifications from the source update the target. With the
            /// Default mode, the target property's own default binding mode applies. The target
            /// property is set only around ProvideValue, and the binding is then attached with
            /// Bind.
            /// </summary>
            private static void BindCompiled(ViewContext context, AvaloniaObject target, AvaloniaProperty property,
                IPropertyInfo propertyInfo, BindingMode mode = BindingMode.Default)
            {
                var extension = new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(propertyInfo, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                extension.Mode = mode;
                context.ProvideTargetProperty = property;
                var binding = extension.ProvideValue((IServiceProvider)context);
                context.ProvideTargetProperty = null;
                target.Bind(property, binding);
            }
        }
    }
}
