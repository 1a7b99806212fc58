/*
 * Base for controllers of devices that carry Modbus tags. Registering a target also parses the
 * component's child targets into tag components, stores them and initializes the tag configuration
 * with a repeat limit read from the component's connector. It imports an external tag map XML into
 * a slave device, choosing each tag's type from the registered tag targets and its function from
 * the configuration. It also turns a device's tags into nested build components, and Reset clears
 * the tag configuration after the base reset.
 */
using EditorModule.Messages;
using LanguageServerGateway.Contract;
using Modbus.Application.Common.Validation;
using Modbus.Application.Properties;
using Modbus.Application.Services;
using Modbus.Application.Services.Interfaces;
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.Application.Services.Tags;
using Modbus.DAL.Contracts;
using Modbus.Domain.Aggregates;
using Modbus.Domain.Aggregates.Base;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;
using System.Collections.Immutable;
using System.Xml.Linq;
using TargetParser;

namespace Modbus.Application.Controllers.Base;

internal abstract class DomainControllerTagBase : DomainControllerBase
{
    protected DomainControllerTagBase(IRepository repository, ITargetRepository targetRepository, ITargetParser targetParser, IValidationService validationService, ITargetValidationService targetValidationService, TagService tagService, ILanguageServerGateway languageServer, bool isSlaveDevice) : base(repository, targetRepository, targetParser, validationService, targetValidationService)
    {
        TagService = tagService;
        LanguageServer = new LanguageServerService(languageServer, tagService.TagConfig, isSlaveDevice);
    }

    public ITagService TagService { get; }

    public ILanguageServerService LanguageServer { get; }

    protected override void RegisterTarget(Guid componentId, TargetComponent component)
    {
        // Base registration runs first; the tags are then registered under the same component id.
        base.RegisterTarget(componentId, component);
        RegisterTags(componentId, component);
    }

    protected virtual void RegisterTags(Guid componentId, TargetComponent component)
    {
        List<Component> tags = [];

        foreach (var child in component?.Children ?? Enumerable.Empty<TargetComponent>())
        {
            var content = child.Content;
            // Children without content are skipped, so tags holds one parsed component per
            // non-empty child, in child order.
            if (string.IsNullOrEmpty(content)) continue;
            Component tagTarget = _targetParser.ParseComponent(content);
            tags.Add(tagTarget);
        }

        Component? parsedComponent = _targetRepository.Get(componentId);
        // The repeat limit is the MaxCount of the connector with visual id tags_modbus_slave; a
        // missing component, connector or strategy gives null.
        string? maxModbusCount = parsedComponent?.Connectors.FirstOrDefault(x => x.VisualId == "tags_modbus_slave")
            ?.CalculationStrategy?.MaxCount;
        // A null or non-numeric count fails TryParse and leaves maxRepeats at 0, which Initialize
        // then receives.
        int.TryParse(maxModbusCount, out int maxRepeats);

        _targetRepository.RegisterTags(componentId, tags);
        TagService.TagConfig.Initialize(maxRepeats, tags);
    }

    public override void Reset()
    {
        base.Reset();
        TagService.TagConfig.Reset();
    }

    protected virtual ParameterValidationResult ValidateTags(ITagAggregate aggregate)
    {
        // Valid only when no tag fails the address check, so a device with no tags is valid.
        bool areTagsValid =
            aggregate.GetAllTags().Any(x => !TagService.IsTagAddressValid(x)) is false;

        return areTagsValid ? ParameterValidationResult.Success(null) : ParameterValidationResult.Fail(tagValidationFailed);
    }

    /// <summary>
    /// Imports the tag map of an external device: the tags of the map replace the device's tags,
    /// and the device is marked as imported from that device, saved and reported updated. Optional
    /// tags of the map come disabled, the others enabled; each takes a function of the tag
    /// configuration for its data type.
    /// </summary>
    public override void LinkToDevice(Guid componentId, Guid extComponentId, string tagMap)
    {
        // Only a TcpSlaveDevice can take a tag map; any other component, or none, throws with the
        // id in the message.
        if (Find(componentId) is not TcpSlaveDevice device)
            throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));

        List<Tag> tags = [];
        foreach (LinkToDeviceTagMap.TagInfo info in ReadTagMap(tagMap).Parameters)
        {
            string dataType = GetTagTypeForImport(componentId, info);
            // When GetAccessRights gives null, the tag is treated as read-only.
            AccessType access = info.GetAccessRights() ?? AccessType.Read;
            // A read-only or write-only tag takes the first function of its type in that mode, a read-write one the default.
            FunctionMode? mode = access switch { AccessType.Read => FunctionMode.Read, AccessType.Write => FunctionMode.Write, _ => null };
            // When no function of the type has the needed mode, or there is no default, function
            // is null and the tag gets an empty function code.
            TagFunction? function = mode is null
                ? TagService.TagConfig.DefaultFunction(dataType)
                : TagService.TagConfig.GetAvailableFunctions(dataType).FirstOrDefault(x => TagService.TagConfig.GetFunctionMode(x.Name) == mode);
            // The function carries the access: a device's files keep no access, and read it back as ReadWrite.
            tags.Add(new Tag(info.GetAddress().ToString(), null, null, AccessType.ReadWrite, dataType, info.Name, functionCode: function?.Name ?? string.Empty)
            {
                IsEnabled = !info.IsOptional,
                CanUseBitmasks = TagService.TagConfig.GetBitmask(dataType) is not null
            });
        }

        // Clearing before adding makes the import replace the existing tags instead of appending
        // to them.
        device.ClearTags();
        device.AddTags(tags);
        device.TagMapMode = TagMapMode.ImportedFromConfigurator;
        device.ExternalDevice = extComponentId;

        _repository.Save(device);
        NotifyComponentUpdated(componentId);
    }

    /// <summary>
    /// Reads the tag map XML: one Parameter element per tag (anywhere below the root) with the
    /// attributes Name, Type, AccessRights and Optional and a ModbusDesc element with Addr and
    /// SizeBytes.
    /// </summary>
    protected static LinkToDeviceTagMap ReadTagMap(string tagMap)
    {
        LinkToDeviceTagMap map = new();
        // XDocument.Parse throws on malformed XML; Parameter elements are taken at any depth, in
        // document order.
        foreach (XElement element in XDocument.Parse(tagMap).Root!.Descendants("Parameter"))
        {
            XElement? desc = element.Element("ModbusDesc");
            // Missing attributes become empty strings, and a missing Optional becomes null. A
            // missing ModbusDesc or SizeBytes gives a size of 0. An Optional or SizeBytes value
            // that is not a valid XML boolean or integer throws FormatException.
            map.Parameters.Add(new LinkToDeviceTagMap.TagInfo
            {
                Name = (string?)element.Attribute("Name") ?? string.Empty,
                Type = (string?)element.Attribute("Type") ?? string.Empty,
                AccessRights = (string?)element.Attribute("AccessRights") ?? string.Empty,
                Optional = (bool?)element.Attribute("Optional"),
                ModbusDesc = new LinkToDeviceTagMap.ModbusDesc
                {
                    Addr = (string?)desc?.Attribute("Addr") ?? string.Empty,
                    SizeBytes = (int?)desc?.Attribute("SizeBytes") ?? 0,
                },
            });
        }

        return map;
    }

    /// <summary>
    /// The device tag type for an imported tag: among the tag targets whose channel has the tag's
    /// size in bytes, the one named exactly as the tag's kind (REAL for floats, BOOL, STRING, INT
    /// for signed), else the first of them.
    /// </summary>
    private string GetTagTypeForImport(Guid componentId, LinkToDeviceTagMap.TagInfo info)
    {
        // Sizes are compared as text against the first channel of each target's first I/O config,
        // so SizeBytes 4 matches TypeSize "4"; targets with no config or channel never match.
        string size = info.ModbusDesc.SizeBytes.ToString();
        List<string> names = _targetRepository.GetForTags(componentId)
            .Where(x => x.InputOutputConfigs.FirstOrDefault()?.Channels.FirstOrDefault()?.TypeSize == size)
            .Select(x => x.Name)
            .ToList();

        string? kind = info.GetDataType() switch
        {
            LinkToDeviceTagMap.TypeEnum.Float or LinkToDeviceTagMap.TypeEnum.FloatFixed => "REAL",
            LinkToDeviceTagMap.TypeEnum.Bool => "BOOL",
            LinkToDeviceTagMap.TypeEnum.String => "STRING",
            LinkToDeviceTagMap.TypeEnum.Signed => "INT",
            _ => null,
        };

        // For example, given size-4 targets named DINT and REAL, a float tag gets REAL, while a
        // tag whose kind is null gets DINT as the first name; no target of that size throws
        // InvalidDataException.
        return names.FirstOrDefault(x => x == kind)
            ?? names.FirstOrDefault()
            ?? throw new InvalidDataException(string.Format(ExceptionMessages.TagNotFound, info.Name));
    }

    protected string GetTargetComponentIdForType(Guid componentId, string type)
    {
        // Matches the type name exactly and case-sensitively; an unknown type yields an empty id
        // instead of throwing.
        return _targetRepository.GetForTags(componentId).FirstOrDefault(x => x.Name.Equals(type))?.Id ?? string.Empty;
    }

    /// <summary>
    /// Builds one nested component per tag, in tag order, whose parameters bind the tag's variables
    /// to its address name.
    /// </summary>
    protected virtual ImmutableArray<BuildedNestedComponent> CreateBuildedTags(Guid componentId, IList<Modbus.Domain.ValueObjects.Tag> tags)
    {
        List<BuildedNestedComponent> nestedComponents = [];

        foreach (var tag in tags)
        {
            List<Parameter> tagProperties = [];

            string targetId = GetTargetComponentIdForType(componentId, tag.DataType);
            bool readable = string.IsNullOrEmpty(tag.VariableRead) is false;
            bool writable = string.IsNullOrEmpty(tag.VariableWrite) is false;
            // Bitmask parameters are emitted only when bitmask use is on, the tag has bitmasks and
            // HasActiveBitmasks is true.
            bool hasBitmasks = tag.UsingBitmask is true && tag.Bitmasks.Any() && tag.HasActiveBitmasks;

            // A tag bound to no variable still gets one parameter that holds only its address, so
            // every tag's address reaches the build.
            if (!readable && !writable)
            {
                tagProperties.Add(new Parameter
                {
                    ChildrenParameters = [new Parameter { Value = tag.AddressName }],
                    IsBitMask = hasBitmasks
                });
            }
            else
            {
                // The write parameter is added before the read one, so it comes first when both
                // exist; here it is flagged as a bitmask only when it is the sole parameter.
                if (writable)
                {
                    tagProperties.Add(new Parameter
                    {
                        Value = tag.VariableWrite,
                        ChildrenParameters = [new Parameter { Value = tag.AddressName }],
                        IsBitMask = hasBitmasks && !readable,
                        IsSwitchableAsInput = false,
                    });
                }

                if (readable)
                {
                    tagProperties.Add(new Parameter
                    {
                        Value = tag.VariableRead,
                        ChildrenParameters = [new Parameter { Value = tag.AddressName }],
                        IsSwitchableAsInput = true
                    });
                }
            }

            // The first parameter is rebuilt with the bitmask flag set. For example, a tag with
            // both variables has its write parameter at index 0, and its flag goes from false to
            // true here.
            if (hasBitmasks)
            {
                if (tagProperties.Count > 0)
                {
                    var parameter = tagProperties[0];
                    tagProperties[0] = new Parameter
                    {
                        Value = parameter.Value,
                        DefaultValue = parameter.DefaultValue,
                        IsSwitchableAsInput = parameter.IsSwitchableAsInput,
                        ChildrenParameters = parameter.ChildrenParameters,
                        IsBitMask = true,
                        Id = parameter.Id
                    };
                }

                // Each bitmask adds its write parameter, then its read one, both tied to the tag's
                // address; a bitmask with neither variable adds nothing.
                foreach (var bitmask in tag.Bitmasks)
                {
                    bool bitReadable = string.IsNullOrEmpty(bitmask.VariableRead) is false;
                    bool bitWritable = string.IsNullOrEmpty(bitmask.VariableWrite) is false;

                    if (bitWritable)
                    {
                        tagProperties.Add(new Parameter
                        {
                            Value = bitmask.VariableWrite,
                            ChildrenParameters = [new Parameter { Value = tag.AddressName }],
                            IsSwitchableAsInput = false
                        });
                    }

                    if (bitReadable)
                    {
                        tagProperties.Add(new Parameter
                        {
                            Value = bitmask.VariableRead,
                            ChildrenParameters = [new Parameter { Value = tag.AddressName }],
                            IsSwitchableAsInput = true
                        });
                    }
                }
            }

            nestedComponents.Add(new BuildedNestedComponent
            {
                TargetComponentId = targetId,
                Parameters = [.. tagProperties],
                Children = []
            });
        }

        return [.. nestedComponents];
    }
}
