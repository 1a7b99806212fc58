/*
 * Converts tags to and from the CSV layout Address, Type, Function, Variable, Comment, with an
 * optional Enable column. Export decides on each call whether to include Enable and stores that
 * choice in an instance field that ExportMainTag reads; bit rows are typed BOOL and have no Enable
 * cell. Import reads positions 0 to 4 directly and looks Enable up by header name. It keeps
 * builders in file order, attaches each bit row to the first builder with the same parsed address,
 * then flags each tag whose data type has bitmask configuration.
 */
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;
using System.Text;
using TargetParser;

namespace Modbus.DAL.Serialization
{
    /// <summary>
    /// CSV сериализатор для Modbus Master устройств.
    /// Обрабатывает Master специфичную структуру CSV с FunctionCode и Enable колонками.
    /// </summary>
    internal class SlaveDeviceCsvTagSerializer : CsvTagSerializerBase
    {
        #region Константы
        // Заголовки для master CSV формата
        private readonly string[] _headers = ["Address", "Type", "Function", "Variable", "Comment", "Enable"];

        /// <summary>
        /// Форсированно включает экспорт колонки Enable (используется на Output стадии маппинга).
        /// </summary>
        private bool _exportEnableColumn = false;
        #endregion

        #region Методы
        public override string[] GetHeaders() => _headers;

        public override string Export(IEnumerable<Tag> tags)
        {
            // The tags are materialised once, so the Enable check and the row loop see the same
            // tags.
            List<Tag> tagsList = [.. tags];

            // Проверяем наличие тегов с Enable
            _exportEnableColumn = tagsList.Any(t => t.IsEnabled.HasValue);

            StringBuilder csv = new();
            // Enable is written only when at least one tag has an IsEnabled value; otherwise the
            // header drops its last entry, "Enable".
            var headers = _exportEnableColumn ? GetHeaders() : GetHeaders()[..^1]; // без последнего
            csv.AppendLine(string.Join(";", headers));

            foreach (Tag tag in tagsList)
            {
                ExportMainTag(csv, tag);
                ExportActiveBitmasks(csv, tag);
            }

            return csv.ToString();
        }

        protected override void ExportMainTag(StringBuilder sb, Tag tag)
        {
            string row = string.Join(";",
                EscapeCsvField(tag.AddressName),
                EscapeCsvField(tag.DataType),
                EscapeCsvField(StringToCsv(tag.FunctionCode)),
                EscapeCsvField(StringToCsv(tag.VariableRead)),
                EscapeCsvField(StringToCsv(tag.Comment)));

            // Reads the flag set by the most recent Export, so calling this directly uses whatever
            // that call chose, or false before any Export.
            if (_exportEnableColumn)
            {
                // A tag without a value gets an empty cell; bool.ToString writes "True" or
                // "False", which Import reads back case-insensitively.
                row += ";" + EscapeCsvField(tag.IsEnabled.HasValue ?  tag.IsEnabled.Value.ToString() : string.Empty);
            }

            sb.AppendLine(row);
        }

        protected override void ExportActiveBitmasks(StringBuilder sb, Tag tag)
        {
            if (!tag.UsingBitmask)
                return;

            foreach (var bitmask in tag.Bitmasks!.OrderBy(b => b.Index))
            {
                string formattedBitAddress = FormatBitAddress(tag.AddressInt, bitmask.Address);
                // Bit rows have five fields even when the header has six, so they carry no Enable
                // cell.
                string row = string.Join(";",
                    EscapeCsvField(formattedBitAddress),
                    EscapeCsvField("BOOL"),
                    EscapeCsvField(StringToCsv(bitmask.FunctionCode)),
                    EscapeCsvField(StringToCsv(bitmask.VariableRead)),
                    EscapeCsvField(StringToCsv(bitmask.Comment)));

                sb.AppendLine(row);
            }
        }

        public override IReadOnlyCollection<Tag> Import(string csv, IReadOnlyList<Channel> channels)
        {
            if (string.IsNullOrEmpty(csv)) return [];

            string[] lines = csv.Split(["\r\n", "\n"], StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length <= 1) return [];

            // Читаем заголовок и создаем маппинг индексов колонок
            Dictionary<string, int> columnMap = BuildColumnMap(lines[0]);
            // The column map is used only for Enable; the other columns are read by fixed
            // position, so a file with reordered headers is still read by position.
            List<TagBuilder> result = [];

            foreach (string line in lines.Skip(1))
            {
                string[] fields = ParseCsvLine(line);
                // Rows with fewer than five fields are ignored; the Enable column is optional.
                if (fields.Length < 5) continue;

                if (TryParseBitAddress(fields[0], out int tagAddress, out string bitName))
                {
                    ProcessBitmaskEntry(result, tagAddress, bitName, fields, columnMap);
                }
                else
                {
                    // Main rows are never merged: each one adds a new builder, even when a bit row
                    // has already created one for that address.
                    ProcessMainTagEntry(result, fields[0], fields, columnMap);
                }
            }

            // Tags keep file order; nothing here sorts them.
            List<Tag> tags = [..result.Select(builder => builder.Build())];

            var bitmaskConfigsByType = channels
                .Where(channel => !string.IsNullOrEmpty(channel.Type) && channel.BitMask != null)
                .ToDictionary(
                    channel => channel.Type,
                    channel => channel.BitMask.ToDictionary());

            List<Tag> processedTags = [];

            foreach (Tag tag in tags)
            {
                IndexBitsByConfig(tag, bitmaskConfigsByType);
                // Overrides Build's CanUseBitmasks: it is true only when the data type has a
                // non-empty bitmask configuration.
                tag.CanUseBitmasks = !string.IsNullOrEmpty(tag.DataType) &&
                                   bitmaskConfigsByType.TryGetValue(tag.DataType, out var bitmasks) &&
                                   bitmasks.Count > 0;

                processedTags.Add(tag);
            }

            return processedTags;
        }

        #region Служебные методы для парсинга CSV
        private void ProcessMainTagEntry(List<TagBuilder> result, string address, string[] fields, Dictionary<string, int> columnMap)
        {
            // Null when the header has no Enable column, the row is too short, or the cell is
            // blank; Enabled then stays null.
            string? enableField = GetField(fields, columnMap, "Enable");

            // Any Enable text other than "True" in any casing, such as "1" or "yes", becomes
            // false.
            TagBuilder builder = new(address)
            {
                DataType = CsvToString(fields[1]),
                FunctionCode = CsvToString(fields[2]),
                VariableRead = CsvToString(fields[3]),
                Comment = CsvToString(fields[4]),
                Enabled = enableField != null ?
                    string.Equals(enableField, "True", StringComparison.OrdinalIgnoreCase) : null
            };

            result.Add(builder);
        }

        private void ProcessBitmaskEntry(List<TagBuilder> result, int tagAddress, string bitName, string[] fields, Dictionary<string, int> columnMap)
        {
            // Matching is on the parsed address, so a bit row "16.bit0" finds a main row written
            // "16" or "0x10".
            TagBuilder? builder = result.FirstOrDefault(x => Tag.ParseTargetAddress(x.Address, out int address) && address == tagAddress);
            if (builder == null)
            {
                builder = new TagBuilder(tagAddress.ToString());
                result.Add(builder);
            }

            int bitIndex = ExtractBitIndex(bitName);

            TagBuilder.BitmaskBuilder bitmask = new()
            {
                Index = bitIndex,
                Address = bitName,
                FunctionCode = CsvToString(fields[2]),
                VariableRead = CsvToString(fields[3]),
                Comment = CsvToString(fields[4]),
            };

            builder.Bitmasks.Add(bitmask);
            // Copies the bit row's raw Function cell only when the builder has none, without
            // CsvToString, so a blank cell gives an empty string instead of null.
            builder.FunctionCode ??= fields[2];
        }

        private string? GetField(string[] fields, Dictionary<string, int> columnMap, string columnName)
        {
            // A missing column, or a row shorter than the column's index, gives null rather than
            // an exception.
            if (!columnMap.TryGetValue(columnName, out int index) || index >= fields.Length)
                return null;

            return CsvToString(fields[index]);
        }
        #endregion

        #region Служебные методы для парсинга CSV
        /// <summary>
        /// Спецификация CSV файла для модуля Modbus Slave.
        /// </summary>
        private Dictionary<string, int> BuildColumnMap(string headerLine) =>
            ParseCsvLine(headerLine)
            .Select((name, idx) => new { Name = name.Trim(), Index = idx })
            .ToDictionary(
                x => x.Name,
                x => x.Index,
                StringComparer.OrdinalIgnoreCase);
        #endregion
        #endregion
    }
}
