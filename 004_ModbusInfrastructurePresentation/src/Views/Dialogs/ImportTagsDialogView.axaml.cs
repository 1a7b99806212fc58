using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Infrastructure.Presentation.Views.Dialogs;

internal class ImportTagsDialogView : Window
{
    private readonly ImportTagsDialogViewModel _viewModel;

    public ImportTagsDialogView()
    {
        InitializeComponent();
        _viewModel = new ImportTagsDialogViewModel();
        DataContext = _viewModel;
    }

    public bool DontAskAgain => _viewModel.DontAskAgain;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        var nameScope = this.FindNameScope();
        titleTextBlock = nameScope?.Find<TextBlock>("titleTextBlock");
        messageTextBlock = nameScope?.Find<TextBlock>("messageTextBlock");
        DontAskCheckBox = nameScope?.Find<CheckBox>("DontAskCheckBox");
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal global::Avalonia.Controls.TextBlock titleTextBlock;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal global::Avalonia.Controls.TextBlock messageTextBlock;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal global::Avalonia.Controls.CheckBox DontAskCheckBox;
}
