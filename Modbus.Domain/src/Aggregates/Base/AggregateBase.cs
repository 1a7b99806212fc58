/*
 * Base for every configuration component. It keeps the component's identity (Guid, instance name
 * and folder path), its parent and child ids, and a Link Guid derived from that identity. Setting
 * the name or the path recomputes Link, so Link always reflects the most recent of the two.
 * CompareWith reads the public properties through TypeDescriptor and compares their ToString text,
 * skipping any property marked DoNotCompare.
 */
using Modbus.Domain.Properties;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;

namespace Modbus.Domain.Aggregates.Base
{
    internal abstract class AggregateBase : IAggregate, IDisposable
    {
        /// <summary>
        /// Marked DoNotCompare, so two aggregates with different identities can still compare equal
        /// in CompareWith.
        /// </summary>
        [DoNotCompare]
        public Guid ComponentUId { get; protected set; }

        [DoNotCompare]
        public Guid Link { get; set; }
        
        /// <summary>
        /// This list is null until the first child is added, and it becomes null again when the
        /// last child is removed or a null list is passed in, so callers must check for null.
        /// </summary>
        public List<Guid> ChildComponentUIdList { get; protected set; } = null!;

        public Guid GenerateLink()
        {
            // Only the last folder segment is used, so components with the same folder name and
            // instance name under different parents get the same Link, and a path ending in a
            // separator yields an empty segment and Guid.Empty.
            string? folderName = ComponentPath.Split(Path.DirectorySeparatorChar).LastOrDefault();
            string fileName = Path.GetFileName(GetDefaultFilePath());
            if (string.IsNullOrEmpty(folderName) || string.IsNullOrEmpty(fileName))
                return Guid.Empty;
            string combinedString = Path.Combine(folderName, fileName);

            // The SHA-1 hash of the UTF-8 text is deterministic, so the same folder and file name
            // always give the same Link across runs.
            using var sha1 = SHA1.Create();
            byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(combinedString));
            byte[] guidBytes = new byte[16];
            Array.Copy(hash, guidBytes, 16);
            // Byte 6 keeps its low nibble and gets high nibble 5, so 0xAB becomes 0x5B; byte 8
            // keeps its low six bits and gets top bits 10, so 0xFF becomes 0xBF.
            guidBytes[6] = (byte)((guidBytes[6] & 0x0F) | 0x50);
            guidBytes[8] = (byte)((guidBytes[8] & 0x3F) | 0x80);
            return new Guid(guidBytes);
        }

        /// <summary>
        /// The default is Guid.Empty rather than null, though SetParentComponentUId can still store
        /// null.
        /// </summary>
        public Guid? ParentComponentUId { get; protected set; } = Guid.Empty;

        /// <summary>
        /// Although this property is init-only, constructors in derived classes also assign it.
        /// </summary>
        [DoNotCompare]
        public Type ControllerType { get; init; } = typeof(object);

        [DoNotCompare]
        public string InstanceName { get; protected set; } = string.Empty;

        [DoNotCompare]
        public string ComponentPath { get; protected set; } = string.Empty;

        /// <summary>
        /// Leaves the name and path empty, so Link is not computed until a setter runs.
        /// </summary>
        protected AggregateBase()
        {
        }

        /// <summary>
        /// The name is set before the path, and each setter recomputes Link, so the final Link uses
        /// both; a blank name throws before the path is set.
        /// </summary>
        protected AggregateBase(Guid componentUId, string instanceName, string componentPath, Type controllerType)
        {
            ControllerType = controllerType;
            SetInstanceName(instanceName);
            SetComponentPath(componentPath);
            SetComponentUId(componentUId);
        }

        public virtual System.Collections.Immutable.ImmutableArray<string> GetFilePath()
        {
            return System.Collections.Immutable.ImmutableArray.Create(GetDefaultFilePath());
        }

        public virtual string GetDefaultFilePath()
        {
            // For example, path "Devices" and name "Plc1" give "Devices/Plc1.json", using the
            // platform's separator.
            return System.IO.Path.Combine(ComponentPath, InstanceName + ".json");
        }

        public abstract IAggregate GetSnapshot();

        /// <summary>
        /// Sets the Instance Name.
        /// </summary>
        /// <param name="name"></param>
        public void SetInstanceName(string name)
        {
            // Rejects null, empty and whitespace-only names, and leaves the existing name and Link
            // unchanged.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException(ExceptionMessages.InstanceNameCannotBeEmpty, nameof(name));

            InstanceName = name;
            UpdateLink();
        }

        public void UpdateLink()
        {
            Link = GenerateLink();
        }

        public void SetComponentUId(Guid componentUId)
        {
            ComponentUId = componentUId;
        }

        /// <summary>
        /// Sets the Parent Component UId.
        /// </summary>
        /// <param name="id"></param>
        public void SetParentComponentUId(Guid? id)
        {
            ParentComponentUId = id;
        }

        /// <summary>
        /// Adds a Child component UId in the list of UIds.
        /// </summary>
        /// <param name="id"></param>
        public void AddChildComponentUId(Guid id)
        {
            // Guid.Empty is ignored, the first add creates the list, and ids already present are
            // skipped, so the list holds no duplicates.
            if (id == Guid.Empty) return;
            if (ChildComponentUIdList == null)
            {
                ChildComponentUIdList = [];
            }
            else if (CheckChildComponentUId(id))
            {
                //id already exists
                return;
            }
            ChildComponentUIdList.Add(id);
        }

        /// <summary>
        /// Checks Is the id exists in the ChildUIdList.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool CheckChildComponentUId(Guid id)
        {
            return ChildComponentUIdList != null && ChildComponentUIdList.Any(i => i == id);
        }

        /// <summary>
        /// Removes the Child component UId from the List of UIds.
        /// </summary>
        /// <param name="id"></param>
        public void RemoveChildComponentUId(Guid id)
        {
            if (ChildComponentUIdList != null)
            {
                ChildComponentUIdList.Remove(id);
                // An emptied list is reset to null, matching the state of an aggregate that never
                // had children.
                if (ChildComponentUIdList.Count == 0)
                    ChildComponentUIdList = null!;
            }
        }

        /// <summary>
        /// Adds List of Child component UIds.
        /// </summary>
        /// <param name="idList"></param>
        public void AddChildComponentUId(List<Guid> idList)
        {
            // A null argument clears all children, while a non-null list only merges its ids into
            // the existing ones.
            if (idList == null)
            {
                ChildComponentUIdList = null!;
                return;
            }

            foreach (var id in idList)
            {
                AddChildComponentUId(id);
            }
        }

        /// <summary>
        /// Sets the Path to this component.
        /// </summary>
        /// <param name="path"></param>
        public void SetComponentPath(string path)
        {
            ComponentPath = path;
            UpdateLink();
        }

        /// <summary>
        /// Properties found only on this object are compared; those missing on the other are
        /// skipped, and DoNotCompare is read from the other object's descriptor.
        /// </summary>
        public virtual bool CompareWith(IAggregate other)
        {
            var thisProperties = TypeDescriptor.GetProperties(this);
            var otherProperties = TypeDescriptor.GetProperties(other);

            foreach (PropertyDescriptor thisProp in thisProperties)
            {
                var otherProp = otherProperties[thisProp.Name];
                if (otherProp == null) continue;
                if (otherProp.Attributes[typeof(DoNotCompareAttribute)] is not null) continue;

                var thisValue = thisProp.GetValue(this);
                var otherValue = otherProp.GetValue(other);

                // With both values present the ToString text decides, so the int 5 and the string
                // "5" compare equal; Guid lists are compared by the ids they hold.
                if (thisValue != null && otherValue != null)
                {
                    if (thisValue is List<Guid> thisList && otherValue is List<Guid> otherList)
                    {
                        if (thisList.Count != otherList.Count || thisList.Except(otherList).Any()) return false;
                        continue;
                    }
                    string? thisValueStr = thisValue.ToString();
                    string? otherValueStr = otherValue.ToString();
                    if (string.Compare(thisValueStr, otherValueStr, StringComparison.CurrentCulture) != 0) return false;
                    continue;
                }

                // A null here matches only a value that prints as empty, so null and "" count as
                // equal.
                if (thisValue == null && otherValue != null)
                {
                    if (string.IsNullOrEmpty(otherValue.ToString())) continue;
                    return false;
                }

                // Reached when the other value is null: the pair is equal if this value is null
                // too or prints as empty.
                if (thisValue != null && !string.IsNullOrEmpty(thisValue.ToString())) return false;
            }
            return true;
        }

        /// <summary>
        /// Releases nothing here; tag aggregates override it to empty their tag dictionary.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
    /// <summary>
    /// Marker attribute that CompareWith checks by its presence alone; it carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DoNotCompareAttribute : Attribute
    {
    }
}
