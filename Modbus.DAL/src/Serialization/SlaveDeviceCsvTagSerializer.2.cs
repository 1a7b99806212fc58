/*
 * Reads and writes slave device tags in CSV with the columns Address, Type, Function, Variable and
 * Comment. Addresses are kept as raw strings, and builders stay in a list in file order. Each main
 * row adds a new builder. Each bit row attaches to the first builder whose address equals the
 * decimal text of its numeric prefix, or creates one. Imported tags are flagged for bitmask use
 * from the channel configurations but are neither deduplicated nor sorted.
 */
using Modbus.Domain.ValueObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using TargetParser;

namespace Modbus.DAL.Serialization;

internal class SlaveDeviceCsvTagSerializer : CsvTagSerializerBase
{
    private readonly string[] _headers =
    [
        "Address",
        "Type",
        "Function",
        "Variable",
        "Comment"
    ];


    public override string[] GetHeaders() => _headers;

    /// <summary>
    /// The address is written exactly as stored in AddressName.
    /// </summary>
    protected override void ExportMainTag(System.Text.StringBuilder sb, Tag tag)
    {
        string line = string.Join(";",
            EscapeCsvField(tag.AddressName),
            EscapeCsvField(tag.DataType),
            EscapeCsvField(StringToCsv(tag.FunctionCode)),
            EscapeCsvField(StringToCsv(tag.VariableRead)),
            EscapeCsvField(StringToCsv(tag.Comment))
        );
        _ = sb.AppendLine(line);
    }

    /// <summary>
    /// Each bit row carries its own function code and the fixed type BOOL.
    /// </summary>
    protected override void ExportActiveBitmasks(System.Text.StringBuilder sb, Tag tag)
    {
        if (!tag.UsingBitmask)
        {
            return;
        }

        foreach (Bitmask bit in tag.Bitmasks.OrderBy(b => b.Index))
        {
            string addressBit = FormatBitAddress(tag.AddressInt, bit.Address);

            string line = string.Join(";",
                EscapeCsvField(addressBit),
                EscapeCsvField("BOOL"),
                EscapeCsvField(StringToCsv(bit.FunctionCode)),
                EscapeCsvField(StringToCsv(bit.VariableRead)),
                EscapeCsvField(StringToCsv(bit.Comment))
            );
            _ = sb.AppendLine(line);
        }
    }

    public override IReadOnlyCollection<Tag> Import(string csv, IReadOnlyList<Channel> channels)
    {
        if (string.IsNullOrEmpty(csv))
        {
            return [];
        }

        string[] lines = csv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        if (lines.Length <= 1)
        {
            return [];
        }

        List<TagBuilder> result = [];
        string[] expectedHeaders = GetHeaders();

        foreach (string line in lines.Skip(1))
        {
            string[] fields = ParseCsvLine(line);
            // Rows with fewer than five fields are skipped.
            if (fields.Length < expectedHeaders.Length)
            {
                continue;
            }

            if (TryParseBitAddress(fields[0], out int tagAddress, out string bitName))
            {
                ProcessBitmaskEntry(result, tagAddress, bitName, fields);
            }
            else
            {
                // Main rows never merge, so two rows with address "10" produce two tags.
                ProcessMainTagEntry(result, fields[0], fields);
            }
        }

        List<Tag> intermediateTags = [.. result.Select(builder => builder.Build())];
        Dictionary<string, Dictionary<string, string>> bitmaskConfigsByType = channels
            .Where(channel => !string.IsNullOrEmpty(channel.Type) && channel.BitMask != null)
            .ToDictionary(channel => channel.Type!, channel => channel.BitMask!.ToDictionary());

        List<Tag> processedTags = [];
        foreach (Tag tag in intermediateTags)
        {
            tag.CanUseBitmasks = !string.IsNullOrEmpty(tag.DataType) &&
                                bitmaskConfigsByType.TryGetValue(tag.DataType, out var bits) &&
                                bits.Count > 0;

            processedTags.Add(tag);
        }

        return processedTags;
    }

    /// <summary>
    /// No VariableWrite or Access column exists here, so Build gives these tags ReadWrite access.
    /// </summary>
    private void ProcessMainTagEntry(List<TagBuilder> result, string address, string[] fields)
    {
        TagBuilder builder = new(address)
        {
            DataType = CsvToString(fields[1]),
            FunctionCode = CsvToString(fields[2]),
            VariableRead = CsvToString(fields[3]),
            Comment = CsvToString(fields[4]),
        };

        result.Add(builder);
    }

    private void ProcessBitmaskEntry(List<TagBuilder> result, int tagAddress, string bitName, string[] fields)
    {
        string address = tagAddress.ToString();
        // Matching is ordinal against the re-formatted integer. For example, a main row "010" is
        // not found by bit row "010.Bit 1", whose prefix becomes "10". When a bit row precedes its
        // main row, the bits go to a builder of their own and the main row later adds a separate
        // one.
        TagBuilder? builder = result.FirstOrDefault(x => string.CompareOrdinal(x.Address, address) == 0);
        if (builder == null)
        {
            builder = new TagBuilder(address);
            result.Add(builder);
        }

        int bitIndex = ExtractBitIndex(bitName);
        builder.Bitmasks.Add(new TagBuilder.BitmaskBuilder
        {
            Index = bitIndex,
            Address = bitName,
            FunctionCode = CsvToString(fields[2]),
            VariableRead = CsvToString(fields[3]),
            Comment = CsvToString(fields[4]),
        });

        // The tag takes the first bit row's raw Function cell only when it has none. Because this
        // cell is not passed through CsvToString, an empty cell sets "" rather than null.
        builder.FunctionCode ??= fields[2];
    }
}
