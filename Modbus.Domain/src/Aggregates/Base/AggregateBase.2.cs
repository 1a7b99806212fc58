using Modbus.Domain.Properties;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;

namespace Modbus.Domain.Aggregates.Base
{
    /// <summary>
    /// Base class for aggregate components, providing common properties and methods
    /// for managing aggregates, such as file paths, unique identifiers, and comparison logic.
    /// </summary>
    internal abstract class AggregateBase : IAggregate, IDisposable
    {
        /// <summary>
        /// Unique id of this component.
        /// </summary>
        [DoNotCompare]
        public Guid ComponentUId { get; protected set; }

        /// <summary>
        /// Indicates if this object has a parent.
        /// When null, the object has no parent (top-level).
        /// When Guid.Empty, the object has no parent but is allowed to (determined when someone creates a child)
        /// When has a Guid, then it has a valid parent value.
        /// </summary>
        public Guid? ParentComponentUId { get; protected set; } = Guid.Empty;

        /// <summary>
        /// Indicates if this object has a child.
        /// When null, the object has no child (top-level).
        /// When Guid.Empty, the object has no child but is allowed to (determined when someone creates a child)
        /// When has a Guid, then it has a valid child value.
        /// </summary>
        public Guid? ChildComponentUId { get; protected set; } = Guid.Empty;

        /// <summary>
        /// A unique identifier that is generated based on UId of this object and the parent.
        /// This link is used to match items that are the same from application run to run.
        /// Runtime and project files can then match the same items via this link.
        /// </summary>
        [DoNotCompare]
        public Guid Link { get; set; } = Guid.Empty;

        /// <summary>
        /// Generates a deterministic Guid from the last segment of the component path and the default file name.
        /// </summary>
        /// <returns>A unique Guid.</returns>
        public Guid GenerateLink()
        {
            // Only the last folder of the path is used, so two components whose paths share that
            // folder name and instance name get the same Link.
            string parentStoredValue = ComponentPath.Split(Path.DirectorySeparatorChar)
                                        .LastOrDefault() ?? string.Empty;
            string itemStoredValue = Path.GetFileName(GetDefaultFilePath());

            // An empty path, or a trailing separator that leaves an empty last segment, yields
            // Guid.Empty rather than a hash.
            if (string.IsNullOrEmpty(parentStoredValue) ||
                string.IsNullOrEmpty(itemStoredValue))
            {
                return Guid.Empty;
            }

            // Path.Combine uses the platform separator, so the same component hashes differently
            // on systems with different separators.
            string link = Path.Combine(parentStoredValue, itemStoredValue);
            using var sha1 = SHA1.Create();
            // SHA1 yields 20 bytes; only the first 16 are kept for the Guid.
            byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(link));
            byte[] guidBytes = new byte[16];
            Array.Copy(hash, guidBytes, 16);

            // Set the version to 5 and the variant
            guidBytes[6] = (byte)((guidBytes[6] & 0x0F) | 0x50); // Version 5
            // The top two bits of byte 8 become 10 (RFC 4122 variant), e.g. 0xFF becomes 0xBF.
            guidBytes[8] = (byte)((guidBytes[8] & 0x3F) | 0x80); // Variant

            // The Guid byte-array constructor reads the first fields little-endian, so the hex
            // text is not simply the hash bytes in order.
            return new Guid(guidBytes);
        }


        /// <summary>
        /// Represents the type of controller associated with this aggregate.
        /// </summary>
        [DoNotCompare]
        public Type ControllerType { get; init; } = typeof(object);

        /// <summary>
        /// The name of the component used in the UI.
        /// </summary>
        [DoNotCompare]
        public string InstanceName { get; protected set; } = string.Empty;
        /// <summary>
        /// The path of the component.  Used by the storage handler to store the component.
        /// </summary>
        [DoNotCompare]
        public string ComponentPath { get; protected set; } = string.Empty;

        protected AggregateBase() { }
        /// <summary>
        /// Name is set before path, and each setter recomputes Link; the final Link reflects both
        /// because the path setter runs last.
        /// </summary>
        protected AggregateBase(Guid componentUId, string instanceName, string componentPath, Type controllerType)
        {
            ControllerType = controllerType;
            // Throws for a null or blank name, so a half-built instance never escapes this
            // constructor.
            SetInstanceName(instanceName);
            SetComponentPath(componentPath);
            SetComponentUID(componentUId);
        }

        /// <summary>
        /// Returns an immutable array containing the default file path.
        /// </summary>
        /// <returns>An immutable array containing the default file path.</returns>
        public virtual ImmutableArray<string> GetFilePath()
        {
            // Derived aggregates can override this to return more than one path; the base returns
            // exactly one.
            return [GetDefaultFilePath()];
        }

        /// <summary>
        /// Gets the default file path for the aggregate based on the component information.
        /// </summary>
        /// <returns>The default file path.</returns>
        public virtual string GetDefaultFilePath()
        {
            // Example: instance "Dev1" under path "Proj/Uart" gives "Proj/Uart/Dev1.json" on a
            // forward-slash platform.
            string addonPath = InstanceName + ".json";
            return Path.Combine(ComponentPath, addonPath);
        }

        /// <summary>
        /// Sets the component name.
        /// </summary>
        /// <param name="name">The name to set.</param>
        /// <exception cref="ArgumentException">Thrown when the provided name is null or white space.</exception>
        public void SetInstanceName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException(ExceptionMessages.InstanceNameCannotBeEmpty, nameof(name));
            }
            InstanceName = name;
            // Link depends on the instance name through the file name, so it must be refreshed on
            // every rename.
            UpdateLink();
        }

        /// <summary>
        /// Updates the Link property to a new unique GUID by combining the parent component's stored value
        /// and the current item's stored value, then generating a SHA1 hash and transforming it into a GUID.
        /// </summary>
        public void UpdateLink()
        {
            Link = GenerateLink();
        }

        /// <summary>
        /// Sets the component Uniqueid Guid.
        /// </summary>
        /// <param name="componentUId">The Guid to set.</param>
        public void SetComponentUID(Guid componentUId)
        {
            ComponentUId = componentUId;
        }
        /// <summary>
        /// Sets the parent component UId.
        /// </summary>
        /// <param name="id">The parent component UId to set.</param>
        public void SetParentComponentUId(Guid? id)
        {
            ParentComponentUId = id;
        }
        /// <summary>
        /// Sets the child component UId.
        /// </summary>
        /// <param name="id">The child component UId to set.</param>
        public void SetChildComponentUId(Guid? id)
        {
            ChildComponentUId = id;
        }


        /// <summary>
        /// Sets the component path.
        /// </summary>
        /// <param name="path">The path to set.</param>
        public void SetComponentPath(string path)
        {
            ComponentPath = path;
            // No validation is done on the path; an empty path leaves Link as Guid.Empty.
            UpdateLink();
        }

        /// <summary>
        /// Abstract method to retrieve a snapshot of the aggregate.
        /// </summary>
        /// <returns>A snapshot of the aggregate.</returns>
        public abstract IAggregate GetSnapshot();

        /// <summary>
        /// Compares this aggregate with another to determine if they have equal values.
        /// </summary>
        /// <param name="other">The other IAggregate object to compare against.</param>
        /// <returns>True if the current instance has the same values as another instance; otherwise, false.</returns>
        public virtual bool CompareWith(IAggregate other)
        {
            // Properties are read through TypeDescriptor, so only public properties take part;
            // protected Tags are not seen here.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this);
            PropertyDescriptorCollection otherProperties = TypeDescriptor.GetProperties(other);
            foreach (PropertyDescriptor property in properties)
            {
                // Properties present on this object but missing on the other are skipped, so
                // comparing different types can still return true.
                PropertyDescriptor otherProperty = otherProperties[property.Name];
                if (otherProperty != null)
                {
                    // The attribute is read from the other object's descriptor, so which side's
                    // type marks a property as excluded matters.
                    if ((DoNotCompareAttribute)otherProperty.Attributes[typeof(DoNotCompareAttribute)] == null)
                    {
                        object? propertyValue = property.GetValue(this);
                        object? otherPropertyValue = otherProperty.GetValue(other);

                        if (propertyValue != null && otherPropertyValue != null)
                        {
                            // Values are compared by their ToString text under the current
                            // culture, so results for numbers or floats can vary with culture.
                            string propertyString = propertyValue.ToString();
                            string otherPropertyString = otherPropertyValue.ToString();

                            if (string.Compare(propertyString, otherPropertyString,
                                StringComparison.CurrentCulture) != 0)
                            {
                                return false;
                            }
                        }
                        else if (propertyValue == null && otherPropertyValue != null)
                        {
                            // Null and an empty-string value are treated as equal.
                            if (!string.IsNullOrEmpty(otherPropertyValue.ToString()))
                            {
                                return false;
                            }
                        }
                        else if ((propertyValue != null) && (!string.IsNullOrEmpty(propertyValue.ToString())))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public virtual void Dispose()
        {
        }

    }

    /// <summary>
    /// Represents an attribute that indicates a property should not be included when
    /// performing a comparison operation.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DoNotCompareAttribute : Attribute
    {
        public DoNotCompareAttribute() { }
    }
}
