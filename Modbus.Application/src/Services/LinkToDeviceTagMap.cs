/*
 * Holds a device's tag descriptions as plain strings and converts them on demand into typed
 * values. A caller fills Parameters with TagInfo entries, each carrying a type name, access-rights
 * text and an address description. GetAddress, GetAccessRights and GetDataType then turn those
 * strings into an int address, an access enum or a type enum. Failure values (-1, null, Unknown)
 * are returned instead of exceptions, so callers must check for them.
 */
namespace Modbus.Application.Services;

/// <summary>
/// Represents a mapping of a device tag extracted from a LinkToDevice XML configuration.
/// </summary>
internal class LinkToDeviceTagMap
{
    /// <summary>
    /// Gets or sets the list of extracted tag parameters.
    /// </summary>
    public List<TagInfo> Parameters { get; set; } = [];

    /// <summary>
    /// Represents the Modbus-specific configuration memory details for a tag.
    /// </summary>
    public class ModbusDesc
    {
        /// <summary>
        /// Gets or sets the register/coil address.
        /// </summary>
        public string Addr { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the size of the register block in bytes.
        /// </summary>
        public int SizeBytes { get; set; }
    }

    /// <summary>
    /// Represents comprehensive parsed parameter metadata for a device tag.
    /// </summary>
    public class TagInfo
    {
        /// <summary>
        /// Gets or sets the optional flag value.
        /// </summary>
        public bool? Optional { get; set; }

        /// <summary>
        /// Gets a value indicating whether the tag is optional (defaults to false).
        /// </summary>
        public bool IsOptional => Optional.GetValueOrDefault();

        /// <summary>
        /// Gets or sets the variable data type name (e.g., "FLOAT", "SIGNED").
        /// </summary>
        public string Type { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the tag symbol name.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the access rights string (e.g., "READ_ONLY_ACCESS", "READ_WRITE_ACCESS").
        /// </summary>
        public string AccessRights { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Modbus memory mapping description details.
        /// </summary>
        public ModbusDesc ModbusDesc { get; set; } = new();

        /// <summary>
        /// Gets the resolved numeric Modbus register address.
        /// </summary>
        /// <returns>The parsed address, or -1 if parsing fails.</returns>
        public int GetAddress()
        {
            // Any text that ParseAddress rejects becomes -1, so callers must check for -1 before
            // using the result as an address.
            if (!ValidationService.ParseAddress(ModbusDesc.Addr, out int addr))
            {
                return -1;
            }

            return addr;
        }

        /// <summary>
        /// Translates the access rights string into a nullable enumeration mode.
        /// </summary>
        /// <returns>The access mode type, or <see langword="null"/> if invalid.</returns>
        public Domain.Enums.AccessType? GetAccessRights()
        {
            // Matching is exact and case-sensitive: "read_only_access", or the same text with
            // extra spaces, gives null.
            return AccessRights switch
            {
                "WRITE_ONLY_ACCESS" => Domain.Enums.AccessType.Write,
                "READ_ONLY_ACCESS" => Domain.Enums.AccessType.Read,
                "READ_WRITE_ACCESS" => Domain.Enums.AccessType.ReadWrite,
                _ => null,
            };
        }

        /// <summary>
        /// Resolves the data variable type string to its matching internal type enumeration.
        /// </summary>
        /// <returns>The matched type enum value.</returns>
        public TypeEnum GetDataType()
        {
            // Any text not listed here, including a name in a different case, gives Unknown
            // instead of an exception.
            return Type switch
            {
                "FLOAT" => TypeEnum.Float,
                "FLOAT_FIXED_POINT" => TypeEnum.FloatFixed,
                "UNSIGNED" => TypeEnum.Unsigned,
                "SIGNED" => TypeEnum.Signed,
                "ENUM" => TypeEnum.Enum,
                "DATE_TIME" => TypeEnum.DateTime,
                "TIME" => TypeEnum.Time,
                "STRING" => TypeEnum.String,
                "STREAM" => TypeEnum.Stream,
                "IPADDR" => TypeEnum.IpAddr,
                "BOOL" => TypeEnum.Bool,
                _ => TypeEnum.Unknown,
            };
        }

        /// <summary>
        /// Formats a detailed string summary of the parsed tag metadata.
        /// </summary>
        /// <returns>A formatted string.</returns>
        public override string ToString()
        {
            // For example, a tag named Speed might print as
            // "Name=Speed,Type=FLOAT,Access=READ_ONLY_ACCESS,Addr=100,Size=4".
            return $"Name={Name},Type={Type},Access={AccessRights},Addr={ModbusDesc.Addr},Size={ModbusDesc.SizeBytes}";
        }
    }

    /// <summary>
    /// Defines supported parsed variable data types.
    /// </summary>
    public enum TypeEnum
    {
        /// <summary>
        /// The members take the implicit values 0 to 11 in this order, so inserting a member shifts
        /// the number of every member after it, Unknown included.
        /// </summary>
        Float,
        FloatFixed,
        Unsigned,
        Signed,
        Enum,
        DateTime,
        Time,
        String,
        Stream,
        IpAddr,
        Bool,
        Unknown,
    }
}
