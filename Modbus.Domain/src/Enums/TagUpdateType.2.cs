namespace Modbus.Domain.Enums
{
    /// <summary>
    /// Represents the different types of tag updates.
    /// </summary>
    internal enum TagUpdateType
    {
        /// <summary>
        /// First member, so a default TagUpdateType is Comment.
        /// </summary>
        Comment,

        /// <summary>
        /// Represents a normal variable read operation.
        /// </summary>
        VariableRead,

        /// <summary>
        /// Represents a variable write operation.
        /// </summary>
        VariableWrite,

        /// <summary>
        /// Updates the tag to use a bitmask.
        /// </summary>
        UsingBitmask,

        /// <summary>
        /// Updates the tag with a bitmask expansion. This is used when editing a modbus text file.
        /// </summary>
        BitmaskExpanded,

        /// <summary>
        /// Represents a delete operation.
        /// </summary>
        Delete,

        /// <summary>
        /// Represents a function code operation.
        /// </summary>
        FunctionCode,

        /// <summary>
        /// The tag's register address was changed.
        /// </summary>
        Address,

        DataType,

        /// <summary>
        /// Marks a tag still being added.
        /// </summary>
        IsBeingAdded
    }
}
