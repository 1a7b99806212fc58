/*
 * Builds TreeDataGrid sources for three kinds of view: a hierarchical register tree, flat device
 * lists in a TCP and a serial layout, and a hierarchical slave-device register tree with sortable
 * columns. Each method wraps the caller's observable collection in a source and adds template
 * columns whose cells come from resource keys. The register trees also get a multi-select row
 * selection model that is handed to the view model found in the data context. The sortable sources
 * hook every column's PropertyChanged, write each change of sort direction to session storage
 * under the component id as a column index and direction, copy it onto the header control, and
 * then reapply any stored sort.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.LogicalTree;
using Modbus.Application;
using Modbus.Application.Services.Interfaces;
using Modbus.Infrastructure.Presentation.Factories.Interfaces;
using Modbus.Infrastructure.Presentation.Utils;
using Modbus.Infrastructure.Presentation.ViewModels;
using Modbus.Infrastructure.Presentation.Views.Headers;
using Modbus.Infrastructure.Presentation.Views.SlaveDeviceHeaders;
using Modbus.Infrastructure.Properties;

namespace Modbus.Infrastructure.Presentation.Factories
{
    /// <summary>
    /// Holds no state: every call builds and returns a new source, and all lasting state lives in
    /// the passed collection, data context and session storage.
    /// </summary>
    internal class TreeDataGridColumnFactory : ITreeDataGridColumnFactory
    {
        /// <summary>
        /// Builds the register-map tree: the first column expands nodes through Children,
        /// IsExpandable and IsExpanded, and the rest show read, write, access, data type and
        /// comment templates. No column is sortable and no session storage is used.
        /// </summary>
        public HierarchicalTreeDataGridSource<RegisterTreeNode> CreateTreeSource(ObservableRangeCollection<RegisterTreeNode> nodes, object dataContext)
        {
            // The source observes the given collection, so nodes added or removed later show up in
            // the grid without rebuilding the source.
            var source = new HierarchicalTreeDataGridSource<RegisterTreeNode>(nodes);
            
            // The address column is wrapped in the expander column so that it carries the tree
            // indentation and toggles; its header gets the caller's data context so it can bind to
            // the view model.
            source.Columns.Add(new HierarchicalExpanderColumn<RegisterTreeNode>(
                new TemplateColumn<RegisterTreeNode>(
                    new Views.Headers.AddressHeader{DataContext = dataContext},
                    "AddressColumnTemplateCell", 
                    null, 
                    new GridLength(150, GridUnitType.Pixel)),
                    x => x.Children,
                    x => x.IsExpandable,
                    x => x.IsExpanded)
            );
            
            // The third argument is the resource key of an editing template, so read and write
            // variable cells can be edited, while columns given null there only display their
            // cells.
            source.Columns.Add(
                new TemplateColumn<RegisterTreeNode>(
                    new ReadVariableHeader(), 
                    "ReadVariableColumnTemplateCell", 
                    "ReadVariableColumnTemplateEditor",
                    new GridLength(210, GridUnitType.Pixel))
            );
            
            source.Columns.Add(
                new TemplateColumn<RegisterTreeNode>(
                    new WriteVariableHeader(),
                    "WriteVariableColumnTemplateCell",
                    "WriteVariableColumnTemplateEditor",
                    new GridLength(220, GridUnitType.Pixel))
            );
            
            // A plain string serves as the header where no header control is needed.
            source.Columns.Add(
                new TemplateColumn<RegisterTreeNode>(
                    ModbusSlaveUILabels.MasterPriveleges,
                    "AccessColumnTemplate",
                    null,
                    new GridLength(190, GridUnitType.Pixel))
            );
            
            source.Columns.Add(
                new TemplateColumn<RegisterTreeNode>(
                    ModbusSlaveUILabels.DataType,
                    "DataTypeColumnTemplate",
                    null,
                    new GridLength(190, GridUnitType.Pixel))
            );
            
            // Star width makes the comment column take whatever width the fixed columns leave, and
            // MinWidth stops it from shrinking below 190 pixels.
            source.Columns.Add(
                new TemplateColumn<RegisterTreeNode>(
                    ModbusSlaveUILabels.Comment,
                    "CommentColumnTemplateCell",
                    "CommentColumnTemplateEditor",
                    new GridLength(1, GridUnitType.Star), 
                    new TemplateColumnOptions<RegisterTreeNode>
                    {
                        MinWidth = new GridLength(190, GridUnitType.Pixel)
                    })
            );
            
            // SingleSelect false allows several rows to be selected at once.
            var selection = new TreeDataGridRowSelectionModel<RegisterTreeNode>(source) { SingleSelect = false };
            
            // Each change pushes the whole current selection, not the delta, to the view model; if
            // the data context is of any other type the change is not passed on.
            selection.SelectionChanged += (sender, e) =>
            {
                if (dataContext is RegisterMapViewModel vm)
                {
                    // A null SelectedItems becomes an empty list, so UpdateSelectedItems always
                    // receives a list, also when nothing is selected.
                    var selectedItems = selection.SelectedItems?.Cast<RegisterTreeNode>().ToList()
                                        ?? new System.Collections.Generic.List<RegisterTreeNode>();
                    
                    vm.UpdateSelectedItems(selectedItems);
                }
            };
            
            // Set selection directly
            if (dataContext is RegisterMapViewModel dataContextVm)
            {
                // The view model gets the same selection model instance the grid uses, so
                // selection made from either side acts on one model.
                dataContextVm.Selection = selection;
            }

            // Replaces the source's default selection with the multi-select model built above.
            source.Selection = selection;

            return source;
        }

        /// <summary>
        /// Builds the TCP device list with IP address, port, slave id, name, polling and comment
        /// columns, all user-sortable, and keeps the chosen sort in sessionStorage under
        /// componentId. The dataContext parameter is not read here.
        /// </summary>
        public FlatTreeDataGridSource<DeviceTreeNode> CreateTreeSourceMasterTcp(ObservableRangeCollection<DeviceTreeNode> nodes,
            object dataContext, Guid componentId, ISessionStorageService sessionStorage)
        {
            // A flat source shows one row per device, with no expander column.
            var source = new FlatTreeDataGridSource<DeviceTreeNode>(nodes);
            
            // Descending order swaps the operands and passes true as the extra argument of
            // CompareIpAddresses.
            source.Columns.Add(
                new TemplateColumn<DeviceTreeNode>(
                    new SortableHeader(){HeaderText=ModbusMasterUILabels.HeaderIpAddress},
                    "IpAddressColumnTemplateCell",
                    null,
                    new GridLength(190, GridUnitType.Pixel),
                    new TemplateColumnOptions<DeviceTreeNode>
                    {
                        CanUserSortColumn = true,
                        CompareAscending = (a, b) => SortComparers.CompareIpAddresses(a.IpAddress, b.IpAddress),
                        CompareDescending = (a, b) => SortComparers.CompareIpAddresses(b.IpAddress, a.IpAddress, true)
                    })
            );
            
            // Ports compare as integers when both parse, so ascending puts "80" before "502",
            // where text order would put "502" first. When either port does not parse, both
            // directions compare b's text with a's.
            source.Columns.Add(
                new TemplateColumn<DeviceTreeNode>(
                    new SortableHeader(){HeaderText=ModbusMasterUILabels.HeaderPort},
                    "PortColumnTemplateCell",
                    null,
                    new GridLength(190, GridUnitType.Pixel),
                    new TemplateColumnOptions<DeviceTreeNode>
                    {
                        CanUserSortColumn = true,
                        CompareAscending = (a,b) => int.TryParse(a.Port, out var portA) && int.TryParse(b.Port, out var portB) ? portA.CompareTo(portB) : b.Port.CompareTo(a.Port),
                        CompareDescending = (a,b) => int.TryParse(a.Port, out var portA) && int.TryParse(b.Port, out var portB) ? portB.CompareTo(portA) : b.Port.CompareTo(a.Port)
                    })
            );
            
            // Slave ids use the same integer-first rule: ascending gives "9" before "10". If
            // either does not parse, both directions compare b's text with a's.
            source.Columns.Add(
                new TemplateColumn<DeviceTreeNode>(
                    new SortableHeader(){HeaderText=ModbusMasterUILabels.HeaderSlaveId},
                    "SlaveIdColumnTemplate",
                    null,
                    new GridLength(190, GridUnitType.Pixel),
                    new TemplateColumnOptions<DeviceTreeNode>
                    {
                        CanUserSortColumn = true,
                        CompareAscending = (a,b) => int.TryParse(a.SlaveId, out var idA) && int.TryParse(b.SlaveId, out var idB) ? idA.CompareTo(idB): b.SlaveId.CompareTo(a.SlaveId),
                        CompareDescending = (a,b) => int.TryParse(a.SlaveId, out var idA) && int.TryParse(b.SlaveId, out var idB) ? idB.CompareTo(idA): b.SlaveId.CompareTo(a.SlaveId)
                    })
            );
            // Ascending compares an empty name with swapped operands: for a = "" and b = "Pump",
            // b.CompareTo(a) is positive, so the empty name goes after "Pump". Descending, which
            // always compares b with a, also leaves empty names last.
            source.Columns.Add(
                new TemplateColumn<DeviceTreeNode>(
                    new SortableHeader(){HeaderText=ModbusMasterUILabels.HeaderName},
                    "NameColumnTemplate",
                    null,
                    new GridLength(190, GridUnitType.Pixel),
                    new TemplateColumnOptions<DeviceTreeNode>
                    {
                        CanUserSortColumn = true,
                        CompareDescending = (a,b) => b.Name.CompareTo(a.Name),
                        CompareAscending = (a,b) => !string.IsNullOrEmpty(a.Name) && !string.IsNullOrEmpty(b.Name) ? a.Name.CompareTo(b.Name) : b.Name.CompareTo(a.Name)
                    })
            );
            
            // IsPolling is compared as text, with the same empty-last rule as the name column.
            source.Columns.Add(
                new TemplateColumn<DeviceTreeNode>(
                    new SortableHeader(){HeaderText=ModbusMasterUILabels.HeaderPollEnabled},
                    "PollingColumnTemplateCell",
                    null,
                    new GridLength(190, GridUnitType.Pixel),
                    new TemplateColumnOptions<DeviceTreeNode>
                    {
                        CanUserSortColumn = true,
                        CompareDescending = (a,b) => b.IsPolling.CompareTo(a.IsPolling),
                        CompareAscending = (a,b) => !string.IsNullOrEmpty(a.IsPolling) && !string.IsNullOrEmpty(b.IsPolling) ? a.IsPolling.CompareTo(b.IsPolling) : b.IsPolling.CompareTo(a.IsPolling)
                    })
            );

            // The comment column is sortable like the others and also stretches to the remaining
            // width with a 190-pixel minimum.
            source.Columns.Add(
                new TemplateColumn<DeviceTreeNode>(
                    new SortableHeader(){HeaderText=ModbusMasterUILabels.HeaderComment},
                    "CommentColumnTemplateCell",
                    null,
                    new GridLength(1, GridUnitType.Star), 
                    new TemplateColumnOptions<DeviceTreeNode>
                    {
                        MinWidth = new GridLength(190, GridUnitType.Pixel),
                        CanUserSortColumn = true,
                        CompareDescending = (a,b) => b.Comment.CompareTo(a.Comment),
                        CompareAscending = (a,b) => !string.IsNullOrEmpty(a.Comment) && !string.IsNullOrEmpty(b.Comment) ? a.Comment.CompareTo(b.Comment) : b.Comment.CompareTo(a.Comment)
                    })
            );

            // Add sort-persistence logic here:
            foreach (var column in source.Columns)
            {
                // Called for every property change of the column; the captured componentId and
                // sessionStorage bind it to this component's single stored sort entry.
                column.PropertyChanged += (sender, e) =>
                {
                    // Only changes of SortDirection go on, so width or other property changes
                    // leave storage untouched.
                    if (e.PropertyName != nameof(TemplateColumn<DeviceTreeNode>.SortDirection))
                        return;

                    // The current entry is read first so its column index can be compared with the
                    // column that changed.
                    var sortDir = sessionStorage.GetAsObject(componentId, SessionConstants.ColumnSortDirection);

                    // Only columns headed by a SortableHeader take part, which here is every
                    // column.
                    if (sender is TemplateColumn<DeviceTreeNode> col && col.Header is not null
                                                                                  && col.Header is SortableHeader header)
                    {
                        // The column index comes from the header's logical parent; while the
                        // header is not yet attached to a TreeDataGridColumnHeader nothing is
                        // stored, though the header is still updated below.
                        if (header.GetLogicalParent() is TreeDataGridColumnHeader parent)
                        {
                            // A column losing its sort clears the entry only if the entry names
                            // that column. For a stored (2, Ascending), column 0 clearing leaves
                            // it and column 2 clearing removes it, so a column dropping its sort
                            // because another took over cannot erase the newer entry. A column
                            // gaining a direction always overwrites the entry with its own index.
                            if (!col.SortDirection.HasValue && sortDir is Tuple<int, ListSortDirection> t && t.Item1 == parent.ColumnIndex)
                                sessionStorage.Store(componentId, SessionConstants.ColumnSortDirection, null);
                            else if(col.SortDirection.HasValue)
                                sessionStorage.Store(componentId, SessionConstants.ColumnSortDirection, new Tuple<int, ListSortDirection>(parent.ColumnIndex,col.SortDirection.Value));
                        }
                    
                        // Copies the direction, including null, onto the header control so its
                        // display follows every sort, including the one restored below.
                        header.SortDirection = col.SortDirection;
                    }
                };
            }

            
            //recover storage column setting
            var sort = sessionStorage.GetAsObject(componentId, SessionConstants.ColumnSortDirection);

            // The handlers are attached first so the direction set by SortBy also reaches the
            // headers. The stored index is a position in Columns and must be below the column
            // count, so changing the order or number of columns above changes which column an
            // index means.
            if(sort is Tuple<int, ListSortDirection> t)
                ((ITreeDataGridSource)source).SortBy(source.Columns[t.Item1], t.Item2);
            
            return source;
        }
        
        /// <summary>
        /// Builds the serial device list: the TCP layout without IP address and port, with the same
        /// comparers and the same sort persistence. dataContext is not read here.
        /// </summary>
        public FlatTreeDataGridSource<DeviceTreeNode> CreateTreeSourceMasterSerial(ObservableRangeCollection<DeviceTreeNode> nodes,
            object dataContext, Guid componentId, ISessionStorageService sessionStorage)
        {
            // Because this layout has four columns, stored indices run from 0 for slave id to 3
            // for comment.
            var source = new FlatTreeDataGridSource<DeviceTreeNode>(nodes);
            
            // Integer comparison when both slave ids parse; otherwise both directions compare b's
            // text with a's.
            source.Columns.Add(
                new TemplateColumn<DeviceTreeNode>(
                    new SortableHeader(){HeaderText=ModbusMasterUILabels.HeaderSlaveId},
                    "SlaveIdColumnTemplate",
                    null,
                    new GridLength(190, GridUnitType.Pixel),
                    new TemplateColumnOptions<DeviceTreeNode>
                    {
                        CanUserSortColumn = true,
                        CompareAscending = (a, b) => int.TryParse(a.SlaveId, out var idA) && int.TryParse(b.SlaveId, out var idB)
                            ? idA.CompareTo(idB)
                            : b.SlaveId.CompareTo(a.SlaveId),
                        CompareDescending = (a, b) => int.TryParse(a.SlaveId, out var idA) && int.TryParse(b.SlaveId, out var idB)
                            ? idB.CompareTo(idA)
                            : b.SlaveId.CompareTo(a.SlaveId)
                    })
            );

            // Same empty-last rule as in the TCP list: ascending swaps the operands when either
            // name is empty.
            source.Columns.Add(
                new TemplateColumn<DeviceTreeNode>(
                    new SortableHeader(){HeaderText=ModbusMasterUILabels.HeaderName},
                    "NameColumnTemplate",
                    null,
                    new GridLength(190, GridUnitType.Pixel),
                    new TemplateColumnOptions<DeviceTreeNode>
                    {
                        CanUserSortColumn = true,
                        CompareDescending = (a, b) => b.Name.CompareTo(a.Name),
                        CompareAscending = (a, b) => !string.IsNullOrEmpty(a.Name) && !string.IsNullOrEmpty(b.Name) 
                            ? a.Name.CompareTo(b.Name) 
                            : b.Name.CompareTo(a.Name)
                    })
            );

            // IsPolling is sorted as text, with empty values placed last in both directions.
            source.Columns.Add(
                new TemplateColumn<DeviceTreeNode>(
                    new SortableHeader(){HeaderText=ModbusMasterUILabels.HeaderPollEnabled},
                    "PollingColumnTemplateCell",
                    null,
                    new GridLength(190, GridUnitType.Pixel),
                    new TemplateColumnOptions<DeviceTreeNode>
                    {
                        CanUserSortColumn = true,
                        CompareDescending = (a, b) => b.IsPolling.CompareTo(a.IsPolling),
                        CompareAscending = (a, b) => !string.IsNullOrEmpty(a.IsPolling) && !string.IsNullOrEmpty(b.IsPolling) 
                            ? a.IsPolling.CompareTo(b.IsPolling) 
                            : b.IsPolling.CompareTo(a.IsPolling)
                    })
            );

            // The only stretching column, kept at least 190 pixels wide.
            source.Columns.Add(
                new TemplateColumn<DeviceTreeNode>(
                    new SortableHeader(){HeaderText=ModbusMasterUILabels.HeaderComment},
                    "CommentColumnTemplateCell",
                    null,
                    new GridLength(1, GridUnitType.Star), 
                    new TemplateColumnOptions<DeviceTreeNode>
                    {
                        MinWidth = new GridLength(190, GridUnitType.Pixel),
                        CanUserSortColumn = true,
                        CompareDescending = (a, b) => b.Comment.CompareTo(a.Comment),
                        CompareAscending = (a, b) => !string.IsNullOrEmpty(a.Comment) && !string.IsNullOrEmpty(b.Comment) 
                            ? a.Comment.CompareTo(b.Comment) 
                            : b.Comment.CompareTo(a.Comment)
                    })
            );
            
            // Add sort-persistence logic here:
            foreach (var column in source.Columns)
            {
                // Same handler as in the TCP list, acting on this component's entry in
                // sessionStorage.
                column.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName != nameof(TemplateColumn<DeviceTreeNode>.SortDirection))
                        return;

                    // Read before deciding whether a column that lost its sort owns the current
                    // entry.
                    var sortDir = sessionStorage.GetAsObject(componentId, SessionConstants.ColumnSortDirection);

                    if (sender is TemplateColumn<DeviceTreeNode> col && col.Header is not null
                                                                                  && col.Header is SortableHeader header)
                    {
                        // Nothing is stored until the header sits under a
                        // TreeDataGridColumnHeader, since the index comes from that parent.
                        if (header.GetLogicalParent() is TreeDataGridColumnHeader parent)
                        {
                            // Clears the entry only when it belongs to the column being unsorted;
                            // any column that gains a direction replaces it.
                            if (!col.SortDirection.HasValue && sortDir is Tuple<int, ListSortDirection> t && t.Item1 == parent.ColumnIndex)
                                sessionStorage.Store(componentId, SessionConstants.ColumnSortDirection, null);
                            else if(col.SortDirection.HasValue)
                                sessionStorage.Store(componentId, SessionConstants.ColumnSortDirection, new Tuple<int, ListSortDirection>(parent.ColumnIndex, col.SortDirection.Value));
                        }
                    
                        // Keeps the header's shown direction equal to the column's, whether the
                        // change came from a click or from the restore below.
                        header.SortDirection = col.SortDirection;
                    }
                };
            }
            
            
            
            //recover storage column setting
            var sort = sessionStorage.GetAsObject(componentId, SessionConstants.ColumnSortDirection);

            // Reapplies the stored sort after the handlers exist, so the headers show it; the
            // index counts into this four-column layout.
            if(sort is Tuple<int, ListSortDirection> t)
                ((ITreeDataGridSource)source).SortBy(source.Columns[t.Item1], t.Item2);
            
            
            return source;
        }

        /// <summary>
        /// Builds the slave-device register tree: a sortable address expander column, sortable data
        /// type and function columns, and editable variable and comment columns without sorting. It
        /// combines the selection hand-off of CreateTreeSource with the sort persistence of the
        /// device lists.
        /// </summary>
        public HierarchicalTreeDataGridSource<RegisterTreeNode> CreateTcpSlaveDeviceTreeSource(
            ObservableRangeCollection<RegisterTreeNode> nodes, object dataContext, Guid componentId, ISessionStorageService sessionStorage)
        {
            var source = new HierarchicalTreeDataGridSource<RegisterTreeNode>(nodes);
            
            // The sort options are set on the inner template column, but the column added is the
            // expander, which is not a TemplateColumn, so the sort handler below has a separate
            // branch for it.
            source.Columns.Add(new HierarchicalExpanderColumn<RegisterTreeNode>(
                new TemplateColumn<RegisterTreeNode>(
                    new Views.SlaveDeviceHeaders.AddressHeader{DataContext = dataContext},
                    "AddressColumnTemplateCell", 
                    "AddressColumnTemplateEditor", 
                    new GridLength(150, GridUnitType.Pixel),
                    new TemplateColumnOptions<RegisterTreeNode>
                    {
                        CanUserSortColumn = true,
                        CompareAscending = (a, b) => SortComparers.CompareTagAdresses(a,b),
                        CompareDescending = (a,b) => SortComparers.CompareTagAdresses(b, a, true)
                    }),
                x => x.Children,
                x => x.IsExpandable,
                x => x.IsExpanded)
            );
            
            // Both nodes and their displayed data type go to CompareRegisterTreeNodesValues;
            // descending swaps nodes and values and passes true as the extra argument.
            source.Columns.Add(
                new TemplateColumn<RegisterTreeNode>(
                    new SortableHeader(){HeaderText=ModbusSlaveDeviceUILabels.RegisterMapHeaderDataType},
                    "DataTypeColumnTemplate",
                    null,
                    new GridLength(237, GridUnitType.Pixel),
                    new TemplateColumnOptions<RegisterTreeNode>
                    {
                        CanUserSortColumn = true,
                        CompareAscending = (a,b) => 
                            SortComparers.CompareRegisterTreeNodesValues(a,b,a.DisplayDataType,b.DisplayDataType),
                        CompareDescending = (a,b) => SortComparers.CompareRegisterTreeNodesValues(b,a,b.DisplayDataType,a.DisplayDataType, true)
                    })
            );
            
            // The function column sorts the same way, using DisplayFunctionCode as the compared
            // value.
            source.Columns.Add(
                new TemplateColumn<RegisterTreeNode>(
                    new SortableHeader(){HeaderText=ModbusSlaveDeviceUILabels.RegisterMapHeaderFunction},
                    "FunctionColumnTemplate",
                    null,
                    new GridLength(237, GridUnitType.Pixel),
                    new TemplateColumnOptions<RegisterTreeNode>
                    {
                        CanUserSortColumn = true,
                        CompareAscending = (a,b) => 
                            SortComparers.CompareRegisterTreeNodesValues(a,b,a.DisplayFunctionCode,b.DisplayFunctionCode),
                        CompareDescending =(a,b) => SortComparers.CompareRegisterTreeNodesValues(b,a,b.DisplayFunctionCode,a.DisplayFunctionCode, true)
                    })
            );
            
            // String header and no sort options, so the persistence handler never acts on this
            // column.
            source.Columns.Add(
                new TemplateColumn<RegisterTreeNode>(
                    ModbusSlaveDeviceUILabels.RegisterMapHeaderVariable,
                    "VariableColumnTemplateCell",
                    "VariableColumnTemplateEditor",
                    new GridLength(237, GridUnitType.Pixel),
                    new TemplateColumnOptions<RegisterTreeNode>
                    {
                        MinWidth = new GridLength(237, GridUnitType.Pixel)
                    })
            );

            // Stretches to the remaining width, with the same 237-pixel minimum as the variable
            // column.
            source.Columns.Add(
                new TemplateColumn<RegisterTreeNode>(
                    ModbusSlaveDeviceUILabels.RegisterMapHeaderComment,
                    "CommentColumnTemplateCell",
                    "CommentColumnTemplateEditor",
                    new GridLength(1, GridUnitType.Star), 
                    new TemplateColumnOptions<RegisterTreeNode>
                    {
                        MinWidth = new GridLength(237, GridUnitType.Pixel)
                    })
            );
            
            // Multi-row selection, as in the register-map tree.
            var selection = new TreeDataGridRowSelectionModel<RegisterTreeNode>(source) { SingleSelect = false };
            
            // The selection reaches the view model only when the data context is a
            // DeviceRegisterMapViewModel.
            selection.SelectionChanged += (sender, e) =>
            {
                if (dataContext is DeviceRegisterMapViewModel vm)
                {
                    // A null SelectedItems becomes an empty list, so the view model always
                    // receives a list.
                    var selectedItems = selection.SelectedItems?.Cast<RegisterTreeNode>().ToList()
                                        ?? new System.Collections.Generic.List<RegisterTreeNode>();

                    vm.UpdateSelectedItems(selectedItems);
                }
            };

            // Set selection directly
            if (dataContext is DeviceRegisterMapViewModel dataContextVm)
            {
                // The view model and the grid share this one selection model.
                dataContextVm.Selection = selection;
            }

            // Add sort-persistence logic here:
            foreach (var column in source.Columns)
            {
                // One handler serves both column kinds; each branch returns, so a column is
                // handled at most once.
                column.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName != nameof(TemplateColumn<RegisterTreeNode>.SortDirection))
                        return;

                    // Read before either branch so both can check which column the entry names.
                    var sortDir = sessionStorage.GetAsObject(componentId, SessionConstants.ColumnSortDirection);

                    // Covers the data type and function columns, whose headers are SortableHeader.
                    if (sender is TemplateColumn<RegisterTreeNode> col && col.Header is not null
                                                                                  && col.Header is SortableHeader header)
                    {
                        if (header.GetLogicalParent() is TreeDataGridColumnHeader parent)
                        {
                            // Same rule as in the device lists: unsorting clears the entry only if
                            // it names this column, and any new direction overwrites it.
                            if (!col.SortDirection.HasValue && sortDir is Tuple<int, ListSortDirection> t && t.Item1 == parent.ColumnIndex)
                                sessionStorage.Store(componentId, SessionConstants.ColumnSortDirection, null);
                            else if(col.SortDirection.HasValue)
                                sessionStorage.Store(componentId, SessionConstants.ColumnSortDirection, new Tuple<int, ListSortDirection>(parent.ColumnIndex,col.SortDirection.Value));
                        }
                    
                        // Updates the header's display before returning, so the expander branch is
                        // not reached.
                        header.SortDirection = col.SortDirection;
                        
                        return;
                    }

                    // The address column arrives here as the expander column, since it is not a
                    // TemplateColumn.
                    if (sender is HierarchicalExpanderColumn<RegisterTreeNode> tcol && tcol.Header is not null)
                    {
                        // Only the slave-device AddressHeader is handled; with any other header
                        // the sort is neither stored nor shown.
                        if (tcol.Header is Views.SlaveDeviceHeaders.AddressHeader header1)
                        {
                            if (header1.GetLogicalParent() is TreeDataGridColumnHeader parent1)
                            {
                                // Index 0 normally, since the expander column is added first;
                                // storage follows the same clear-or-overwrite rule.
                                if (!tcol.SortDirection.HasValue && sortDir is Tuple<int, ListSortDirection> t && t.Item1 == parent1.ColumnIndex)
                                    sessionStorage.Store(componentId, SessionConstants.ColumnSortDirection, null);
                                else if(tcol.SortDirection.HasValue)
                                    sessionStorage.Store(componentId, SessionConstants.ColumnSortDirection, new Tuple<int, ListSortDirection>(parent1.ColumnIndex, tcol.SortDirection.Value));
                            }
                            
                            // Shows the expander column's direction on the address header.
                            header1.SortDirection = tcol.SortDirection;
                        }
                        
                        return;
                    }
                };
            }

            
            
            //recover storage column setting
            var sort = sessionStorage.GetAsObject(componentId, SessionConstants.ColumnSortDirection);

            // Reapplies the stored sort through the handlers above, so headers show it; the index
            // must fall within this five-column layout.
            if(sort is Tuple<int, ListSortDirection> t)
                ((ITreeDataGridSource)source).SortBy(source.Columns[t.Item1], t.Item2);

            // The selection model is attached after the stored sort has been reapplied.
            source.Selection = selection;

            return source;
        }
    }
}
