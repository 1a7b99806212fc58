/*
 * Builds the tree data grid sources of the register maps and the device lists.
 */
using Avalonia.Controls;
using Modbus.Application.Services.Interfaces;
using Modbus.Infrastructure.Presentation.ViewModels;

namespace Modbus.Infrastructure.Presentation.Factories.Interfaces
{
    internal interface ITreeDataGridColumnFactory
    {
        /// <summary>
        /// Register maps get a hierarchical source, whose rows can have child rows; the device
        /// lists below get flat sources with a single level of rows.
        /// </summary>
        HierarchicalTreeDataGridSource<RegisterTreeNode> CreateTreeSource(ObservableRangeCollection<RegisterTreeNode> nodes, object dataContext);

        /// <summary>
        /// Unlike CreateTreeSource, the master device lists also take the component id and session
        /// storage besides the nodes and data context.
        /// </summary>
        FlatTreeDataGridSource<DeviceTreeNode> CreateTreeSourceMasterTcp(ObservableRangeCollection<DeviceTreeNode> nodes,
            object dataContext, Guid componentId, ISessionStorageService sessionStorage);

        FlatTreeDataGridSource<DeviceTreeNode> CreateTreeSourceMasterSerial(ObservableRangeCollection<DeviceTreeNode> nodes,
            object dataContext, Guid componentId, ISessionStorageService sessionStorage);

        /// <summary>
        /// The TCP slave device's register map is hierarchical like CreateTreeSource, but it also
        /// needs the component id and session storage.
        /// </summary>
        HierarchicalTreeDataGridSource<RegisterTreeNode> CreateTcpSlaveDeviceTreeSource(
            ObservableRangeCollection<RegisterTreeNode> nodes, object dataContext, Guid componentId, ISessionStorageService sessionStorage);
    }
}
