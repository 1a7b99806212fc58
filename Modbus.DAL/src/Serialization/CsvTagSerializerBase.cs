/*
 * Shared base for the tag CSV formats. Export writes a semicolon-joined header from GetHeaders and
 * then, for each tag, its main row followed at once by its bit rows, leaving the row layout to
 * subclasses. Import is left entirely to subclasses, which use the static helpers here to split
 * quoted lines, recognise bit rows written as "address.bitName", pull a numeric index from the bit
 * name and map blank cells to null. EscapeCsvField on export and ParseCsvLine on import follow the
 * same quoting rule, so a field containing ";" or quotes survives a round trip.
 */
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;
using System.Collections.Immutable;
using System.Text;
using TargetParser;

namespace Modbus.DAL.Serialization
{
    /// <summary>
    /// Базовый класс для CSV сериализации тегов с минимальным функционалом.
    /// Содержит общую логику для обоих стратегий: Master и Slave устройства.
    /// </summary>
    internal abstract class CsvTagSerializerBase
    {
        /// <summary>
        /// Получает заголовки колонок CSV для специфичной стратегии устройства.
        /// </summary>
        /// <returns>Массив строк с названиями колонок CSV для стратегии</returns>
        public abstract string[] GetHeaders();

        /// <summary>
        /// Экспортирует тег в CSV формат в зависимости от стратегии.
        /// </summary>
        /// <param name="tags">Теги для экспорта</param>
        /// <returns>CSV строка с данными тегов</returns>
        public virtual string Export(IEnumerable<Tag> tags)
        {
            StringBuilder csv = new();
            // The header comes from the subclass, so its column order must match the order in
            // which the subclass writes each row.
            csv.AppendLine(string.Join(";", GetHeaders()));

            foreach (Tag tag in tags)
            {
                // Bit rows follow their parent row directly, so a file keeps each tag's bits
                // grouped under it.
                ExportMainTag(csv, tag);
                ExportActiveBitmasks(csv, tag);
            }

            return csv.ToString();
        }

        /// <summary>
        /// Экспортирует один тег в StringBuilder в формат CSV.
        /// </summary>
        /// <param name="sb">StringBuilder для добавления строки тега</param>
        /// <param name="tag">Тег для экспорта</param>
        protected abstract void ExportMainTag(StringBuilder sb, Tag tag);

        /// <summary>
        /// Экспортирует активные битовые маски тега в StringBuilder в формат CSV.
        /// </summary>
        /// <param name="sb">StringBuilder для добавления строки битовой маски</param>
        /// <param name="tag">Тег для экспорта битмасок</param>
        protected abstract void ExportActiveBitmasks(StringBuilder sb, Tag tag);

        /// <summary>
        /// Импортирует теги из CSV строки в зависимости от стратегии.
        /// </summary>
        /// <param name="csv">CSV строка с данными тегов</param>
        /// <param name="channels">Каналы с конфигурацией битовых масок по типам данных</param>
        /// <returns>Коллекция импортированных тегов</returns>
        public abstract IReadOnlyCollection<Tag> Import(string csv, IReadOnlyList<Channel> channels);

        #region Функционал общий для всех реализаций CSV сериализаторов
        #region Общие методы обработки CSV данных и конвертации
        /// <summary>
        /// Конвертирует строку в формат для CSV, гарантируя отсутствие null.
        /// </summary>
        /// <param name="value">Исходная строка</param>
        /// <returns>Строка без null, готовая для CSV</returns>
        protected static string StringToCsv(string value) => value ?? "";

        /// <summary>
        /// Конвертирует CSV строку обратно в nullable строку для объекта.
        /// </summary>
        /// <param name="value">CSV строка</param>
        /// <returns>Nullable строка или null для пустых значений</returns>
        protected static string? CsvToString(string value) => string.IsNullOrWhiteSpace(value) ? null : value;
        #endregion

        #region Общий функционал работы с Bitmask
        /// <summary>
        /// Создает битмаски для тега на основе конфигурации по типу данных.
        /// Общий метод для обоих стратегий, так как логика создания идентична.
        /// </summary>
        /// <param name="dataType">Тип данных тега</param>
        /// <param name="bitmaskConfigsByType">Конфигурация битмасок по типам данных</param>
        /// <returns>Неизменяемый список битмасок или null если битмаски не поддерживаются</returns>
        protected static System.Collections.Immutable.ImmutableList<Domain.ValueObjects.Bitmask>? CreateBitmasksForTag(
            string dataType, 
            Dictionary<string, Dictionary<string, string>> bitmaskConfigsByType)
        {
            // Returns null, not an empty list, when the type is empty, has no configuration, or
            // its configuration has no entries.
            if (string.IsNullOrEmpty(dataType) || 
                !bitmaskConfigsByType.TryGetValue(dataType, out Dictionary<string, string>? typeBitmasks) || 
                typeBitmasks.Count == 0)
            {
                return null;
            }

            List<Domain.ValueObjects.Bitmask> bitmasks = new();
            foreach ((string bitNumber, string description) in typeBitmasks)
            {
                // Keys that are not integers are skipped; for example {"3":"a","x":"b","1":"c"}
                // gives bitmasks with indices 1 and 3.
                if (!int.TryParse(bitNumber, out int index))
                    continue;
                    
                bitmasks.Add(new Domain.ValueObjects.Bitmask(index, description));
            }

            // Sorting by index makes the result independent of the dictionary's enumeration order.
            return bitmasks
                .OrderBy(b => b.Index)
                .ToImmutableList();
        }

        /// <summary>
        /// Пытается извлечь информацию о бите из поля адреса (например "100.bit0").
        /// Общий метод для обработки bit адресов от обеих стратегий.
        /// </summary>
        /// <param name="addressField">Поле адреса для парсинга</param>
        /// <param name="tagAddress">Извлеченный адрес тега</param>
        /// <param name="bitName">Извлеченное имя бита</param>
        /// <returns>True если адрес содержит bit информацию</returns>
        protected static bool TryParseBitAddress(string addressField, out int tagAddress, out string bitName)
        {
            tagAddress = 0;
            bitName = string.Empty;
            
            // Splits at the first dot: "100.bit0" gives address 100 and bit name "bit0", while
            // "100.a.b" gives bit name "a.b".
            int dotIndex = addressField.IndexOf('.');
            // No dot means the field is a main-tag address.
            if (dotIndex == -1) return false;
            
            string tagAddressString = addressField[..dotIndex];
            bitName = addressField[(dotIndex + 1)..];
            
            // When the part before the dot is not an integer, the method returns false with
            // tagAddress 0, and callers treat the row as a main tag.
            return int.TryParse(tagAddressString, out tagAddress);
        }

        /// <summary>
        /// Извлекает номер бита из имени бита (например "bit0" -> 0).
        /// Общий метод для обработки bit индексов от обеих стратегий.
        /// </summary>
        /// <param name="bitName">Имя бита</param>
        /// <returns>Индекс бита</returns>
        protected static int ExtractBitIndex(string bitName)
        {
            // Takes the first space-separated token that parses as an integer: "Bit 5" gives 5,
            // and a name with no such token, such as "bit7", falls back to 0.
            string[] parts = bitName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                if (int.TryParse(part, out int bitIndex))
                    return bitIndex;
            }
            return 0;
        }

        /// <summary>
        /// A bit row carries the bit's name only, so its index is taken from the key under which
        /// the tag type's bitmask configuration lists that name; unlisted names keep the index
        /// ExtractBitIndex gave.
        /// </summary>
        protected static void IndexBitsByConfig(Tag tag, Dictionary<string, Dictionary<string, string>> bitmaskConfigsByType)
        {
            if (tag.Bitmasks is null || string.IsNullOrEmpty(tag.DataType) || !bitmaskConfigsByType.TryGetValue(tag.DataType, out var config))
                return;
            tag.Bitmasks = [.. tag.Bitmasks.Select(b => new Domain.ValueObjects.Bitmask(
                config.FirstOrDefault(c => c.Value == b.Address).Key is string key && int.TryParse(key, out int index) ? index : b.Index,
                b.Address, b.VariableRead, b.VariableWrite, b.Comment, b.FunctionCode)).OrderBy(b => b.Index)];
        }

        /// <summary>
        /// Форматирует адрес бита в формат "адрес.имя_бита" для CSV.
        /// Общий метод для экспорта bit адресов обеих стратегий.
        /// </summary>
        /// <param name="tagAddress">Адрес тега</param>
        /// <param name="bitName">Имя бита</param>
        /// <returns>Отформатированный адрес бита</returns>
        protected static string FormatBitAddress(int tagAddress, string bitName) =>
            tagAddress.ToString(System.Globalization.CultureInfo.InvariantCulture) + "." + bitName;
        #endregion

        #region Общие утилиты работы с CSV парсингом
        /// <summary>
        /// Экранирует поле для CSV файла, если оно содержит специальные символы.
        /// </summary>
        /// <param name="field">Исходное поле</param>
        /// <returns>Экранированное поле</returns>
        protected static string EscapeCsvField(string field)
        {
            // Null comes back as null, which string.Join writes as an empty cell.
            if (string.IsNullOrEmpty(field)) return field;

            if (field.Contains(';') || field.Contains('"') || field.Contains('\n') || field.Contains('\r'))
            {
                // Quotes are doubled and the whole field is wrapped, so a;"b becomes "a;""b",
                // which ParseCsvLine reads back as a;"b.
                field = field.Replace("\"", "\"\"");
                return $"\"{field}\"";
            }

            return field;
        }

        /// <summary>
        /// Разбирает CSV строку на поля с учетом экранирования.
        /// </summary>
        /// <param name="line">CSV строка для парсинга</param>
        /// <returns>Массив полей CSV</returns>
        /// <remarks>
        /// Поддерживает экранирование кавычками и экранированные кавычки внутри полей.
        /// Корректно обрабатывает точки с запятой внутри кавычек.
        /// </remarks>
        protected static string[] ParseCsvLine(string line)
        {
            List<string> fields = [];
            StringBuilder currentField = new();
            bool inQuotes = false;

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];

                // A quote outside quoting opens a quoted section wherever it appears in the field,
                // not only at its start, and the quote itself is not kept.
                if (c == '"' && !inQuotes)
                {
                    inQuotes = true;
                }
                else if (c == '"' && inQuotes)
                {
                    // Inside quotes, a doubled quote yields one literal quote and skips the
                    // second; a single quote closes quoting.
                    if (i + 1 < line.Length && line[i + 1] == '"')
                    {
                        currentField.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else if (c == ';' && !inQuotes)
                {
                    // Only semicolons outside quotes end a field, so the line a;"b;c" splits into
                    // a and b;c.
                    fields.Add(currentField.ToString());
                    currentField.Clear();
                }
                else
                {
                    currentField.Append(c);
                }
            }

            // The last field is always added, so an empty line gives one empty field and a
            // trailing semicolon gives a trailing empty field; an unclosed quote simply runs to
            // the end of the line.
            fields.Add(currentField.ToString());
            return fields.ToArray();
        }
        #endregion

        #endregion
    }
}
