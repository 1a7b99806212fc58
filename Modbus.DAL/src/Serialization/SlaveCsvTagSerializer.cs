/*
 * Converts tags to and from the six-column CSV layout Address, VariableRead, VariableWrite,
 * Access, Type, Comment. Export writes each tag's row and then one BOOL row per bit, addressed
 * "address.bitName" and carrying the tag's access. Import gathers rows into builders keyed by
 * integer address, so a tag's main row and its bit rows merge whatever their order. It then builds
 * the tags, flags which data types have bitmask configuration in the given channels, and returns
 * the tags sorted by address.
 */
using System.Globalization;
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;
using System.Collections.Concurrent;
using System.Text;
using TargetParser;

namespace Modbus.DAL.Serialization
{
    /// <summary>
    /// CSV сериализатор для Modbus Slave устройств с параллельной обработкой больших файлов.
    /// Использует параллельную циклическую обработку для оптимизации производительности при загрузке больших CSV файлов тегов.
    /// Обрабатывает Slave специфичную структуру CSV без FunctionCode и Enable колонок.
    /// </summary>
    internal class SlaveCsvTagSerializer : CsvTagSerializerBase
    {
        #region Константы
        // Заголовки CSV формата (без Enable)
        private readonly string[] _headers = ["Address", "VariableRead", "VariableWrite", "Access", "Type", "Comment"];
        #endregion

        #region Методы
        public override string[] GetHeaders() => _headers;

        protected override void ExportMainTag(StringBuilder sb, Tag tag)
        {
            // Columns are written in header order; a null DataType becomes an empty cell.
            string row = string.Join(";",
                EscapeCsvField(FormatAddress(tag)),
                EscapeCsvField(StringToCsv(tag.VariableRead)),
                EscapeCsvField(StringToCsv(tag.VariableWrite)),
                EscapeCsvField(MapAccessToString(tag.Access)),
                EscapeCsvField(tag.DataType),
                EscapeCsvField(StringToCsv(tag.Comment)));

            sb.AppendLine(row);
        }

        protected override void ExportActiveBitmasks(StringBuilder sb, Tag tag)
        {
            // Tags that do not use bitmasks produce no extra rows; when UsingBitmask is true,
            // Bitmasks is taken to be non-null.
            if (!tag.UsingBitmask)
                return;

            // Every bit row repeats the parent's access string.
            string accessString = MapAccessToString(tag.Access);

            // Привязка битов к основному тегу
            foreach (var bitmask in tag.Bitmasks!.OrderBy(b => b.Index))
            {
                // For tag address 100 and bit address "bit0" this gives "100.bit0", the same text
                // Import later splits back apart.
                string formattedBitAddress = FormatBitAddress(tag.AddressInt, bitmask.Address);
                string row = string.Join(";",
                    EscapeCsvField(formattedBitAddress),
                    EscapeCsvField(StringToCsv(bitmask.VariableRead)),
                    EscapeCsvField(StringToCsv(bitmask.VariableWrite)),
                    EscapeCsvField(accessString),
                    EscapeCsvField("BOOL"),
                    EscapeCsvField(StringToCsv(bitmask.Comment)));

                sb.AppendLine(row);
            }
        }

        public override IReadOnlyCollection<Tag> Import(string csv, IReadOnlyList<Channel> channels)
        {
            if (string.IsNullOrEmpty(csv)) return [];

            // Blank lines are dropped, and the first remaining line is taken as the header and
            // skipped without checking its content.
            string[] lines = csv.Split(["\r\n", "\n"], StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length <= 1) return [];

            Dictionary<int, TagBuilder> result = [];
            string[] headers = GetHeaders();

            foreach (string line in lines.Skip(1))
            {
                string[] fields = ParseCsvLine(line);
                // Rows with fewer than six fields are ignored, so every index from 1 to 5 used
                // below exists.
                if (fields.Length < headers.Length)
                    continue;

                if (TryParseBitAddress(fields[0], out int tagAddress, out string bitName))
                {
                    ProcessBitmaskEntry(result, tagAddress, bitName, fields);
                }
                else
                {
                    // A main address that is not an integer becomes 0 and merges into the tag at
                    // address 0.
                    int address = ParseAddress(fields[0]);
                    ProcessMainTagEntry(result, address, fields);
                }
            }

            // AsOrdered keeps the builders' insertion order, although the final order comes from
            // the sort on return.
            List<Tag> tagList = [..result.Values
                .AsParallel()
                .AsOrdered()
                .Select(b => b.Build())];

            // Maps each channel type that has a bitmask configuration to that configuration; two
            // channels with the same type make ToDictionary throw.
            var bitmaskConfigsByType = channels
                .Where(channel => !string.IsNullOrEmpty(channel.Type) && channel.BitMask != null)
                .ToDictionary(
                    channel => channel.Type,
                    channel => channel.BitMask.ToDictionary());

            ConcurrentDictionary<int, Tag> processedTags = new();

            Parallel.ForEach(tagList, tag =>
            {
                IndexBitsByConfig(tag, bitmaskConfigsByType);
                // Replaces the CanUseBitmasks value set by Build: it is true only when the tag's
                // data type has a non-empty configuration, even for a tag with no bit rows.
                tag.CanUseBitmasks = !string.IsNullOrEmpty(tag.DataType) &&
                                   bitmaskConfigsByType.TryGetValue(tag.DataType, out var bitmasks) &&
                                   bitmasks.Count > 0;
                // Keyed by AddressInt; if two tags share it, only the first one added is kept.
                processedTags.TryAdd(tag.AddressInt, tag);
            });

            return processedTags.Values.OrderBy(t => t.AddressInt).ToList();
        }

        #region Служебные методы для парсинга CSV
        private void ProcessMainTagEntry(Dictionary<int, TagBuilder> result, int address, string[] fields)
        {
            // Builders are keyed by the parsed integer, so "007" and "7" land in the same tag,
            // whose address text becomes "7".
            if (!result.TryGetValue(address, out TagBuilder? builder))
            {
                builder = new TagBuilder(address.ToString());
                result[address] = builder;
            }

            // A repeated main row for the same address overwrites these fields.
            builder.VariableRead = CsvToString(fields[1]);
            builder.VariableWrite = CsvToString(fields[2]);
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

            int bitIndex = ExtractBitIndex(bitName);

            TagBuilder.BitmaskBuilder bitmask = new()
            {
                Index = bitIndex,
                Address = bitName,
                VariableRead = CsvToString(fields[1]),
                VariableWrite = CsvToString(fields[2]),
                Comment = CsvToString(fields[5]),
            };

            builder.Bitmasks.Add(bitmask);

            // Access comes from a bit row only while no main row has set it; a main row read later
            // overwrites it.
            if (!builder.Access.HasValue)
            {
                builder.Access = MapAccessFromString(fields[3]);
            }
        }
        #endregion

        #region Служебные методы преобразований
        /// <summary>
        /// Преобразует AccessType в строку для CSV.
        /// </summary>
        private static string MapAccessToString(AccessType accessType) => accessType switch
        {
            AccessType.Read => "RO",
            AccessType.Write => "WO",
            AccessType.ReadWrite => "RW",
            _ => "RW"
        };

        /// <summary>
        /// Парсит строку доступа из CSV в AccessType.
        /// </summary>
        private static AccessType MapAccessFromString(string str) => str.ToUpperInvariant() switch
        {
            "RO" => AccessType.Read,
            "WO" => AccessType.Write,
            "RW" => AccessType.ReadWrite,
            _ => AccessType.ReadWrite
        };

        /// <summary>
        /// Парсит адрес из строки в int. Возвращает 0 при ошибке.
        /// </summary>
        /// <param name="input">Строка с адресом для парсинга</param>
        /// <returns>Адрес в int или 0 если парсинг не удался</returns>
        protected static int ParseAddress(string input)
        {
            // Decimal or hex ("0x10", "16#10") text, as the tag itself reads it; anything else,
            // including an empty cell, gives 0.
            return Tag.ParseTargetAddress(input, out int address) ? address : 0;
        }

        protected static string FormatAddress(Tag tag) =>
            tag.AddressName.ToString(CultureInfo.InvariantCulture);
        #endregion
        #endregion
    }
}
