/*
 * Reads and writes slave tags in CSV with the columns Address, VariableRead, VariableWrite,
 * Access, Type and Comment. Export writes each tag row, then one BOOL row per bitmask with the
 * address "tag.bit" and the tag's access. Import groups rows by integer address into TagBuilders,
 * so a tag's main row and its bit rows merge in any order. Each built tag is then flagged by
 * whether its data type has a channel bitmask configuration, and the tags are returned sorted by
 * address.
 */
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TargetParser;

namespace Modbus.DAL.Serialization;

internal class SlaveCsvTagSerializer : CsvTagSerializerBase
{
    /// <summary>
    /// The column order must match the field indexes that ProcessMainTagEntry and
    /// ProcessBitmaskEntry read.
    /// </summary>
    private readonly string[] _headers =
    [
        "Address",
        "VariableRead",
        "VariableWrite",
        "Access",
        "Type",
        "Comment"
    ];

    public override string[] GetHeaders() => _headers;

    protected override void ExportMainTag(StringBuilder sb, Tag tag)
    {
        string line = string.Join(";",
            EscapeCsvField(FormatAddress(tag)),
            EscapeCsvField(StringToCsv(tag.VariableRead)),
            EscapeCsvField(StringToCsv(tag.VariableWrite)),
            EscapeCsvField(MapAccessToString(tag.Access)),
            EscapeCsvField(tag.DataType),
            EscapeCsvField(StringToCsv(tag.Comment))
        );
        _ = sb.AppendLine(line);
    }

    /// <summary>
    /// Bit rows are written only when the tag uses its bitmask, in ascending index order.
    /// </summary>
    protected override void ExportActiveBitmasks(StringBuilder sb, Tag tag)
    {
        if (!tag.UsingBitmask)
        {
            return;
        }

        string accessStr = MapAccessToString(tag.Access);

        foreach (Bitmask bit in tag.Bitmasks.OrderBy(b => b.Index))
        {
            string addressBit = FormatBitAddress(tag.AddressInt, bit.Address);

            string line = string.Join(";",
                EscapeCsvField(addressBit),
                EscapeCsvField(StringToCsv(bit.VariableRead)),
                EscapeCsvField(StringToCsv(bit.VariableWrite)),
                EscapeCsvField(accessStr),
                EscapeCsvField("BOOL"),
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

        // Blank lines are dropped. The first remaining line is treated as the header and skipped
        // without checking its contents.
        string[] lines = csv.Split(["\r\n", "\n"], StringSplitOptions.RemoveEmptyEntries);
        if (lines.Length <= 1)
        {
            return [];
        }

        Dictionary<int, TagBuilder> result = [];
        string[] expectedHeaders = GetHeaders();

        foreach (string line in lines.Skip(1))
        {
            string[] fields = ParseCsvLine(line);
            // Rows with fewer than six fields are skipped, and any extra fields are ignored.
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
                // A non-numeric address parses to 0, so every such row merges into the builder for
                // address 0.
                int address = ParseAddress(fields[0]);
                ProcessMainTagEntry(result, address, fields);
            }
        }

        // AsOrdered keeps the builders in the dictionary's enumeration order while Build runs in
        // parallel.
        List<Tag> intermediateTags = [.. result.Values
            .AsParallel()
            .AsOrdered()
            .Select(b => b.Build())];

        // Two channels with the same Type make ToDictionary throw an ArgumentException.
        Dictionary<string, Dictionary<string, string>> bitmaskConfigsByType = channels
            .Where(channel => !string.IsNullOrEmpty(channel.Type) && channel.BitMask != null)
            .ToDictionary(channel => channel.Type!, channel => channel.BitMask!.ToDictionary());

        ConcurrentDictionary<int, Tag> processedTags = new();
        int duplicateCount = 0;

        // When two tags report the same AddressInt, only the one added first is kept, and under
        // Parallel.ForEach which one that is can vary between runs.
        _ = Parallel.ForEach(intermediateTags, tag =>
        {
            tag.CanUseBitmasks = !string.IsNullOrEmpty(tag.DataType) &&
                                bitmaskConfigsByType.TryGetValue(tag.DataType, out var bits) &&
                                bits.Count > 0;

            if (!processedTags.TryAdd(tag.AddressInt, tag))
            {
                _ = Interlocked.Increment(ref duplicateCount);
            }
        });

        return [.. processedTags.Values.OrderBy(t => t.AddressInt)];
    }

    /// <summary>
    /// A builder already created by a bit row is reused. A repeated main row for the same address
    /// overwrites the earlier row's fields.
    /// </summary>
    private void ProcessMainTagEntry(Dictionary<int, TagBuilder> result, int address, string[] fields)
    {
        if (!result.TryGetValue(address, out TagBuilder? builder))
        {
            builder = new TagBuilder(address.ToString());
            result[address] = builder;
        }

        builder.VariableRead = CsvToString(fields[1]);
        builder.VariableWrite = CsvToString(fields[2]);
        // Always assigned here, replacing any access a bit row for this address set before.
        builder.Access = MapAccessFromString(fields[3]);
        builder.DataType = CsvToString(fields[4]);
        builder.Comment = CsvToString(fields[5]);
    }

    private void ProcessBitmaskEntry(Dictionary<int, TagBuilder> result, int tagAddress, string bitName, string[] fields)
    {
        if (!result.TryGetValue(tagAddress, out TagBuilder? builder))
        {
            builder = new TagBuilder(tagAddress.ToString());
            result[tagAddress] = builder;
        }

        // Address keeps the full bit name text, and Index is the first number found in it.
        int bitIndex = ExtractBitIndex(bitName);

        builder.Bitmasks.Add(new TagBuilder.BitmaskBuilder
        {
            Index = bitIndex,
            Address = bitName,
            VariableRead = CsvToString(fields[1]),
            VariableWrite = CsvToString(fields[2]),
            Comment = CsvToString(fields[5]),
        });

        // Устанавливаем доступ из битовой маски если не задан
        builder.Access ??= MapAccessFromString(fields[3]);
    }

    /// <summary>
    /// Unknown values map to "RW". MapAccessFromString ignores case and maps anything unrecognised,
    /// including an empty cell, to ReadWrite.
    /// </summary>
    private static string MapAccessToString(AccessType accessType) => accessType switch
    {
        AccessType.ReadOnly => "RO",
        AccessType.WriteOnly => "WO",
        AccessType.ReadWrite => "RW",
        _ => "RW"
    };

    private static AccessType MapAccessFromString(string str) => str.ToUpperInvariant() switch
    {
        "RO" => AccessType.ReadOnly,
        "WO" => AccessType.WriteOnly,
        "RW" => AccessType.ReadWrite,
        _ => AccessType.ReadWrite
    };

    protected static string FormatAddress(Tag tag)
    {
        return tag.AddressName.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Falls back to 0 on parse failure.
    /// </summary>
    protected static int ParseAddress(string input)
    {
        return int.TryParse(input, out int address) ? address : 0;
    }
}
