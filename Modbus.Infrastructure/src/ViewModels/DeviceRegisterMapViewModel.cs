/*
 * Keeps the register-map tree of a TCP slave device in step with a tag list and with the
 * configurator import mode. LoadFromTags reconciles the existing Nodes against the tags. It
 * removes rows whose tag is gone, refreshes surviving rows, builds rows for new tags and appends
 * an empty row after the highest valid address. Rows placed in Nodes are wired to this view
 * model's handlers through SubscribeToNode, and OnClosing detaches them again. SetTagMapMode
 * pushes the import-mode flag down the whole tree, and OnDataTypeChanging vets a row's data-type
 * change, asking the user before bitmask children are dropped.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Styling;
using Avalonia.Threading;
using Modbus.Application.Common;
using Modbus.Application.Properties;
using Modbus.Application.Services.Interfaces;
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.Infrastructure.Presentation.Builders;
using Modbus.Domain.ValueObjects;
using EditorModule.MessageSystem;
using Modbus.Infrastructure.Presentation.Enums;
using Modbus.Infrastructure.Presentation.Events;
using Modbus.Infrastructure.Presentation.Factories.Interfaces;
using Modbus.Domain.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using EditorModule.Messages;
using Modbus.Infrastructure.Properties;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Concurrent;
namespace Modbus.Infrastructure.Presentation.ViewModels;

/// <summary>
/// ViewModel for managing TCP Slave device map (register map for TCP communication)
/// </summary>
internal class DeviceRegisterMapViewModel : RegisterMapViewModel
{
    /// <summary>
    /// Set only through SetTagMapMode; rows created later by LoadFromTags copy the value current at
    /// their creation.
    /// </summary>
    public bool IsImportedFromConfiguratorMode { get; private set; }
    public DeviceRegisterMapViewModel(
        ITagMapBuilder tagMapBuilder,
        ITagService tagService,
        ITreeDataGridColumnFactory columnFactory,
        ISessionStorageService sessionStorage,
        ILanguageServerService languageServer,
        IErrorChannel errorChannel,
        Guid componentId) : base(tagMapBuilder, tagService, columnFactory, sessionStorage, languageServer, errorChannel, componentId)
    {
    }
    /// <summary>
    /// Only the configurator mode counts as imported, and any other TagMapMode clears the flag.
    /// Calling again with the same mode returns early, so the tree is walked only on a real change.
    /// </summary>
    public void SetTagMapMode(TagMapMode tagMapMode)
    {
        var isImportedFromConfiguratorMode = tagMapMode == TagMapMode.ImportedFromConfigurator;

        if (IsImportedFromConfiguratorMode == isImportedFromConfiguratorMode)
            return;

        IsImportedFromConfiguratorMode = isImportedFromConfiguratorMode;

        foreach (var node in Nodes)
            ApplyTagMapMode(node);
    }
    public override HierarchicalTreeDataGridSource<RegisterTreeNode> TreeSource
    {
        get
        {
            if (_treeSource == null)
            {
                // The grid source is built once on first read and cached in _treeSource;
                // VerifyAccess throws if that first read happens off the UI thread.
                Dispatcher.UIThread.VerifyAccess();
                _treeSource = _columnFactory.CreateTcpSlaveDeviceTreeSource(Nodes, this, _componentId, _sessionStorage);
            }
            return _treeSource;
        }
    }
    public override void OnClosing()
    {
        // Detaches the handlers of every top-level row before the base class closes, so those rows
        // no longer call back into this view model.
        foreach (var node in Nodes)
        {
            UnsubscribeFromNode(node);
        }
        base.OnClosing();
    }
    public override void LoadFromTags(List<Tag> tagList, int startAddress, int maxRegisters)
    {
        // Holds the highest address among rows whose own and tag address are valid. It starts at
        // 0, so with no such row the empty row lands at address 1. Expansion is captured before
        // any row is removed or added.
        var lastAddressValue = 0;
        var expandedAddresses = GetExpandedAddresses();

        var tagSet = new HashSet<Tag>(tagList);
        var existingNodesByTag = new Dictionary<Tag, RegisterTreeNode>();
        var nodesToRemove = new List<RegisterTreeNode>();

        // Only collects removals while walking backwards. A row goes when it has no tag, which
        // includes an empty row from an earlier load, or when its tag is not in tagList; its
        // handlers are detached first. Matching uses Tag equality through the set and the
        // dictionary.
        for (var i = Nodes.Count - 1; i >= 0; i--)
        {
            var node = Nodes[i];
            if (node.Tag == null || !tagSet.Contains(node.Tag))
            {
                UnsubscribeFromNode(node);
                nodesToRemove.Add(node);
            }
            else
            {
                existingNodesByTag[node.Tag] = node;
                // Surviving rows take the tag's current name and recompute RegisterSize from its
                // data type.
                if (string.CompareOrdinal(node.AddressName, node.Tag.AddressName) != 0)
                {
                    node.AddressName = node.Tag.AddressName;
                }
                node.RegisterSize = _tagService.GetRegisterSize(node.Tag.DataType);
                
                if (node != null && node.IsAddressValid && node.IsTagAddressValid)
                {
                    lastAddressValue = Math.Max(lastAddressValue, node.AddressInt);
                }
            }
        }

        Nodes.RemoveRange(nodesToRemove);

        var nodesToAdd = new List<RegisterTreeNode>();

        // Tags without a surviving row get a new row in tagList order. Mode flag, address format
        // and handlers are set before the row is shown, and bitmask children are added when the
        // tag uses a bitmask.
        foreach (var tag in tagList)
        {
            if (!existingNodesByTag.ContainsKey(tag))
            {
                var newNode = new RegisterTreeNode(_errorChannel, _tagService, _sessionStorage, _languageServer)
                {
                    AddressName = tag.AddressName, Tag = tag, RegisterSize = _tagService.GetRegisterSize(tag.DataType)
                };
                ApplyTagMapMode(newNode);
                newNode.SetAddressFormatter(CurrentAddressFormat);
                SubscribeToNode(newNode);

                if (tag.UsingBitmask)
                {
                    AddBitmaskToNode(newNode, false);
                }

                if (tag.IsAddressValid && newNode.IsTagAddressValid)
                {
                    lastAddressValue = Math.Max(lastAddressValue, newNode.AddressInt);
                }

                nodesToAdd.Add(newNode);
            }
        }

        // In import mode the new rows are merged into the existing ones by address, and the whole
        // list is then ordered by AddressInt, e.g. existing 0 and 4 with new 2 give 0, 2, 4.
        // Otherwise new rows are appended after the existing ones.
        if (IsImportedFromConfiguratorMode)
        {
            var workingList = new Collection<RegisterTreeNode>();
            foreach (var node in Nodes)
                workingList.Add(node);

            foreach (var node in nodesToAdd.OrderBy(x => x.AddressInt).ToList())
            {
                // Format, handlers and bitmask children were set when the row was made above.
                int insertIndex = FindInsertionIndex(workingList, node.AddressInt);
                workingList.Insert(insertIndex, node);
            }

            Nodes.ReplaceRange(workingList.OrderBy(x => x.AddressInt));
        }
        else
        {
            Nodes.AddRange(nodesToAdd);
        }

        // Re-applies the expansion captured before the rows changed.
        RestoreExpansionState(expandedAddresses);

        // No further empty row is added when the last row already has no tag.
        if (Nodes.Any())
        {
            if (Nodes.LastOrDefault()?.Tag == null)
                return;
        }
        
        // The empty row sits one past the highest valid address, e.g. tags at 10 and 12 give a row
        // at 13.
        lastAddressValue++;
        var emptyNode = new RegisterTreeNode(_errorChannel, _tagService, _sessionStorage, _languageServer) { AddressInt = lastAddressValue };
        ApplyTagMapMode(emptyNode);
        Nodes.Add(emptyNode);
    }

    /// <summary>
    /// Vererbt den Importmodus-Status rekursiv an den Knoten und alle Kinder.
    /// </summary>
    private void ApplyTagMapMode(RegisterTreeNode node)
    {
        node.IsImportedFromConfiguratorMode = IsImportedFromConfiguratorMode;

        foreach (var child in node.Children)
        {
            ApplyTagMapMode(child);
        }
    }

    #region Event Handlers
    public override async Task ExtendMapAsync()
        => await Task.CompletedTask;
    #endregion

    #region Subscription/Unsubscription
    /// <summary>
    /// Every handler attached here is detached by UnsubscribeFromNode from the same list;
    /// LoadFromTags and OnClosing rely on that pairing to stop rows from calling back.
    /// </summary>
    protected override void SubscribeToNode(RegisterTreeNode node)
    {
        node.VariableReadChanged += this.OnNodeVariableReadChanged;
        node.VariableWriteChanged += this.OnNodeVariableWriteChanged;
        node.CommentChanged += this.OnNodeCommentChanged;
        node.UsingBitmaskChanged += this.OnNodeUsingBitmaskChanged;
        node.BitmaskExpandedChanged += this.OnNodeBitmaskExpandedChanged;
        node.AddressChanged += this.OnAddressChanged;
        node.FunctionChanged += this.OnNodeFunctionCodeChanged;
        node.DataTypeChanged += this.OnNodeDataTypeChanged;
        node.OnDataTypeChanging += OnDataTypeChanging;
        node.AddressLostFocus += OnNodeAddressLostFocus;
        node.DiagnosticChanged += OnNodeDiagnosticChanged;
    }
    protected override void UnsubscribeFromNode(RegisterTreeNode node)
    {
        node.VariableReadChanged -= this.OnNodeVariableReadChanged;
        node.VariableWriteChanged -= this.OnNodeVariableWriteChanged;
        node.CommentChanged -= this.OnNodeCommentChanged;
        node.UsingBitmaskChanged -= this.OnNodeUsingBitmaskChanged;
        node.BitmaskExpandedChanged -= this.OnNodeBitmaskExpandedChanged;
        node.AddressChanged -= this.OnAddressChanged;
        node.FunctionChanged -= this.OnNodeFunctionCodeChanged;
        node.DataTypeChanged -= this.OnNodeDataTypeChanged;
        node.OnDataTypeChanging -= OnDataTypeChanging;
        node.AddressLostFocus -= OnNodeAddressLostFocus;
        node.DiagnosticChanged -= OnNodeDiagnosticChanged;
    }
    #endregion
}
