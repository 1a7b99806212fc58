/*
 * Runs a bound command whenever the element it is attached to loses focus. The command is stored
 * in an attached property registered for InputElement, read each time LostFocus fires, and
 * executed with a null parameter.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Xaml.Interactivity;

namespace Modbus.Infrastructure.Presentation.Behaviors;

/// <summary>
/// 关联命令的行为, 当元素失去焦点时触发
/// </summary>
public class LostFocusBehavior : Behavior<InputElement>
{
    public static readonly AttachedProperty<ICommand?> LostFocusCommandProperty =
        AvaloniaProperty.RegisterAttached<LostFocusBehavior, InputElement, ICommand?>(nameof(LostFocusCommand));

    public ICommand? LostFocusCommand
    {
        get => GetValue(LostFocusCommandProperty);
        set => SetValue(LostFocusCommandProperty, value);
    }
    protected override void OnAttached()
    {
        base.OnAttached();

        if (AssociatedObject is null)
            return;

        AssociatedObject.LostFocus += OnLostFocus;
    }

    protected override void OnDetaching()
    {
        if (AssociatedObject is not null)
            AssociatedObject.LostFocus -= OnLostFocus;

        base.OnDetaching();
    }

    private void OnLostFocus(object? sender, RoutedEventArgs e)
    {
        // A null command means losing focus has no effect.
        LostFocusCommand?.Execute(null);
    }
}
