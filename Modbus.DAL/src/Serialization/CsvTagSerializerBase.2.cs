/*
 * Template for semicolon-separated tag files. Export writes the header row and then, for each tag,
 * its main row followed by its bitmask rows; subclasses supply the headers, the two row writers
 * and Import. The static helpers handle quoting and splitting fields and bit addresses of the form
 * "tagAddress.bitName". A further helper builds bitmasks from channel configurations keyed by data
 * type.
 */
using Modbus.Domain.ValueObjects;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Text;
using TargetParser;

namespace Modbus.DAL.Serialization;

internal abstract class CsvTagSerializerBase
{
    public abstract string[] GetHeaders();
    protected abstract void ExportMainTag(StringBuilder sb, Tag tag);
    protected abstract void ExportActiveBitmasks(StringBuilder sb, Tag tag);
    public abstract IReadOnlyCollection<Tag> Import(string csv, IReadOnlyList<Channel> channels);

    /// <summary>
    /// Null becomes an empty cell. CsvToString maps empty or whitespace-only cells back to null, so
    /// a whitespace-only value does not survive a round trip.
    /// </summary>
    protected static string StringToCsv(string value) => value ?? "";

    protected static string? CsvToString(string value) => string.IsNullOrWhiteSpace(value) ? null : value;


    public string Export(IEnumerable<Tag> tags)
    {
        StringBuilder sb = new();
        string[] headers = GetHeaders();
        // Header names are joined without escaping.
        _ = sb.AppendLine(string.Join(";", headers));

        foreach (Tag t in tags)
        {
            ExportMainTag(sb, t);
            ExportActiveBitmasks(sb, t);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Создаёт битмаски для тэга из конфигурации
    /// </summary>
    protected static ImmutableList<Bitmask>? CreateBitmasksForTag(
        string? dataType,
        Dictionary<string, Dictionary<string, string>> bitmaskConfigsByType)
    {
        // Returns null when the data type is empty, has no configuration, or has an empty
        // configuration.
        if (string.IsNullOrEmpty(dataType) ||
            !bitmaskConfigsByType.TryGetValue(dataType, out Dictionary<string, string>? bits) ||
            bits.Count == 0)
        {
            return null;
        }

        List<Bitmask> bitmasks = [];
        foreach ((string indexStr, string bitDesc) in bits)
        {
            // Keys that are not integers are skipped, and the result is sorted by index. For
            // example, keys "3", "1" and "x" give bits 1 and 3.
            if (int.TryParse(indexStr, out int bitIndex))
            {
                bitmasks.Add(new Bitmask(bitIndex, bitDesc));
            }
        }

        return [.. bitmasks.OrderBy(b => b.Index)];
    }

    /// <summary>
    /// Splits at the first dot, so "40.Bit 2" gives address 40 and name "Bit 2", and later dots
    /// stay in the name. Returns false with no dot, and also when the prefix is not an integer; in
    /// that second case bitName is still filled.
    /// </summary>
    protected static bool TryParseBitAddress(string addressField, out int tagAddress, out string bitName)
    {
        tagAddress = 0;
        bitName = "";
        int pos = addressField.IndexOf('.');
        if (pos == -1)
        {
            return false;
        }

        string tagStr = addressField[..pos];
        bitName = addressField[(pos + 1)..];
        return int.TryParse(tagStr, out tagAddress);
    }
    /// <summary>
    /// Returns the first space-separated token that parses as an integer, so "Bit 2" gives 2. A
    /// name with no number, such as "Alarm", gives 0, the same index as bit 0.
    /// </summary>
    protected static int ExtractBitIndex(string bitName)
    {
        string[] parts = bitName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        foreach (string part in parts)
        {
            if (int.TryParse(part, out int num))
            {
                return num;
            }
        }

        return 0;
    }

    protected static string FormatBitAddress(int tagAddress, string bitName)
    {
        // Invariant culture keeps the numeric prefix free of culture-specific formatting, so
        // TryParseBitAddress can read it back.
        return $"{tagAddress.ToString(CultureInfo.InvariantCulture)}.{bitName}";
    }

    protected static string EscapeCsvField(string field)
    {
        // Null and empty pass through unchanged.
        if (string.IsNullOrEmpty(field))
        {
            return field;
        }

        // Quoting is applied only when the field holds the delimiter, a quote or a line break, and
        // inner quotes are doubled. For example, a"b becomes "a""b".
        if (field.Contains(';') || field.Contains('"') || field.Contains('\n') || field.Contains('\r'))
        {
            field = field.Replace("\"", "\"\"");
            return $"\"{field}\"";
        }

        return field;
    }

    /// <summary>
    /// Inverse of EscapeCsvField. A quote outside quoting starts quoting wherever it appears, a
    /// doubled quote inside quoting yields one literal quote, and only semicolons outside quotes
    /// split fields. The last field is always added, so "a;" gives ["a", ""].
    /// </summary>
    protected static string[] ParseCsvLine(string line)
    {
        List<string> fields = [];
        StringBuilder currentField = new();
        bool inQuotes = false;

        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (c == '"' && !inQuotes)
            {
                inQuotes = true;
            }
            else if (c == '"' && inQuotes)
            {
                if (i + 1 < line.Length && line[i + 1] == '"')
                {
                    _ = currentField.Append('"');
                    i++;
                }
                else
                {
                    inQuotes = false;
                }
            }
            else if (c == ';' && !inQuotes)
            {
                fields.Add(currentField.ToString());
                _ = currentField.Clear();
            }
            else
            {
                _ = currentField.Append(c);
            }
        }

        fields.Add(currentField.ToString());
        return [.. fields];
    }
}
