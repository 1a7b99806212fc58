/*
 * A TextBox that shows a validation error: ErrorTooltip (usually an ErrorToolTip from the view
 * model) becomes the box's tooltip and sets the :error pseudo-class; null clears both. Styled as a
 * plain TextBox.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace Modbus.Infrastructure.Presentation.Controls
{
    public class ErrorTextBox : TextBox
    {
        public static readonly StyledProperty<object?> ErrorTooltipProperty =
            AvaloniaProperty.Register<ErrorTextBox, object?>(nameof(ErrorTooltip));

        static ErrorTextBox()
        {
            ErrorTooltipProperty.Changed.AddClassHandler<ErrorTextBox>((box, e) => box.ShowError(e.NewValue));
        }

        protected override Type StyleKeyOverride => typeof(TextBox);

        public object? ErrorTooltip
        {
            get => GetValue(ErrorTooltipProperty);
            set => SetValue(ErrorTooltipProperty, value);
        }

        private void ShowError(object? toolTip)
        {
            // The error bubble draws its own frame and width, so it sits in a ToolTip of the view's
            // TransparentToolTip theme (the default chrome, capped at 320, would cut it off).
            ToolTip.SetTip(this, toolTip is null ? null : new ToolTip { Content = toolTip, [!ThemeProperty] = this.GetResourceObservable("TransparentToolTip").ToBinding() });
            PseudoClasses.Set(":error", toolTip is not null);
        }
    }
}
