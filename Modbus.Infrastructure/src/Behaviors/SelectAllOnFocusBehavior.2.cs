/*
 * Selects all the text of a TextBox when it gains focus, whether by keyboard or by a left-button
 * press that focuses it. The TextBox is either the associated control itself or the first one
 * found in its visual tree. Once the TextBox already has focus, presses pass through so a click
 * can place the caret.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Xaml.Interactivity;
using System.Linq;
using Avalonia.VisualTree;

namespace Modbus.Infrastructure.Presentation.Behaviors;

/// <summary>
/// Выделяет весь текст при фокусе, но при мыши позволяет ставить курсор.
/// </summary>
public sealed class SelectAllOnFocusBehavior : Behavior<Control>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject!.GotFocus += OnGotFocus;
        // Tunnel routing lets this handler see the press before the TextBox handles it.
        AssociatedObject?.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, Avalonia.Interactivity.RoutingStrategies.Tunnel);
    }

    protected override void OnDetaching()
    {
        AssociatedObject!.GotFocus -= OnGotFocus;
        AssociatedObject?.RemoveHandler(InputElement.PointerPressedEvent, OnPointerPressed);
        base.OnDetaching();
    }

    /// <summary>
    /// Нажатие мыши → перевод фокуса + выделение
    /// </summary>
    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var textBox = FindTextBox();
        if (textBox != null && !textBox.IsFocused)
        {
            // получаем позицию именно над TextBox-ом
            if (e.GetCurrentPoint(textBox).Properties.IsLeftButtonPressed)
            {
                textBox.Focus(NavigationMethod.Unspecified);
                textBox.SelectAll();      // показываем выделение
                e.Handled = true;               // чтобы SelectingItemsControl не сбросил фокус
            }
        }
    }

    /// <summary>
    /// Клавиша Tab / переход → выделяем всё  
    /// </summary>
    private void OnGotFocus(object? sender, GotFocusEventArgs e)
        => FindTextBox()?.SelectAll();

    /// <summary>
    /// Ищем первый TextBox либо в самом объекте, либо среди его детей  
    /// </summary>
    private TextBox? FindTextBox() =>
        AssociatedObject as TextBox ??
        AssociatedObject?.GetVisualDescendants()
                         .OfType<TextBox>()
                         .FirstOrDefault();
}
