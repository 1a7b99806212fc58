/*
 * Runs the in-place text editor of a grid cell. When the text box's read-only state changes, it
 * adds or removes a "cell-readonly" style class. On Tab or Enter it marks the row validated and
 * starts editing in the cell to the right or below, found through the enclosing ModbusDataGrid. If
 * that first navigation attempt throws, it tries once more inside a UI-thread dispatcher call.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Modbus.Infrastructure.Presentation.ViewModels;
using Modbus.Infrastructure.Presentation.Views.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Controls.Selection;
using Avalonia.Reactive;
using System.Numerics;

namespace Modbus.Infrastructure.Presentation.Views;

public partial class Tag_EditableCell : UserControl
{
 #region Cell Content

/// <summary>
/// Only IsReadOnly changes are acted on. While Text is null, the classes are left as they are.
/// </summary>
private void Tag_EditableCell_Textbox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if(e.Property == TextBox.IsReadOnlyProperty)
        {            


            TextBox? textBox = (TextBox)sender!;
            if (textBox.Text == null)
            {
                return;
            }
            // NewValue holds the new IsReadOnly flag: true adds the class and false removes it.
            if ((bool)e.NewValue! )
            {
                textBox.Classes.Add("cell-readonly");
                return;
            }
            textBox.Classes.Remove("cell-readonly");            
            
        }
    }

    private void Tag_EditableCell_TextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (sender is TextBox textBox)
        {
            // The text box's Tag must hold a Tag_EditableCellItem whose Cell is a
            // ModbusDataGridCell, or the cast throws. The row is then picked from the grid's Rows
            // by the cell's RowIndex.
            var cellInstance = ((Tag_EditableCellItem)textBox.Tag!).Cell;
            var modbusDataGridCell = (Modbus.Infrastructure.Presentation.Views.Controls.ModbusDataGridCell)cellInstance!;
            var row = modbusDataGridCell?.ModbusDataGrid!.Rows![modbusDataGridCell.RowIndex]!;
            // Any key press sets Validated, not only Tab or Enter.
            row.Validated = true;
            switch (e.Key)
            {
                case Key.Tab:
                    MoveToNextCell();
                    // Marking the key handled keeps the text box from applying its own Tab or
                    // Enter behaviour.
                    e.Handled = true;
                    break;

                case Key.Enter:
                    MoveToNextRow();
                    e.Handled = true;
                    break;
            }
        }


    }



    /// <summary>
    /// Walks up the visual tree to find the grid and the current cell, and returns quietly if
    /// either is missing. The right neighbour starts editing only if it is not already editing.
    /// </summary>
    private void MoveToNextCell()
    {
        var dataGrid = this.FindAncestorOfType<ModbusDataGrid>();
        if (dataGrid == null) return;
        try
        {
            var tempCell = this.FindAncestorOfType<ModbusDataGridCell>();
            if (tempCell == null) return;
            var nextCell = dataGrid.GetCellToRight(tempCell);
            if (!nextCell!.IsEditing())
            {
                nextCell!.StartEdit();
                return;
            }
            else
            {
                return;
            }
        }
        catch
        {
            // The retry repeats the same lookup synchronously on the UI thread. An exception
            // inside it is not caught here.
            Dispatcher.UIThread.Invoke(() =>
            {
                var tempCell = this.FindAncestorOfType<ModbusDataGridCell>();
                var nextCell = dataGrid!.GetCellToRight(tempCell!);
                if (!nextCell!.IsEditing())
                {
                    nextCell!.StartEdit();
                    return;
                }
                else
                {
                    return;
                }
            });
            return;
        }

    }
    /// <summary>
    /// Works like MoveToNextCell with the cell below, and acts only when that cell is a
    /// ModbusDataGridCell.
    /// </summary>
    private void MoveToNextRow()
    {
        try
        {
            var dataGrid = this.FindAncestorOfType<ModbusDataGrid>();
            if(dataGrid == null) return;
            var tempCell = this.FindAncestorOfType<ModbusDataGridCell>();
            if(tempCell == null) return;
            var nextCell = dataGrid.GetCellBelow(tempCell);
            if (nextCell is ModbusDataGridCell modbusCell &&
                !modbusCell.IsEditing())
            {
                // When the target is the grid's LastVisualCell, the grid runs ScrollToChatEnd
                // before editing starts.
                if(dataGrid.LastVisualCell == modbusCell)
                {
                    dataGrid.ScrollToChatEnd();
                }
                modbusCell.StartEdit();
                return;
            }
            else
            {
                return;
            }
        }
        catch
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                var dataGrid = this.FindAncestorOfType<ModbusDataGrid>();
                var tempCell = this.FindAncestorOfType<ModbusDataGridCell>();
                var nextCell = dataGrid!.GetCellBelow(tempCell!);
                if (nextCell is ModbusDataGridCell modbusCell &&
                    !modbusCell.IsEditing())
                {
                    if(dataGrid.LastVisualCell == modbusCell)
                    {
                        dataGrid.ScrollToChatEnd();
                    }
                    modbusCell.StartEdit();
                    return;
                }
                else
                {
                    return;
                }
            });
            return;
        }

    }

    /// <summary>
    /// "System.Int32" with baseType typeof(ValueType) returns Int32. With baseType typeof(string)
    /// it returns string, because Int32 is not assignable to string. An unknown name also returns
    /// string.
    /// </summary>
    public static Type GetTypeByName(string typeName, Type? baseType = null)
    {
        var type = Type.GetType(typeName);
        if (type == null)
            return typeof(string); // fallback to string if not found

        if (baseType != null && !baseType.IsAssignableFrom(type))
            return typeof(string);

        return type;
    }

    #endregion
}
