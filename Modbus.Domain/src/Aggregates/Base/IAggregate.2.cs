using System.Collections.Immutable;

namespace Modbus.Domain.Aggregates.Base
{
    /// <summary>
    /// Defines a contract for aggregates within a system, providing unique identification,
    /// comparison functionality, and retrieval capabilities. Aggregates implementing this interface represent
    /// logical building groups for devices that facilitate address mapping. Exmaples: Uart, TCP, etc.
    /// </summary>
    internal interface IAggregate
    {

        /// <summary>
        /// Unique id of this component.
        /// </summary>
        Guid ComponentUId { get;}

        /// <summary>
        /// Unique id based on UId of this object and the parent. Used to match items that are the same from application run to run.
        /// </summary>
        [DoNotCompare]
        Guid Link { get; set; }

        /// <summary>
        /// Indicates if this object has a parent.
        /// </summary>
        Guid? ParentComponentUId { get;}

        /// <summary>
        /// Indicates if this object has a child.
        /// </summary>
        Guid? ChildComponentUId { get;}

        /// <summary>
        /// Represents the controller type associated with this aggregate.
        /// Mostly used for devices, but also used to indentify what controller type is required for this element.
        /// </summary>
        Type ControllerType { get; }

        /// <summary>
        /// Name of instance.
        /// </summary>
        string InstanceName { get; }

        /// <summary>
        /// The full path of this component, as it relates to its hierarchy.
        /// Used in the file pathing.
        /// </summary>
        string ComponentPath { get; }

        /// <summary>
        /// Returns the file paths for the aggregate.
        /// </summary>
        /// <returns>List of strings representing the file paths.</returns>
        ImmutableArray<string> GetFilePath();

        /// <summary>
        /// Gets the default file path for the aggregate.
        /// </summary>
        /// <returns>A string representing the default file path.</returns>
        string GetDefaultFilePath();

        /// <summary>
        /// Retrieves a snapshot of the aggregate.
        /// </summary>
        /// <returns>An IAggregate object representing the snapshot.</returns>
        IAggregate GetSnapshot();
        
        /// <summary>
        /// Compares this IAggregate object with another for equality of values.
        /// </summary>
        /// <param name="other">The other IAggregate object to compare with.</param>
        /// <returns>True if both objects contain the same values; otherwise, false.</returns>
        bool CompareWith(IAggregate other);

        /// <summary>
        /// Sets the instance name of the object.
        /// </summary>
        /// <param name="name">The name to set.</param>
        void SetInstanceName(string name);

        /// <summary>
        /// Sets the Uniqie id of the object.
        /// </summary>
        void SetComponentUID(Guid componentUId);

        /// <summary>
        /// Sets the parent component UId.
        /// </summary>
        /// <param name="id">The parent component UId to set.</param>
        void SetParentComponentUId(Guid? id);


        /// <summary>
        /// Sets the child component UId.
        /// </summary>
        /// <param name="id">The child component UId to set.</param>
        void SetChildComponentUId(Guid? id);

        /// <summary>
        /// Sets the component path.
        /// </summary>
        /// <param name="path">The path to set.</param>
        void SetComponentPath(string path);
    }
}
