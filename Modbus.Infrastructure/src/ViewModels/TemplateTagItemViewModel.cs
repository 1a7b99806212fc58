/*
 * Wraps one Tag for the dialog grid. It holds a pending IsEnabled copy and an address format,
 * derives display strings from the tag, and writes the pending state back only in Apply.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Modbus.Domain.ValueObjects;
using Modbus.Infrastructure.Presentation.Enums;

namespace Modbus.Infrastructure.Presentation.ViewModels;

internal partial class TemplateTagItemViewModel : ObservableObject
{
    private readonly Tag _tag;
    private AddressFormat _addressFormat;

    [ObservableProperty]
    private bool _isEnabled;

    public TemplateTagItemViewModel(Tag tag)
    {
        _tag = tag;
        // A null IsEnabled on the tag is shown as disabled.
        _isEnabled = tag.IsEnabled ?? false;
    }

    public int AddressInt => _tag.AddressInt;

    /// <summary>
    /// Non-negative addresses show as numbers, for example 255 becomes "255" in decimal and "16#FF"
    /// in hex; a negative address falls back to AddressName.
    /// </summary>
    public string DisplayAddress =>
        _tag.AddressInt >= 0
            ? _addressFormat == AddressFormat.HEX
                ? "16#" + _tag.AddressInt.ToString("X")
                : _tag.AddressInt.ToString()
            : _tag.AddressName;

    public void SetAddressFormat(AddressFormat format)
    {
        _addressFormat = format;
        // This is raised by hand because DisplayAddress is computed and has no setter.
        OnPropertyChanged(nameof(DisplayAddress));
    }

    public string DisplayDataType => _tag.DataType;
    public string DisplayFunctionCode => _tag.FunctionCode ?? string.Empty;
    public string DisplayName => _tag.Comment ?? string.Empty;

    public void Apply()
    {
        _tag.IsEnabled = IsEnabled;

        // Disabling clears the read variable, collapses the bitmasks and clears each bitmask's
        // read variable; enabling keeps the existing links.
        if (!IsEnabled)
        {
            _tag.VariableRead = null;
            _tag.BitmaskExpanded = false;
            if (_tag.Bitmasks != null)
            {
                foreach (var bitmask in _tag.Bitmasks)
                {
                    bitmask.VariableRead = null;
                }
            }
        }
    }
}
