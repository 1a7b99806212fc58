/*
 * Selects all text in a TextBox when it receives focus. OnAttached subscribes the named handler to
 * GotFocus and OnDetaching removes that same method. A styled flag can limit which navigation
 * methods trigger the selection.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Xaml.Interactivity;

namespace Modbus.Infrastructure.Presentation.Behaviors;

/// <summary>
/// 获取焦点时选中所有文本的行为
/// </summary>
public sealed class SelectAllOnFocusBehavior : Behavior<IInputElement>
{
    /// <summary>
    /// 是否只响应鼠标和键盘焦点, 忽略编程辅助焦点。
    /// </summary>
    public static readonly StyledProperty<bool> OnlyAcceptVisibleFocusProperty =
        AvaloniaProperty.Register<SelectAllOnFocusBehavior, bool>(nameof(OnlyAcceptVisibleFocus));

    /// <summary>
    /// 是否只响应鼠标和键盘焦点。
    /// </summary>
    public bool OnlyAcceptVisibleFocus
    {
        get => GetValue(OnlyAcceptVisibleFocusProperty);
        set => SetValue(OnlyAcceptVisibleFocusProperty, value);
    }


    protected override void OnAttached()
    {
        base.OnAttached();
        if (AssociatedObject is not null)
            AssociatedObject.GotFocus += SelectAllOnGotFocus;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        if (AssociatedObject is not null)
            // 释放引用，回收资源
            AssociatedObject.GotFocus -= SelectAllOnGotFocus;
    }

    /// <summary>
    /// 文本框获取焦点时选中所有
    /// </summary>
    private void SelectAllOnGotFocus(object? sender, GotFocusEventArgs e)
    {
        // 获取焦点类型
        var focusType = e.NavigationMethod;
        // With the flag set, focus that arrives by any navigation method other than Tab,
        // Directional, Unspecified or Pointer is ignored. With the flag unset, every focus event
        // goes on to the selection step.
        if (OnlyAcceptVisibleFocus &&
            (focusType is not NavigationMethod.Tab &&
             focusType is not NavigationMethod.Directional &&
             focusType is not NavigationMethod.Unspecified &&
             focusType is not NavigationMethod.Pointer))
            return;

        // 选择所有
        if (sender is TextBox { IsLoaded: true } textBox)
        {
            // Only a TextBox that has finished loading is selected. Any other sender, or a box
            // that is still loading, keeps its current selection.
            textBox.SelectAll();
        }
    }
}
