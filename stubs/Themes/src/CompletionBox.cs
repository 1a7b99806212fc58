// Stand-in for the editor theme's CompletionBox (Galtenix.Themes.Controls.CompletionBox): a text box
// with a popup list of completions. On each edit it runs UpdateCompletionListCommand with
// (Parameter, Text, caret position); the host refills Completions, which the popup shows. Picking
// an item (Enter, Tab or a click) replaces the word at the caret with the item's name.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;

namespace Galtenix.Themes.Controls.CompletionBox;

public class CompletionBox : TemplatedControl
{
    public static readonly StyledProperty<string?> TextProperty =
        AvaloniaProperty.Register<CompletionBox, string?>(nameof(Text), defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public static readonly StyledProperty<IEnumerable?> CompletionsProperty =
        AvaloniaProperty.Register<CompletionBox, IEnumerable?>(nameof(Completions));

    public static readonly StyledProperty<ICommand?> UpdateCompletionListCommandProperty =
        AvaloniaProperty.Register<CompletionBox, ICommand?>(nameof(UpdateCompletionListCommand));

    /// <summary>Passed first in the command's (Parameter, Text, caret position) tuple.</summary>
    public static readonly StyledProperty<object?> ParameterProperty =
        AvaloniaProperty.Register<CompletionBox, object?>(nameof(Parameter));

    private TextBox? _textBox;
    private Popup? _popup;
    private ListBox? _list;
    // Text this control put into the text box itself; its change event asks for no completions.
    private string? _ownText;

    static CompletionBox()
    {
        TemplateProperty.OverrideDefaultValue<CompletionBox>(new FuncControlTemplate<CompletionBox>(BuildTemplate));
        // Focusable but no tab stop: a grid's editing cell focuses its first focusable descendant,
        // this box, which hands the focus on to its text box.
        FocusableProperty.OverrideDefaultValue<CompletionBox>(true);
        IsTabStopProperty.OverrideDefaultValue<CompletionBox>(false);
    }

    public CompletionBox()
    {
        // Tunnel, so the popup's keys are taken before the inner TextBox moves its caret.
        AddHandler(KeyDownEvent, OnPreviewKeyDown, RoutingStrategies.Tunnel);
    }

    public string? Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public IEnumerable? Completions
    {
        get => GetValue(CompletionsProperty);
        set => SetValue(CompletionsProperty, value);
    }

    public ICommand? UpdateCompletionListCommand
    {
        get => GetValue(UpdateCompletionListCommandProperty);
        set => SetValue(UpdateCompletionListCommandProperty, value);
    }

    public object? Parameter
    {
        get => GetValue(ParameterProperty);
        set => SetValue(ParameterProperty, value);
    }

    private static Control BuildTemplate(CompletionBox box, INameScope scope)
    {
        var textBox = new TextBox { Name = "PART_TextBox" }.RegisterInNameScope(scope);
        var list = new ListBox
        {
            Name = "PART_List",
            Focusable = false,
            MaxHeight = 200,
            MinWidth = 160,
            ItemTemplate = new FuncDataTemplate<object>((item, _) => new DockPanel
            {
                Children =
                {
                    new TextBlock { [DockPanel.DockProperty] = Dock.Right, Margin = new Thickness(12, 0, 0, 0), Opacity = 0.6, Text = (item as CompletionItemData)?.Type },
                    new TextBlock { Text = (item as CompletionItemData)?.Name ?? item?.ToString() }
                }
            })
        }.RegisterInNameScope(scope);
        // Items never take the focus, so a click leaves the caret in the text box.
        list.Styles.Add(new Style(x => x.OfType<ListBoxItem>()) { Setters = { new Setter(FocusableProperty, false) } });
        var popup = new Popup
        {
            Name = "PART_Popup",
            PlacementTarget = textBox,
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            Child = new Border { Child = list, BorderThickness = new Thickness(1), BorderBrush = Brushes.Gray }
        }.RegisterInNameScope(scope);
        return new Panel { Children = { textBox, popup } };
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        if (_textBox is not null)
        {
            _textBox.TextChanged -= OnTextBoxTextChanged;
            _textBox.LostFocus -= OnTextBoxLostFocus;
        }
        if (_list is not null)
        {
            _list.Tapped -= OnListTapped;
        }

        _textBox = e.NameScope.Find<TextBox>("PART_TextBox");
        _popup = e.NameScope.Find<Popup>("PART_Popup");
        _list = e.NameScope.Find<ListBox>("PART_List");
        if (_textBox is not null)
        {
            SetOwnText(Text);
            _textBox.TextChanged += OnTextBoxTextChanged;
            _textBox.LostFocus += OnTextBoxLostFocus;
            if (IsFocused)
            {
                _textBox.Focus();
            }
        }
        if (_list is not null)
        {
            _list.ItemsSource = Completions;
            _list.Tapped += OnListTapped;
        }
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == TextProperty && _textBox is not null && _textBox.Text != Text)
        {
            SetOwnText(Text);
        }
        else if (change.Property == CompletionsProperty)
        {
            if (change.OldValue is INotifyCollectionChanged oldList)
            {
                oldList.CollectionChanged -= OnCompletionsChanged;
            }
            if (change.NewValue is INotifyCollectionChanged newList)
            {
                newList.CollectionChanged += OnCompletionsChanged;
            }
            if (_list is not null)
            {
                _list.ItemsSource = Completions;
            }
            UpdatePopup();
        }
    }

    protected override void OnGotFocus(GotFocusEventArgs e)
    {
        base.OnGotFocus(e);
        if (e.Source == this)
        {
            _textBox?.Focus();
        }
    }

    private void OnTextBoxTextChanged(object? sender, TextChangedEventArgs e)
    {
        SetCurrentValue(TextProperty, _textBox!.Text);
        if (_textBox.Text == _ownText)
        {
            _ownText = null;
            return;
        }
        if (!_textBox.IsKeyboardFocusWithin)
        {
            return;
        }
        // The TextBox moves its caret after it changes the text, so the caret is read afterwards.
        Dispatcher.UIThread.Post(RequestCompletions);
    }

    private void RequestCompletions()
    {
        if (_textBox is null)
        {
            return;
        }
        var request = (Parameter, _textBox.Text ?? string.Empty, (uint)_textBox.CaretIndex);
        if (UpdateCompletionListCommand?.CanExecute(request) == true)
        {
            UpdateCompletionListCommand.Execute(request);
        }
        UpdatePopup();
    }

    private void OnCompletionsChanged(object? sender, NotifyCollectionChangedEventArgs e) => UpdatePopup();

    /// <summary>Open while the text box has the focus and there is something to offer.</summary>
    private void UpdatePopup()
    {
        if (_popup is null || _list is null)
        {
            return;
        }
        var hasItems = Completions?.Cast<object>().Any() == true;
        _popup.IsOpen = hasItems && _textBox?.IsKeyboardFocusWithin == true;
        if (_popup.IsOpen && _list.SelectedIndex < 0)
        {
            _list.SelectedIndex = 0;
        }
    }

    private void OnTextBoxLostFocus(object? sender, RoutedEventArgs e)
    {
        if (_popup is not null)
        {
            _popup.IsOpen = false;
        }
    }

    private void OnListTapped(object? sender, TappedEventArgs e) => Apply(_list?.SelectedItem);

    private void OnPreviewKeyDown(object? sender, KeyEventArgs e)
    {
        if (_popup?.IsOpen != true || _list is null)
        {
            return;
        }
        var count = _list.ItemCount;
        switch (e.Key)
        {
            case Key.Down:
                _list.SelectedIndex = Math.Min(_list.SelectedIndex + 1, count - 1);
                _list.ScrollIntoView(_list.SelectedIndex);
                break;
            case Key.Up:
                _list.SelectedIndex = Math.Max(_list.SelectedIndex - 1, 0);
                _list.ScrollIntoView(_list.SelectedIndex);
                break;
            case Key.Enter:
            case Key.Tab:
                Apply(_list.SelectedItem);
                break;
            case Key.Escape:
                _popup.IsOpen = false;
                break;
            default:
                return;
        }
        e.Handled = true;
    }

    /// <summary>Replaces the word around the caret with the item's name and closes the popup.</summary>
    private void Apply(object? item)
    {
        if (_textBox is null || item is null)
        {
            return;
        }
        var name = item is CompletionItemData data ? data.Name : item.ToString() ?? string.Empty;
        var text = _textBox.Text ?? string.Empty;
        var caret = Math.Clamp(_textBox.CaretIndex, 0, text.Length);
        var start = caret;
        while (start > 0 && IsNameChar(text[start - 1]))
        {
            start--;
        }
        var end = caret;
        while (end < text.Length && IsNameChar(text[end]))
        {
            end++;
        }

        SetOwnText(text[..start] + name + text[end..]);
        _textBox.CaretIndex = start + name.Length;
        if (_popup is not null)
        {
            _popup.IsOpen = false;
        }
        _textBox.Focus();
    }

    private void SetOwnText(string? text)
    {
        if (_textBox!.Text == text)
        {
            return;
        }
        _ownText = text;
        _textBox!.Text = text;
    }

    private static bool IsNameChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '.';
}
