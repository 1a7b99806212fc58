using System.Reflection;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(Modbus.Tests.Views.TestApp))]

namespace Modbus.Tests.Views;

/// <summary>The headless application the view tests run in: Fluent and TreeDataGrid themes, and a
/// desktop lifetime, whose main window the dialogs of the module take as their owner.</summary>
public class TestApp : Avalonia.Application
{
    public static AppBuilder BuildAvaloniaApp()
    {
        var builder = AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
        // The lifetime SetupWithLifetime would pass; the headless session runs the setup itself.
        typeof(AppBuilder).GetField("_lifetime", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(builder, new ClassicDesktopStyleApplicationLifetime());
        return builder;
    }

    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        Styles.Add(new StyleInclude(new Uri("avares://Modbus.Tests/"))
        {
            Source = new Uri("avares://Avalonia.Controls.TreeDataGrid/Themes/Fluent.axaml")
        });
    }
}
