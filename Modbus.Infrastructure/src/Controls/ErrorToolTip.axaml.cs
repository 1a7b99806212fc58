/*
 * The code shows a tooltip panel whose text, icon and arrow are set through Avalonia styled
 * properties that its XAML binds to. When IconSource or Severity changes, UpdateIcon runs: it
 * takes the given path or a default path for the severity, loads the bitmap and stores it in the
 * read-only Icon property that the Image shows. When ArrowVerticalAlignment changes,
 * UpdateArrowMargins runs and moves the two arrow shapes. The constructor calls both methods once
 * after InitializeComponent, because change handlers do not run for default values and the named
 * arrow parts exist only after the markup has loaded.
 */
using Avalonia;
using Modbus.Infrastructure.Presentation.Enums;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;
using System.IO;

namespace Modbus.Infrastructure.Presentation.Controls;

public partial class ErrorToolTip : UserControl
{
    public static readonly StyledProperty<string> TitleProperty =
        AvaloniaProperty.Register<ErrorToolTip, string>(nameof(Title), string.Empty);

    public static readonly StyledProperty<string> ErrorMessageProperty =
        AvaloniaProperty.Register<ErrorToolTip, string>(nameof(ErrorMessage), string.Empty);

    public static readonly StyledProperty<string?> HelpTextProperty =
        AvaloniaProperty.Register<ErrorToolTip, string?>(nameof(HelpText));

    public static readonly StyledProperty<string?> IconSourceProperty =
        AvaloniaProperty.Register<ErrorToolTip, string?>(nameof(IconSource));

    public static readonly StyledProperty<ErrorToolTipSeverity> SeverityProperty =
        AvaloniaProperty.Register<ErrorToolTip, ErrorToolTipSeverity>(nameof(Severity), ErrorToolTipSeverity.Error);

    public static readonly StyledProperty<IImage?> IconProperty =
        AvaloniaProperty.Register<ErrorToolTip, IImage?>(nameof(Icon));

    /// <summary>
    /// This is a separate property registered on this class under the name MaxWidth. The XAML binds
    /// the Border's MaxWidth to it, so the default of 320 limits the width of the panel.
    /// </summary>
    public static readonly StyledProperty<double> MaxWidthProperty =
        AvaloniaProperty.Register<ErrorToolTip, double>(nameof(MaxWidth), 320);

    public static readonly StyledProperty<VerticalAlignment> ArrowVerticalAlignmentProperty =
        AvaloniaProperty.Register<ErrorToolTip, VerticalAlignment>(nameof(ArrowVerticalAlignment), VerticalAlignment.Center);

    private const string ErrorIconPath = "avares://Modbus.Infrastructure/Presentation/Assets/ic_tooltip_error.png";
    private const string WarningIconPath = "avares://Modbus.Infrastructure/Presentation/Assets/ic_tooltip_warning.png";
    private const string InfoIconPath = "avares://Modbus.Infrastructure/Presentation/Assets/ic_tooltip_info.png";

    static ErrorToolTip()
    {
        // Class handlers run for every instance whenever the value changes, so any later change to
        // IconSource or Severity loads the bitmap again.
        IconSourceProperty.Changed.AddClassHandler<ErrorToolTip>((toolTip, _) => toolTip.UpdateIcon());
        SeverityProperty.Changed.AddClassHandler<ErrorToolTip>((toolTip, _) => toolTip.UpdateIcon());
        ArrowVerticalAlignmentProperty.Changed.AddClassHandler<ErrorToolTip>(
            (toolTip, _) => toolTip.UpdateArrowMargins());
    }

    public string Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string ErrorMessage
    {
        get => GetValue(ErrorMessageProperty);
        set => SetValue(ErrorMessageProperty, value);
    }

    public string? HelpText
    {
        get => GetValue(HelpTextProperty);
        set => SetValue(HelpTextProperty, value);
    }

    /// <summary>
    /// Чтобы поменять иконку внутри тултипа, укажите путь в IconSource, например:
    /// IconSource="avares://Modbus.Infrastructure/Presentation/Assets/my_icon.png"
    /// </summary>
    public string? IconSource
    {
        get => GetValue(IconSourceProperty);
        set => SetValue(IconSourceProperty, value);
    }

    public ErrorToolTipSeverity Severity
    {
        get => GetValue(SeverityProperty);
        set => SetValue(SeverityProperty, value);
    }

    public IImage? Icon
    {
        get => GetValue(IconProperty);
        // Only UpdateIcon sets Icon, because the value is always derived from IconSource and
        // Severity.
        private set => SetValue(IconProperty, value);
    }

    public double MaxWidth
    {
        get => GetValue(MaxWidthProperty);
        set => SetValue(MaxWidthProperty, value);
    }

    public VerticalAlignment ArrowVerticalAlignment
    {
        get => GetValue(ArrowVerticalAlignmentProperty);
        set => SetValue(ArrowVerticalAlignmentProperty, value);
    }

    public ErrorToolTip()
    {
        InitializeComponent();
        UpdateIcon();
        UpdateArrowMargins();
    }

    /// <summary>
    /// With Top alignment both arrows move 18 down, and with every other alignment they have no
    /// vertical offset. The inner triangle sits 1 to the right of the outer outline so that the
    /// outline's left edge stays visible around the dark fill.
    /// </summary>
    private void UpdateArrowMargins()
    {
        if (ArrowVerticalAlignment == VerticalAlignment.Top)
        {
            OuterArrow.Margin = new Thickness(12, 18, 0, 0);
            InnerArrow.Margin = new Thickness(13, 18, 0, 0);
            return;
        }

        OuterArrow.Margin = new Thickness(12, 0, 0, 0);
        InnerArrow.Margin = new Thickness(13, 0, 0, 0);
    }

    private void UpdateIcon()
    {
        // A path that is only whitespace counts as unset, so "  " with Severity Warning loads the
        // warning asset.
        string path = string.IsNullOrWhiteSpace(IconSource)
            ? GetDefaultIconPath(Severity)
            : IconSource;

        Icon = LoadBitmap(path);
    }

    private static string GetDefaultIconPath(ErrorToolTipSeverity severity)
    {
        // Hint uses the info icon, and any value that is not listed falls back to the error icon.
        return severity switch
        {
            ErrorToolTipSeverity.Error => ErrorIconPath,
            ErrorToolTipSeverity.Warning => WarningIconPath,
            ErrorToolTipSeverity.Info => InfoIconPath,
            ErrorToolTipSeverity.Hint => InfoIconPath,
            _ => ErrorIconPath
        };
    }

    private static Bitmap? LoadBitmap(string? iconPath)
    {
        if (string.IsNullOrWhiteSpace(iconPath))
        {
            return null;
        }

        try
        {
            var source = iconPath.StartsWith("/", StringComparison.Ordinal)
                ? new Uri($"avares://Modbus.Infrastructure{iconPath}")
                : new Uri(iconPath, UriKind.RelativeOrAbsolute);

            using Stream stream = AssetLoader.Open(source);
            return new Bitmap(stream);
        }
        catch
        {
            // Any failure, such as a malformed URI, a missing asset or an image that cannot be
            // decoded, gives null. The Image then shows nothing instead of the exception escaping
            // from a property-change handler.
            return null;
        }
    }
}
