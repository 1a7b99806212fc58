/*
 * Builds the cells of the register tree in code: an editable tag cell and read-only text cells,
 * each a Border around one control. Every binding resolves against the cell's data context and
 * follows its property-changed notifications, so a cell tracks its row as values change. The
 * template builders return factories, so each realized row gets its own cell.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using Alta.Themes.Controls.CompletionBox;
using CompiledAvaloniaXaml;
using Modbus.Domain.Enums;
using Modbus.Infrastructure.Presentation.Behaviors;
using Modbus.Infrastructure.Presentation.Controls;
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Infrastructure.Presentation.Views;

public partial class SerialSlaveDeviceView : UserControl
{
    private partial class XamlClosure_13
    {
        /// <summary>
        /// Wraps one property into a single-step compiled binding. It is one-way unless its mode is
        /// changed afterwards.
        /// </summary>
        private static CompiledBinding CreateBinding(IPropertyInfo property) =>
            new CompiledBinding(new CompiledBindingPathBuilder()
                .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());

        /// <summary>
        /// The service provider must supply the root object provider. Without it the cast yields
        /// null and the next line throws a NullReferenceException. A root that is not this view
        /// throws an InvalidCastException.
        /// </summary>
        public static object Build_27(IServiceProvider serviceProvider)
        {
            var rootProvider = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider));
            // The view is taken only so its key handler can be attached to the box.
            var view = (SerialSlaveDeviceView)rootProvider.RootObject;

            var cell = new Border();
            cell.Classes.Add("completionBoxCell");
            // The ARGB value has zero alpha, so hovering leaves this cell transparent.
            cell.Styles.Add(new Style(x => x.OfType<Border>().Class("completionBoxCell").Class(":pointerover"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF))
                }
            });

            var completionBox = new CellCompletionBox();
            cell.Child = completionBox;

            // The completion list and the command that refreshes it are bound from akv and akx.
            completionBox.Bind(CompletionBox.CompletionsProperty, CreateBinding(XamlIlHelpers.akv()));
            completionBox.Bind(CompletionBox.UpdateCompletionListCommandProperty, CreateBinding(XamlIlHelpers.akx()));
            // Set to TagUpdateType.Tag for every cell built here, whatever the row.
            completionBox.Parameter = TagUpdateType.Tag;

            // Two-way, so text typed into the box is written back to akp as well as shown.
            var textBinding = CreateBinding(XamlIlHelpers.akp());
            textBinding.Mode = BindingMode.TwoWay;
            completionBox.Bind(CompletionBox.TextProperty, textBinding);

            completionBox.Background = new ImmutableSolidColorBrush(0x00FFFFFF);
            completionBox.Foreground = new ImmutableSolidColorBrush(0xFFC7C9CE);
            // Every tag cell routes its key presses to this one view method.
            completionBox.KeyDown += view.Tag_EditableCell_TextBox_KeyDown;
            completionBox.VerticalAlignment = VerticalAlignment.Center;
            // Visibility and the lost-focus command are bound per row.
            completionBox.Bind(Visual.IsVisibleProperty, CreateBinding(XamlIlHelpers.ane()));
            completionBox.Bind(LostFocusBehavior.LostFocusCommandProperty, CreateBinding(XamlIlHelpers.ang()));
            // Each box gets its own behavior instance.
            Interaction.GetBehaviors(completionBox).Add(new SelectAllOnFocusBehavior());

            // These nested styles reach into the box's template through the parts PART_TextBox,
            // PART_BorderElement and PART_Popup. If a part name differs from the template, its
            // setters match nothing. On focus the border becomes 1 px on each side with a 2 px
            // bottom.
            completionBox.Styles.Add(new Style(x => x.OfType<CompletionBox>())
            {
                Children =
                {
                    new Style(x => x.Nesting().Template().OfType<TextBox>().Name("PART_TextBox"))
                    {
                        // The unfocused text box has no margin or border and a transparent
                        // background. Its minimum height is 28 and its padding is 8 left, 4 top, 8
                        // right and 5 bottom.
                        Setters =
                        {
                            new Setter(Layoutable.MinHeightProperty, 28d),
                            new Setter(TemplatedControl.PaddingProperty, new Thickness(8, 4, 8, 5)),
                            new Setter(Layoutable.MarginProperty, new Thickness(0)),
                            new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                            new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                            new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFFC7C9CE)),
                            new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center)
                        }
                    },
                    new Style(x => x.Nesting().Template().OfType<TextBox>().Name("PART_TextBox").Class(":focus"))
                    {
                        Setters =
                        {
                            new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFFC7C9CE))
                        }
                    },
                    new Style(x => x.Nesting().Template().OfType<TextBox>().Name("PART_TextBox").Template().OfType<Border>().Name("PART_BorderElement"))
                    {
                        Setters =
                        {
                            new Setter(Border.BorderThicknessProperty, new Thickness(0)),
                            new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                            new Setter(Border.CornerRadiusProperty, new CornerRadius(0))
                        }
                    },
                    new Style(x => x.Nesting().Template().OfType<TextBox>().Name("PART_TextBox").Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"))
                    {
                        Setters =
                        {
                            new Setter(Border.BorderThicknessProperty, new Thickness(1, 1, 1, 2)),
                            new Setter(Border.CornerRadiusProperty, new CornerRadius(0))
                        }
                    },
                    new Style(x => x.Nesting().Template().OfType<Popup>().Name("PART_Popup").Child().OfType<Border>().Class(":pointerover"))
                    {
                        Setters =
                        {
                            new Setter(Border.BackgroundProperty, new DynamicResourceExtension("CompletionWindowBackground"))
                        }
                    }
                }
            });

            return cell;
        }

        /// <summary>
        /// The returned template ignores the node and the name scope and builds a new cell on each
        /// call. The row reaches the cell as its data context.
        /// </summary>
        public static object Build_28(IServiceProvider serviceProvider)
        {
            return new FuncDataTemplate<RegisterTreeNode>((node, scope) => (Control)Build_29(serviceProvider));
        }

        public static object Build_29(IServiceProvider serviceProvider)
        {
            var cell = new Border();
            // Unlike the tag cell, this hover style has no class filter.
            cell.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF))
                }
            });

            var textBlock = new TextBlock();
            cell.Child = textBlock;

            // One-way from aln, so nothing typed here can flow back.
            textBlock.Bind(TextBlock.TextProperty, CreateBinding(XamlIlHelpers.aln()));
            textBlock.Background = new ImmutableSolidColorBrush(0x00FFFFFF);
            textBlock.Foreground = new ImmutableSolidColorBrush(0xFFC7C9CE);
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            // The margin pulls the text 8 px left of the border's content edge. The 5 px top and
            // bottom padding add 10 px to the row height.
            textBlock.Margin = new Thickness(-8, 0, 0, 0);
            textBlock.Padding = new Thickness(0, 5, 0, 5);

            return cell;
        }

        /// <summary>
        /// Works like Build_28, except each call builds its cell with Build_31.
        /// </summary>
        public static object Build_30(IServiceProvider serviceProvider)
        {
            return new FuncDataTemplate<RegisterTreeNode>((node, scope) => (Control)Build_31(serviceProvider));
        }
    }
}
