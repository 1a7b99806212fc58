/*
 * Shows one device's register address map as a sorted list of top-level RegisterTreeNode rows that
 * can carry bit children, and keeps that list in step with the tag data it is given. LoadFromTags
 * merges a freshly built map into the existing Nodes by address, so row objects, subscriptions and
 * expansion survive reloads. Each node's field-change events are subscribed here and re-raised as
 * TagUpdated. DeleteSelectedTags and the bitmask toggle talk to the language service directly. The
 * address format is kept in session storage under the component id, and the TreeDataGrid source is
 * built lazily on the UI thread and released in OnClosing.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using Modbus.Application;
using Modbus.Application.Services;
using Modbus.Application.Services.Interfaces;
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.Domain.ValueObjects;
using Modbus.Infrastructure.Presentation.Builders;
using Modbus.Infrastructure.Presentation.Enums;
using Modbus.Infrastructure.Presentation.Events;
using Modbus.Infrastructure.Presentation.Factories.Interfaces;
using Modbus.Infrastructure.Presentation.ViewModels.Base;
using Modbus.Infrastructure.Presentation.Views.Dialogs;
using System.Collections.ObjectModel;
using System.Linq;

namespace Modbus.Infrastructure.Presentation.ViewModels
{
    /// <summary>
    /// Equality and hashing use Name only, so two items with the same Name but different
    /// Descriptions compare equal, and two items whose Names are both null are equal too.
    /// </summary>
    internal class FunctionDropDownItem : IEquatable<FunctionDropDownItem>
    {
        public string? Name { get; set; }
        public string? Description { get; set; }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }

        public bool Equals(FunctionDropDownItem? other)
        {
            if (other is null)
                return false;
            return Name == other.Name;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as FunctionDropDownItem);
        }

        public override int GetHashCode()
        {
            // A null Name hashes to 0, which stays consistent with Equals treating two null Names
            // as equal.
            return Name?.GetHashCode() ?? 0;
        }

        public static bool operator ==(FunctionDropDownItem? left, FunctionDropDownItem? right)
        {
            // A null left side equals only a null right side; a non-null left with a null right
            // reaches Equals, which returns false.
            if (left is null)
                return right is null;
            return left.Equals(right);
        }

        public static bool operator !=(FunctionDropDownItem? left, FunctionDropDownItem? right)
        {
            return !(left == right);
        }
    }

    /// <summary>
    /// ViewModel representing a collection of register tree nodes.
    /// </summary>
    internal partial class RegisterMapViewModel : BaseViewModel
    {
        /// <summary>
        /// Observable collection of register tree nodes.
        /// </summary>
        public ObservableRangeCollection<RegisterTreeNode> Nodes { get; } = [];
        /// <summary>
        /// The services are shared with every RegisterTreeNode this class creates in
        /// ExtendMapAsync.
        /// </summary>
        protected readonly ITagMapBuilder _tagMapBuilder;
        protected readonly ITagService _tagService;
        protected readonly ITreeDataGridColumnFactory _columnFactory;
        protected readonly ISessionStorageService _sessionStorage;
        protected readonly ILanguageServerService _languageServer;
        /// <summary>
        /// Keys this instance's session-storage entries, so each component keeps its own address
        /// format.
        /// </summary>
        protected readonly Guid _componentId;
        /// <summary>
        /// Restored in the constructor from session storage (default when nothing is saved), then
        /// replaced by ChangeAddressFormat and applied to every node that is loaded or appended.
        /// </summary>
        public AddressFormat CurrentAddressFormat;
        /// <summary>
        /// Set only by LoadFromTags, which uses it to cap the register count of the loaded map.
        /// </summary>
        private int _maxRegisters;
        /// <summary>
        /// One past the last address of the loaded map, set only by LoadFromTags and used by
        /// ExtendMapAsync as the upper bound. It is 0 before the first load, so extending before
        /// any load adds nothing because remainingSpace is 0 minus nextAddress.
        /// </summary>
        private int _endAddress;
        /// <summary>
        /// Created on first read of TreeSource and disposed and nulled in OnClosing, so a read
        /// after closing builds a new source.
        /// </summary>
        protected HierarchicalTreeDataGridSource<RegisterTreeNode>? _treeSource;

        /// <summary>
        /// Initializes a new instance of the RegisterMapViewModel class with the specified tag map builder,
        /// tag service, and column factory.
        /// </summary>
        /// <param name="tagMapBuilder">The builder used to construct the tag map for registers. Cannot be null.</param>
        /// <param name="tagService">The service used to manage and retrieve tag information. Cannot be null.</param>
        /// <param name="columnFactory">The factory used to create columns for the tree data grid display. Cannot be null.</param>
        /// <param name="sessionStorage">Service used for persisting session state. Cannot be null.</param>
        /// <param name="languageServer">Language server service for tag validation. Cannot be null.</param>
        /// <param name="errorChannel">Channel for logging component errors. Cannot be null.</param>
        /// <param name="componentId">Component instance identifier for error tracking.</param>
        public RegisterMapViewModel(
            ITagMapBuilder tagMapBuilder,
            ITagService tagService,
            ITreeDataGridColumnFactory columnFactory,
            ISessionStorageService sessionStorage,
            ILanguageServerService languageServer,
            EditorModule.MessageSystem.IErrorChannel errorChannel,
            Guid componentId)
            : base(errorChannel)
        {
            _tagMapBuilder = tagMapBuilder;
            _columnFactory = columnFactory;
            _tagService = tagService;
            _sessionStorage = sessionStorage;
            _languageServer = languageServer;
            _componentId = componentId;

            // Restore address format from session storage
            CurrentAddressFormat = _sessionStorage.GetAsInt(_componentId, SessionConstants.TagAddressFormat) is int savedFormat
                ? (AddressFormat)savedFormat
                : default;
        }

        /// <summary>
        /// Called when the tab containing this component is closing.
        /// Clears node listeners and handlers to break reference chains.
        /// </summary>
        public override void OnClosing()
        {
            // Unsubscribe from all node events and clear children
            UnsubscribeFromNodes();

            // Clear the nodes collection
            Nodes.Clear();

            // Dispose and clear tree source to break reference chains
            _treeSource?.Dispose();
            // After this, TreeSource would build a fresh source over the now empty Nodes if it
            // were read again.
            _treeSource = null;

            // Call base to notify child view models
            base.OnClosing();
        }

        /// <summary>
        /// Gets or sets the selection model for the tree data grid, managing the currently selected row nodes.
        /// </summary>
        public TreeDataGridRowSelectionModel<RegisterTreeNode>? Selection { get; set; }
        /// <summary>
        /// Replaced wholesale by UpdateSelectedItems; the caller's list object itself is stored,
        /// not a copy.
        /// </summary>
        protected List<RegisterTreeNode> _selectedItems = [];

        public void UpdateSelectedItems(List<RegisterTreeNode> selectedItems)
        {
            _selectedItems = selectedItems;
            // These three derived properties read _selectedItems, so they are raised here for
            // bound menu items to re-evaluate.
            OnPropertyChanged(nameof(OnlyOneItemSelected));
            OnPropertyChanged(nameof(CanShowBitMask));
            OnPropertyChanged(nameof(CanShowAddTagContextMenu));
        }
        private List<RegisterTreeNode> GetSelectedItems()
        {
            return _selectedItems;
        }

        /// <summary>
        /// Returns -1 when nothing is selected; with several rows selected, only the first row's
        /// address is returned.
        /// </summary>
        public int GetSelectedAddress()
        {
            if (_selectedItems.Count == 0)
                return -1;
            return _selectedItems[0].AddressInt;
        }

        public bool OnlyOneItemSelected => _selectedItems.Count == 1;
        /// <summary>
        /// True only for exactly one selected row whose node reports CanUseBitMask; a null first
        /// item counts as false.
        /// </summary>
        public bool CanShowBitMask => OnlyOneItemSelected && (_selectedItems.FirstOrDefault()?.CanUseBitMask ?? false);
        public bool CanShowAddTagContextMenu => OnlyOneItemSelected && (_selectedItems.FirstOrDefault()?.IsAddTagContextMenuAvailable ?? false);

        /// <summary>
        /// Available address format options (DEC/HEX).
        /// </summary>
        public ObservableRangeCollection<AddressFormat> AvailableFormats => new()
        {
            AddressFormat.DEC,
            AddressFormat.HEX
        };

        /// <summary>
        /// Changes the address display format for all tag nodes.
        /// </summary>
        /// <param name="format">The new address format to apply.</param>
        public void ChangeAddressFormat(AddressFormat format)
        {
            // The format is stored before nodes are updated. Only the top-level Nodes are passed
            // the formatter here.
            CurrentAddressFormat = format;

            // Save to session storage
            _sessionStorage.Store(_componentId, SessionConstants.TagAddressFormat, (int)format);

            foreach (var node in Nodes)
            {
                node.SetAddressFormatter(format);
            }
        }

        /// <summary>
        /// Available numbering system options for the address numbering system TreeDataGrid.
        /// </summary>
        public ObservableRangeCollection<AddressFormat> NumberingSystemValues => new()
        {
            AddressFormat.DEC,
            AddressFormat.HEX
        };

        /// <summary>
        /// Gets or sets the address format input value.
        /// </summary>
        public AddressFormat AddressFormatInput
        {
            // Setting the value goes through ChangeAddressFormat, so a binding write both persists
            // the format and reformats the nodes.
            get => CurrentAddressFormat;
            set => ChangeAddressFormat(value);
        }

        /// <summary>
        /// Gets the hierarchical tree data grid source for displaying the register map.
        /// </summary>
        public virtual HierarchicalTreeDataGridSource<RegisterTreeNode> TreeSource
        {
            get
            {
                if (_treeSource is null)
                {
                    // VerifyAccess throws when the first read happens off the UI thread. Later
                    // reads return the cached source with no thread check.
                    Dispatcher.UIThread.VerifyAccess();
                    _treeSource = _columnFactory.CreateTreeSource(Nodes, this);
                }
                return _treeSource;
            }
        }

        /// <summary>
        /// Re-sorts the tree data grid if any column currently has a sort direction applied.
        /// </summary>
        private void ResortTreeSource()
        {
            if (_treeSource is null)
                return;

            // Find the first column with an active sort direction and re-apply it
            foreach (var column in _treeSource.Columns)
            {
                // Only the first column with a sort direction is re-applied; the break stops at
                // it.
                if (column.SortDirection.HasValue)
                {
                    ((ITreeDataGridSource)_treeSource).SortBy(column, column.SortDirection.Value);
                    break;
                }
            }
        }

        /// <summary>
        /// Loads tag items into the collection and updates the tree display.
        /// </summary>
        /// <param name="tagList">List of tag items to load.</param>
        public virtual void LoadFromTags(List<Tag> tagList, int startAddress, int maxRegisters)
        {
            // The register count is capped both by the top of the 16-bit address space and by
            // maxRegisters. With startAddress 65000 and maxRegisters 1000, 65535 - 65000 + 1 = 536
            // wins; with startAddress 0 it is min(65536, 1000) = 1000.
            _maxRegisters = maxRegisters;
            var totalRegisters = (ValidationService.MaxModbusRegistryAddress - startAddress) + 1;
            totalRegisters = Math.Min(totalRegisters, _maxRegisters);
            _endAddress = startAddress + totalRegisters;

            // ToDictionary throws on a duplicate key, so BuildMap must return at most one node per
            // AddressInt.
            var updateDictionary = _tagMapBuilder.BuildMap(tagList, totalRegisters, startAddress).ToDictionary(n => n.AddressInt, n => n);

            // Save expansion state before any modifications
            var expandedAddresses = GetExpandedAddresses();

            // Update existing nodes if tag changed, or mark for removal
            var nodesToRemove = new List<RegisterTreeNode>();

            // Merges by address. An existing node whose address is in the new map is kept as the
            // same object and updated in place only if its Tag differs. An existing node whose
            // address is missing is detached and removed. Whatever is left in updateDictionary
            // afterwards is new. Expansion was captured just above, before any of this.
            foreach (var existingNode in Nodes.ToList())
            {
                if (updateDictionary.TryGetValue(existingNode.AddressInt, out var node))
                {
                    // The node is unsubscribed before its Tag changes and resubscribed after, so
                    // each handler stays attached exactly once rather than stacking on every
                    // reload.
                    if (!AreNodesEqual(existingNode, node))
                    {
                        // LSS Integration: Unsubscribe from old events before updating tag
                        UnsubscribeFromNode(existingNode);

                        // Update tag and size in-place (preserves IsExpanded and other UI state)
                        node.IsExpanded = existingNode.IsExpanded;
                        // When the existing row is expanded with children, CopyChildrenState
                        // copies those bits' Tag and RegisterSize onto the freshly built node's
                        // bits with the same BitIndex.
                        if (existingNode.IsExpanded && existingNode.Children.Any())
                        {
                            CopyChildrenState(existingNode, node);
                        }

                        // Only Tag and RegisterSize are moved onto the existing object, so the row
                        // instance the grid already shows, and its UI state, stays in place.
                        existingNode.Tag = node.Tag;
                        existingNode.RegisterSize = node.RegisterSize;
                        existingNode.SetAddressFormatter(CurrentAddressFormat);

                        // Drop bit children when the new tag no longer uses a bitmask; the row is
                        // still unsubscribed, so the load reports no bitmask change
                        if (existingNode.Tag?.UsingBitmask != true && existingNode.Children.Any())
                        {
                            RemoveBitmaskFromNode(existingNode, false);
                        }

                        // LSS Integration: Subscribe to new events after tag update
                        SubscribeToNode(existingNode);

                        // Recreate bit children if node has bitmask enabled
                        if (existingNode.Tag?.UsingBitmask == true && !existingNode.Children.Any())
                        {
                            // Bits are rebuilt only when the new tag uses a bitmask and the row
                            // has none yet. Passing false means notify is off during a load,
                            // unlike the user toggle in UseBitmask.
                            AddBitmaskToNode(existingNode, false);
                        }
                    }
                    // Removing matched addresses leaves updateDictionary holding only addresses
                    // that are new to the map.
                    updateDictionary.Remove(existingNode.AddressInt);
                }
                else
                {
                    UnsubscribeFromNode(existingNode);
                    // Collected and removed in one RemoveRange call after the loop rather than one
                    // at a time.
                    nodesToRemove.Add(existingNode);
                }
            }

            // Remove obsolete nodes
            Nodes.RemoveRange(nodesToRemove);

            // Add new nodes
            foreach (var newNode in updateDictionary.Values)
            {
                // New nodes get the current format, subscriptions and any bit children before they
                // join Nodes.
                newNode.SetAddressFormatter(CurrentAddressFormat);

                // LSS Integration: Subscribe to events for all new nodes
                SubscribeToNode(newNode);

                // Recreate bit children if new node has bitmask enabled
                if (newNode.Tag?.UsingBitmask == true)
                {
                    AddBitmaskToNode(newNode, false);
                }
            }

            // Rebuilding the whole collection ordered by AddressInt keeps Nodes ascending.
            // ExtendMapAsync relies on this when it takes the last node as the highest address.
            Nodes.ReplaceRange(Nodes.Concat(updateDictionary.Values).OrderBy(x => x.AddressInt));

            // Restore expansion state after sorting
            RestoreExpansionState(expandedAddresses);
        }

        /// <summary>
        /// Calls UpdateDiagnostic on each node one after another on a thread-pool task over a
        /// snapshot of Nodes. This method itself returns at once without awaiting that work.
        /// </summary>
        public void UpdateDiagnosticAfterLoad()
        {
            // Populate Diagnostic column for all loaded nodes to initialize bit children
            var snapshot = Nodes.ToList();
            _ = Task.Run(() => TryCatchAsync(async () =>
            {
                foreach (var node in snapshot)
                {
                    await node.UpdateDiagnostic();
                }
            }));
        }

        /// <summary>
        /// Compares two RegisterTreeNode instances to determine if they represent the same tag configuration.
        /// </summary>
        /// <param name="existing">The existing node.</param>
        /// <param name="newNode">The new node to compare.</param>
        /// <returns>True if the nodes are considered equal, false otherwise.</returns>
        protected bool AreNodesEqual(RegisterTreeNode existing, RegisterTreeNode newNode)
        {
            // If both are null
            if (existing.Tag == null && newNode.Tag == null)
                return true;

            // If one is null and other is not
            if (existing.Tag == null || newNode.Tag == null)
                return false;

            // Compare tags directly
            return existing.Tag.Equals(newNode.Tag);
        }

        /// <summary>
        /// Copies Tag and RegisterSize from bit children of source node to matching children of target node.
        /// </summary>
        /// <param name="from">Source node with populated children.</param>
        /// <param name="to">Target node to receive children state.</param>
        protected void CopyChildrenState(RegisterTreeNode from, RegisterTreeNode to)
        {
            // Bits are matched by BitIndex; a source bit with no counterpart in the target is
            // skipped, and target bits with no source keep their own state.
            foreach (var child in from.Children)
            {
                var matchingChild = to.Children.FirstOrDefault(c => c.BitIndex == child.BitIndex);
                if (matchingChild is not null)
                {
                    matchingChild.Tag = child.Tag;
                    matchingChild.RegisterSize = child.RegisterSize;
                }
            }
        }

        /// <summary>
        /// Finds the insertion index for a new node based on its address.
        /// </summary>
        /// <param name="nodes">The collection of nodes.</param>
        /// <param name="address">The address to find insertion point for.</param>
        /// <returns>The index where the node should be inserted.</returns>
        protected int FindInsertionIndex(Collection<RegisterTreeNode> nodes, int address)
        {
            // Lower-bound binary search that returns the first index whose AddressInt is at least
            // address, so nodes must be sorted ascending. For addresses [0,1,5,6]: address 5 goes
            // mid 2 (5 is not below 5, so right=2), then mid 1 (1<5, so left=2), giving 2; address
            // 7 gives 4, the end.
            int left = 0;
            int right = nodes.Count;

            /*
            binary search nodes for address
            */
            while (left < right)
            {
                // Writing mid as left + (right - left) / 2 keeps the sum from overflowing int.
                int mid = left + (right - left) / 2;
                if (nodes[mid].AddressInt < address)
                    left = mid + 1;
                else
                    right = mid;
            }

            return left;
        }

        /// <summary>
        /// Gets the list of addresses that are currently expanded.
        /// </summary>
        /// <returns>A list of expanded node addresses.</returns>
        protected List<int> GetExpandedAddresses()
        {
            // Only top-level rows are recorded, by address rather than by object, so the state can
            // be matched again after nodes are added, removed or reordered.
            return [.. Nodes.Where(n => n.IsExpanded).Select(n => n.AddressInt)];
        }

        /// <summary>
        /// Restores the expansion state for nodes that were previously expanded.
        /// </summary>
        /// <param name="expandedAddresses">List of previously expanded addresses.</param>
        protected void RestoreExpansionState(List<int> expandedAddresses)
        {
            // Empty input returns early, before building the set.
            if (!expandedAddresses.Any())
                return;

            var expandedSet = new HashSet<int>(expandedAddresses);

            foreach (var node in Nodes)
            {
                // A remembered address is re-expanded only if its node is still expandable, so a
                // row that lost its bits stays collapsed.
                if (expandedSet.Contains(node.AddressInt) && node.IsExpandable)
                {
                    node.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Extends the register map by adding up to 500 additional empty nodes sequentially.
        /// </summary>
        public virtual async Task ExtendMapAsync()
        {
            // The append runs on the UI thread, and the returned task completes when it
            // finishes.
            await Dispatcher.UIThread.InvokeAsync(AppendEmptyNodes);

            void AppendEmptyNodes()
            {
                // Always extend from the highest existing address
                int nextAddress = Nodes.LastOrDefault()?.AddressInt + 1 ?? 0;

                // Start after the end address used by the last tag
                var lastTagNode = Nodes.LastOrDefault(x => x?.Tag is not null);
                // nextAddress starts one past the last row, or 0 when Nodes is empty because the
                // null from LastOrDefault carries through + 1 to the ?? 0. If the last tagged
                // row's tag reaches further, its maximum used end address wins. For example, with
                // a last row at 99 it starts at 100.
                if (lastTagNode is not null)
                {
                    nextAddress = Math.Max(nextAddress, _tagService.GetMaximumUsedEndAddress(lastTagNode.Tag));
                }

                // Calculate how much space is left and extend by up to 500
                const int maxExtendCount = 500;
                // For example, with an end address of 1000 and nextAddress 800, remainingSpace is
                // 200 and 200 nodes are added; with nextAddress 300 the cap of 500 applies instead.
                var remainingSpace = _endAddress - nextAddress;
                var extendCount = Math.Min(maxExtendCount, remainingSpace);

                // A full map, or one never loaded, gives zero or a negative count and adds
                // nothing.
                if (extendCount <= 0)
                    return;

                // Create new empty nodes
                List<RegisterTreeNode> newNodes = [];
                for (int i = 0; i < extendCount; i++)
                {
                    // Each empty row shares this view model's services and gets consecutive
                    // addresses starting at nextAddress.
                    var node = new RegisterTreeNode(_errorChannel, _tagService, _sessionStorage, _languageServer)
                    {
                        AddressInt = nextAddress + i
                    };
                    node.SetAddressFormatter(CurrentAddressFormat);
                    newNodes.Add(node);
                }

                // Subscribe to events and add all nodes at once
                List<RegisterTreeNode> processedNodes = [];
                foreach (var node in newNodes)
                {
                    SubscribeToNode(node);
                    processedNodes.Add(node);
                }

                // All rows join Nodes in a single AddRange after being formatted and subscribed.
                Nodes.AddRange(processedNodes);
            }
        }

        /// <summary>
        /// Command to toggle bitmask usage for the specified tag node.
        /// </summary>
        /// <param name="node">The tag node to update.</param>
        [RelayCommand]
        public async Task UseBitmask(RegisterTreeNode node)
        {
            // Acts as a toggle: a node with children loses its bits and a node without children
            // gains them. Nodes that cannot use a bitmask are ignored.
            if (!node.CanUseBitMask) return;

            if (node.Children.Any())
            {
                // Show confirmation dialog only if removing bits with active bitmask flags
                bool confirmed = true;
                // Confirmation is asked only when the tag has active bitmask flags; otherwise
                // confirmed stays true and the bits go straight away.
                if (node.Tag?.HasActiveBitmasks == true)
                {
                    // The dialog wording depends on whether this instance is the
                    // DeviceRegisterMapViewModel subclass.
                    var type = this is DeviceRegisterMapViewModel
                        ? BitmaskDialogType.ImportRegistersWithBitmaskFlags
                        : BitmaskDialogType.RemoveBitmask;
                    confirmed = await ShowConfirmationDialog(type);
                }
                if (confirmed)
                {
                    // Passing true updates the language-service registration for the removed bits,
                    // unlike the silent removal in DeleteSelectedTags.
                    RemoveBitmaskFromNode(node, true);
                }
            }
            else
            {
                AddBitmaskToNode(node, true);
            }
        }

        /// <summary>
        /// Adds bit mask expansion to a node.
        /// </summary>
        /// <param name="node">The node to add bitmask to.</param>
        protected void AddBitmaskToNode(RegisterTreeNode node, bool notify)
        {
            // Children are created first and then subscribed, so edits on each bit reach the
            // handlers that accept bit elements without a Tag.
            node.CreateBitChildren(notify);

            // Subscribe to events for the new bit children
            foreach (var child in node.Children)
            {
                SubscribeToNode(child);
            }
        }

        /// <summary>
        /// Removes bit mask expansion from a node.
        /// </summary>
        /// <param name="node">The node to remove bitmask from.</param>
        protected void RemoveBitmaskFromNode(RegisterTreeNode node, bool updateLssRegistration)
        {
            // Children are unsubscribed before RemoveBitChildren, while they are still reachable
            // through node.Children.
            foreach (var child in node.Children)
            {
                UnsubscribeFromNode(child);
            }

            node.RemoveBitChildren(updateLssRegistration);
        }

        /// <summary>
        /// The body runs inside TryCatchAsync from the base class, so failures are handled there
        /// rather than thrown to UseBitmask.
        /// </summary>
        protected async Task<bool> ShowConfirmationDialog(BitmaskDialogType type) => await TryCatchAsync(async () =>
        {
            var dialog = new BitmaskRemoveDialogView(type)
            {
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // Check if "don't ask again" was previously checked
            if (_sessionStorage.GetAsBool(Guid.Empty, type.ToString()))
                return true;

            // The remembered choice is stored under Guid.Empty and keyed by the dialog type name,
            // so it is shared by every component and not kept per instance. When set, the method
            // returns true without showing the dialog. The owner is the desktop main window, or
            // null without a classic desktop lifetime.
            var parent = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            var result = await dialog.ShowDialog<bool>(parent);

            // Store whether "don't ask again" was checked
            _sessionStorage.Store(Guid.Empty, type.ToString(), dialog.DontAskAgain);

            // DontAskAgain is stored whatever the result, so a later call with the same type
            // returns true without asking once the box has been checked.
            return result;
        });

        /// <summary>
        /// Deletes the currently selected tags from the register map.
        /// </summary>
        [RelayCommand]
        public void DeleteSelectedTags()
        {
            // Selected rows stay in the map; each loses its Tag and bit children, and the removed
            // tags are unregistered from the language service in one batch call.
            var selectedItems = GetSelectedItems();
            if (!selectedItems.Any())
                return;

            var deletedTags = new List<Tag>();

            // Unregister removed tags from LSS (use snapshot of items)
            foreach (var node in selectedItems.Where(n => n.Tag is not null))
            {
                // The tag is captured before Tag is nulled so it can still be collected for
                // unregistering.
                var tag = node.Tag!;
                node.Tag = null;
                node.RefreshEditableValues();
                // False skips per-node language-service updates, because UnregisterTagList below
                // covers the whole batch.
                node.RemoveBitChildren(false);

                if (tag is not null)
                    deletedTags.Add(tag);
            }

            _languageServer.UnregisterTagList(deletedTags);

            // Listeners receive the same list that was just unregistered.
            TagsRemoved?.Invoke(this, new TagsRemovedEventArgs(deletedTags, false));
            Selection?.Clear();
        }

        #region LSS Integration - Event Subscription Management

        /// <summary>
        /// Subscribes to field change events for a node.
        /// </summary>
        protected virtual void SubscribeToNode(RegisterTreeNode node)
        {
            // Eight events are wired here, and UnsubscribeFromNode must detach the same eight or
            // handlers keep references to nodes.
            node.VariableReadChanged += OnNodeVariableReadChanged;
            node.VariableWriteChanged += OnNodeVariableWriteChanged;
            node.CommentChanged += OnNodeCommentChanged;
            node.UsingBitmaskChanged += OnNodeUsingBitmaskChanged;
            node.BitmaskExpandedChanged += OnNodeBitmaskExpandedChanged;
            node.DiagnosticChanged += OnNodeDiagnosticChanged;
            node.OnDataTypeChanging += OnDataTypeChanging;
            node.DataTypeChanged += OnNodeDataTypeChanged;
        }

        /// <summary>
        /// Unsubscribes from all field change events for a node.
        /// </summary>
        protected virtual void UnsubscribeFromNode(RegisterTreeNode node)
        {
            // Mirrors SubscribeToNode one for one; detaching a handler that was never attached has
            // no effect, so calling this on any node is harmless.
            node.VariableReadChanged -= OnNodeVariableReadChanged;
            node.VariableWriteChanged -= OnNodeVariableWriteChanged;
            node.CommentChanged -= OnNodeCommentChanged;
            node.UsingBitmaskChanged -= OnNodeUsingBitmaskChanged;
            node.BitmaskExpandedChanged -= OnNodeBitmaskExpandedChanged;
            node.DiagnosticChanged -= OnNodeDiagnosticChanged;
            node.OnDataTypeChanging -= OnDataTypeChanging;
            node.DataTypeChanged -= OnNodeDataTypeChanged;
        }

        /// <summary>
        /// Unsubscribes from nodes.
        /// </summary>
        protected void UnsubscribeFromNodes()
        {
            // Walks top-level rows and one level of their bit children, which is the depth
            // AddBitmaskToNode subscribes.
            foreach (var node in Nodes)
            {
                UnsubscribeFromNode(node);
                foreach (var child in node.Children)
                {
                    UnsubscribeFromNode(child);
                }
            }
        }

        #endregion

        #region LSS Integration - Event Handlers

        /// <summary>
        /// Event raised when a tag needs to be updated via LSS.
        /// </summary>
        public event EventHandler<TagFieldChangedEventArgs>? TagUpdated;

        /// <summary>
        /// Event raised when tags are removed from the map (e.g., via Delete key).
        /// Used to unregister removed tags from LSS.
        /// </summary>
        public event EventHandler<TagsRemovedEventArgs>? TagsRemoved;

        /// <summary>
        /// Raised by OnNodeAddressLostFocus with this view model as sender and the node's arguments
        /// passed through.
        /// </summary>
        public event EventHandler<TagFieldChangedEventArgs>? AddressLostFocus;

        /// <summary>
        /// Forwards only when the node has a Tag, so empty address rows raise nothing.
        /// </summary>
        protected void OnNodeAddressLostFocus(object? sender, TagFieldChangedEventArgs e)
        {
            if (sender is RegisterTreeNode node && node.Tag is not null)
            {
                AddressLostFocus?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Handles read variable changes and forwards them via LSS.
        /// </summary>
        protected void OnNodeVariableReadChanged(object? sender, TagFieldChangedEventArgs e)
        {
            // Bit rows are forwarded even without a Tag of their own, as the write, comment and
            // diagnostic handlers also do. The sender becomes this view model while the node's
            // event arguments pass through unchanged.
            if (sender is RegisterTreeNode node && (node.Tag is not null || node.IsBitElement))
            {
                TagUpdated?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Handles write variable changes and forwards them via LSS.
        /// </summary>
        protected void OnNodeVariableWriteChanged(object? sender, TagFieldChangedEventArgs e)
        {
            if (sender is RegisterTreeNode node && (node.Tag is not null || node.IsBitElement))
            {
                TagUpdated?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Handles comment changes and forwards them via LSS.
        /// </summary>
        protected void OnNodeCommentChanged(object? sender, TagFieldChangedEventArgs e)
        {
            if (sender is RegisterTreeNode node && (node.Tag is not null || node.IsBitElement))
            {
                TagUpdated?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Handles bit mask usage changes and forwards them via LSS.
        /// </summary>
        protected void OnNodeUsingBitmaskChanged(object? sender, TagFieldChangedEventArgs e)
        {
            // Bitmask, address and expansion changes are forwarded only for nodes that have a Tag,
            // so bit rows without one are ignored.
            if (sender is RegisterTreeNode node && node.Tag is not null)
            {
                TagUpdated?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Handles address changes and forwards them via LSS.
        /// </summary>
        protected void OnAddressChanged(object? sender, TagFieldChangedEventArgs e)
        {
            if (sender is RegisterTreeNode node && node.Tag is not null)
            {
                TagUpdated?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Handles bitmask expansion changes and forwards them via LSS.
        /// </summary>
        protected void OnNodeBitmaskExpandedChanged(object? sender, TagFieldChangedEventArgs e)
        {
            if (sender is RegisterTreeNode node && node.Tag is not null)
            {
                TagUpdated?.Invoke(this, e);
            }
        }

        protected void OnNodeFunctionCodeChanged(object? sender, TagFieldChangedEventArgs e)
        {
            if (sender is RegisterTreeNode node && node.Tag is not null)
            {
                TagUpdated?.Invoke(this, e);
                // The active sort is re-applied after forwarding, so a row whose function code
                // changed moves to its sorted position.
                ResortTreeSource();
            }
        }

        protected void OnNodeDataTypeChanged(object? sender, TagFieldChangedEventArgs e)
        {
            if (sender is RegisterTreeNode node && node.Tag is not null)
            {
                TagUpdated?.Invoke(this, e);
                // As with the function code handler, the sort is re-applied so the changed row is
                // placed by the current sort column.
                ResortTreeSource();
            }
        }

        /// <summary>
        /// Answers the row's request through e.SetResult. The answer is false when the sender is not a
        /// row, the row has no tag, or the new type equals the displayed one ignoring case. For
        /// bitmask-capable rows with children and active bitmasks the user must confirm on the UI
        /// thread, and once allowed the bitmask is removed before the change proceeds. Being async
        /// void, the result is set only after the dialog returns.
        /// </summary>
        protected async void OnDataTypeChanging(object? sender, TagFieldChangedWithResultEventArgs e)
        {
            if (sender is not RegisterTreeNode node) { e.SetResult(false); return; }

            if (node.Tag == null) { e.SetResult(false); return; }
            if (node.DisplayDataType.Equals(e.NewValue, StringComparison.InvariantCultureIgnoreCase)) { e.SetResult(false); return; }

            var canProceed = true;

            if (node.CanUseBitMask)
            {
                if (node.Children.Any() && node.Tag?.HasActiveBitmasks == true)
                {
                    canProceed = await Dispatcher.UIThread.InvokeAsync(() =>
                        ShowConfirmationDialog(BitmaskDialogType.ChangeDataType));
                }

                if (canProceed)
                {
                    RemoveBitmaskFromNode(node, false);
                }
            }

            e.SetResult(canProceed);
        }

        protected void OnNodeDiagnosticChanged(object? sender, TagFieldChangedEventArgs e)
        {
            // Forwards for tagged rows and for bit rows, matching the read, write and comment
            // handlers.
            if (sender is RegisterTreeNode node && (node.Tag is not null || node.IsBitElement))
            {
                TagUpdated?.Invoke(this, e);
            }
        }

        #endregion
    }
}
