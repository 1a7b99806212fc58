/*
 * Contract for every configuration component, covering its identity Guid, its path-derived Link,
 * its parent and child ids, the file paths it saves to, snapshots, and comparison by content. The
 * names and path feed the file paths and Link, so changing either through its setter is expected
 * to keep them consistent. The child id list may be null when the component has no children.
 */
using Modbus.Domain.Aggregates.Base;
using System.Collections.Immutable;

namespace Modbus.Domain.Aggregates.Base
{
    internal interface IAggregate
    {
        Guid ComponentUId { get; }

        /// <summary>
        /// The attribute here is not read by CompareWith, which inspects the implementing class's
        /// properties.
        /// </summary>
        [DoNotCompare]
        Guid Link { get; set; }

        Guid? ParentComponentUId { get; }
        /// <summary>
        /// This list can be null when the component has no children, so callers should check before
        /// enumerating it.
        /// </summary>
        List<Guid> ChildComponentUIdList { get; }

        Type ControllerType { get; }

        string InstanceName { get; }
        string ComponentPath { get; }

        /// <summary>
        /// Returns every file the component saves to, with the default JSON path first.
        /// </summary>
        ImmutableArray<string> GetFilePath();
        string GetDefaultFilePath();

        /// <summary>
        /// Gets the snapshot of the aggregate.
        /// </summary>
        /// <returns></returns>
        IAggregate GetSnapshot();
        /// <summary>
        /// Compares both IAggregates.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        bool CompareWith(IAggregate other);
        /// <summary>
        /// Sets the instance Name.
        /// </summary>
        /// <param name="name"></param>
        void SetInstanceName(string name);
        /// <summary>
        /// Sets the Component UId.
        /// </summary>
        /// <param name="componentUId"></param>
        void SetComponentUId(Guid componentUId);
        /// <summary>
        /// Sets the Parent Component UId.
        /// </summary>
        /// <param name="id"></param>
        void SetParentComponentUId(Guid? id);
        /// <summary>
        /// Adds a Child component UId in the list of UIds.
        /// </summary>
        /// <param name="id"></param>
        void AddChildComponentUId(Guid id);
        /// <summary>
        /// Checks Is the id exists in UIdList.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        bool CheckChildComponentUId(Guid id);
        /// <summary>
        /// Removes the Child component UId from the List of UIds.
        /// </summary>
        /// <param name="id"></param>
        void RemoveChildComponentUId(Guid id);
        /// <summary>
        /// Adds List of Child component UIds.
        /// </summary>
        /// <param name="idList"></param>
        void AddChildComponentUId(List<Guid> idList);
        /// <summary>
        /// Sets the Path to this component.
        /// </summary>
        /// <param name="path"></param>
        void SetComponentPath(string path);
    }
}
