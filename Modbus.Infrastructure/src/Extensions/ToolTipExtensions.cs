/*
 * Builds the ErrorToolTip control that view models hand to the views as a tooltip.
 */
using Avalonia.Layout;
using Modbus.Infrastructure.Presentation.Controls;
using Modbus.Infrastructure.Presentation.Enums;

namespace Modbus.Infrastructure.Presentation.Extensions
{
    internal static class ToolTipExtensions
    {
        /// <summary>
        /// Only title is required. A null message becomes an empty ErrorMessage, while helpText and
        /// iconSource stay null. Severity defaults to Error and the arrow sits at the vertical
        /// centre.
        /// </summary>
        public static ErrorToolTip CreateErrorToolTip(
            string title,
            string? message = null,
            string? helpText = null,
            string? iconSource = null,
            ErrorToolTipSeverity severity = ErrorToolTipSeverity.Error,
            double? maxWidth = null,
            double? width = null,
            VerticalAlignment arrowPosition = VerticalAlignment.Center)
        {
            var toolTip = new ErrorToolTip
            {
                Title = title,
                ErrorMessage = message ?? string.Empty,
                HelpText = helpText,
                IconSource = iconSource,
                Severity = severity,
                ArrowVerticalAlignment = arrowPosition
            };
            // Sizes are assigned only when given, so leaving them out keeps the control's own
            // MaxWidth and Width rather than overwriting them.
            if (maxWidth.HasValue)
                toolTip.MaxWidth = maxWidth.Value;
            if (width.HasValue)
                toolTip.Width = width.Value;
            return toolTip;
        }
    }
}
