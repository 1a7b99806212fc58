/*
 * Wraps each Tag in a TemplateTagItemViewModel and shows the items in a five-column flat grid. The
 * user can toggle tags one at a time or through a select-all header, switch addresses between
 * decimal and hex, and save or cancel. Edits stay on the item view models until ApplyChanges
 * writes them into the tags, so closing the dialog alone changes no tag. The constructor
 * subscribes to each item's IsEnabled changes so that IsAllEnabled is re-raised, and
 * ClearPropertyChangeSubscription removes those handlers.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Modbus.Domain.ValueObjects;
using Modbus.Infrastructure.Presentation.Enums;
using Modbus.Infrastructure.Presentation.Views.Headers;
using Modbus.Infrastructure.Presentation.Views.SlaveDeviceHeaders;
using System.ComponentModel;
using System.Windows.Input;
using Modbus.Infrastructure.Presentation.Views.Dialogs;
using System.Linq;
using Modbus.Infrastructure.Properties;

namespace Modbus.Infrastructure.Presentation.ViewModels;

internal class TemplateTagsDialogViewModel : ObservableObject
{
    /// <summary>
    /// This single list is shared by the grid source, the select-all logic and the format switch,
    /// so all three work on the same item instances.
    /// </summary>
    private readonly List<TemplateTagItemViewModel> _allItems;

    public TemplateTagsDialogViewModel(IEnumerable<Tag> tags)
    {
        // Creates one item per tag in input order; an empty sequence gives an empty grid and
        // IsAllEnabled false.
        _allItems = [.. tags.Select(tag => new TemplateTagItemViewModel(tag))];

        foreach (var item in _allItems)
        {
            // Each item's IsEnabled change is forwarded so the select-all header tracks individual
            // toggles.
            item.PropertyChanged += OnItemPropertyChanged;
        }

        SaveCommand = new RelayCommand(OnSave);
        CancelCommand = new RelayCommand(OnCancel);
        // CreateTreeSource hands _allItems to the grid source, so it must run after the list is
        // assigned.
        TreeSource = CreateTreeSource();
    }

    /// <summary>
    /// Detaches the handlers added in the constructor; after this, toggling an item no longer
    /// raises IsAllEnabled.
    /// </summary>
    public void ClearPropertyChangeSubscription()
    {
        foreach (var item in _allItems)
        {
            item.PropertyChanged -= OnItemPropertyChanged;
        }
    }

    public FlatTreeDataGridSource<TemplateTagItemViewModel> TreeSource { get; }
    public ICommand SaveCommand { get; }
    public ICommand CancelCommand { get; }

    public bool IsAllEnabled
    {
        // The Count check makes an empty list report false instead of the vacuous true that All
        // returns on no items.
        get => _allItems.Count > 0 && _allItems.All(x => x.IsEnabled);
        set
        {
            // The setter raises nothing itself; each item raises IsEnabled, and
            // OnItemPropertyChanged re-raises IsAllEnabled once per item.
            foreach (var item in _allItems)
            {
                item.IsEnabled = value;
            }
        }
    }

    private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(TemplateTagItemViewModel.IsEnabled))
        {
            OnPropertyChanged(nameof(IsAllEnabled));
        }
    }

    public AddressFormat CurrentAddressFormat { get; private set; } = AddressFormat.DEC;
    /// <summary>
    /// This is expression-bodied, so every read builds a new collection holding the two formats.
    /// </summary>
    public ObservableRangeCollection<AddressFormat> NumberingSystemValues =>
        [
            AddressFormat.DEC,
            AddressFormat.HEX,
        ];

    public AddressFormat AddressFormatInput
    {
        get => CurrentAddressFormat;
        // The setter pushes the format to every item, and each item raises DisplayAddress; no
        // change is raised here for AddressFormatInput or CurrentAddressFormat.
        set => ChangeAddressFormat(value);
    }

    private void ChangeAddressFormat(AddressFormat format)
    {
        CurrentAddressFormat = format;
        foreach (var item in _allItems)
        {
            item.SetAddressFormat(format);
        }
    }

    /// <summary>
    /// This is the only place the wrapped tags are changed; see Apply for what disabling clears.
    /// </summary>
    public void ApplyChanges()
    {
        foreach (var item in _allItems)
        {
            item.Apply();
        }
    }

    private FlatTreeDataGridSource<TemplateTagItemViewModel> CreateTreeSource()
    {
        // The address and enable headers take this instance as DataContext so they can bind to its
        // members, while the other two headers only carry text.
        var addressHeader = new Views.SlaveDeviceHeaders.AddressHeader { DataContext = this };
        var dataTypeHeader = new SortableHeader { HeaderText = ModbusSlaveDeviceUILabels.RegisterMapHeaderDataType };
        var functionHeader = new SortableHeader { HeaderText = ModbusSlaveDeviceUILabels.RegisterMapHeaderFunction };

        var addressCol = new TemplateColumn<TemplateTagItemViewModel>(
            addressHeader,
            "TemplateTagAddressCell",
            width: new GridLength(194),
            options: new TemplateColumnOptions<TemplateTagItemViewModel>
            {
                CanUserSortColumn = true,
                CompareAscending = (a, b) => a.AddressInt.CompareTo(b.AddressInt),
                CompareDescending = (a, b) => b.AddressInt.CompareTo(a.AddressInt),
            });

        var dataTypeCol = new TemplateColumn<TemplateTagItemViewModel>(
            dataTypeHeader,
            "TemplateTagDataTypeCell",
            width: new GridLength(224),
            options: new TemplateColumnOptions<TemplateTagItemViewModel>
            {
                CanUserSortColumn = true,
                CompareAscending = (a, b) => string.Compare(a.DisplayDataType, b.DisplayDataType, StringComparison.Ordinal),
                CompareDescending = (a, b) => string.Compare(b.DisplayDataType, a.DisplayDataType, StringComparison.Ordinal),
            });

        var functionCol = new TemplateColumn<TemplateTagItemViewModel>(
            functionHeader,
            "TemplateTagFunctionCell",
            width: new GridLength(200),
            options: new TemplateColumnOptions<TemplateTagItemViewModel>
            {
                CanUserSortColumn = true,
                CompareAscending = (a, b) => string.Compare(a.DisplayFunctionCode, b.DisplayFunctionCode, StringComparison.Ordinal),
                CompareDescending = (a, b) => string.Compare(b.DisplayFunctionCode, a.DisplayFunctionCode, StringComparison.Ordinal),
            });

        // The star width makes the name column take the remaining space, but never less than 150.
        var nameCol = new TemplateColumn<TemplateTagItemViewModel>(
            ModbusSlaveDeviceUILabels.RegisterMapHeaderName,
            "TemplateTagNameCell",
            width: new GridLength(1, GridUnitType.Star),
            options: new TemplateColumnOptions<TemplateTagItemViewModel>
            {
                MinWidth = new GridLength(150),
                CanUserSortColumn = false
            });

        var isEnabledHeader = new IsEnabledHeader { DataContext = this };

        var isEnabledCol = new TemplateColumn<TemplateTagItemViewModel>(
            isEnabledHeader,
            "TemplateTagIsEnabledCell",
            width: new GridLength(170),
            options: new TemplateColumnOptions<TemplateTagItemViewModel>
            {
                CanUserSortColumn = false
            });

        var treeSource = new FlatTreeDataGridSource<TemplateTagItemViewModel>(_allItems)
        {
            Columns =
            {
                addressCol,
                dataTypeCol,
                functionCol,
                nameCol,
                isEnabledCol,
            }
        };

        // Each sortable column's SortDirection is copied to its header control whenever the grid
        // changes it, keeping the header in step with the active sort.
        addressCol.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(addressCol.SortDirection))
            {
                addressHeader.SortDirection = addressCol.SortDirection;
            }
        };
        dataTypeCol.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(dataTypeCol.SortDirection))
            {
                dataTypeHeader.SortDirection = dataTypeCol.SortDirection;
            }
        };
        functionCol.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(functionCol.SortDirection))
            {
                functionHeader.SortDirection = functionCol.SortDirection;
            }
        };

        return treeSource;
    }

    private void OnSave()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            // The owning window is found by DataContext, the same way as in the import dialog.
            var window = lifetime.Windows.FirstOrDefault(w => w.DataContext == this);
            if (window != null)
            {
                // A true result is posted to the UI thread; the tags are changed only if
                // ApplyChanges is called.
                Dispatcher.UIThread.Post(() => window.Close(true));
            }
        }
    }

    private void OnCancel()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            var window = lifetime.Windows.FirstOrDefault(w => w.DataContext == this);
            if (window != null)
            {
                // Closes with false, leaving every tag as it was.
                Dispatcher.UIThread.Post(() => window.Close(false));
            }
        }
    }
}
