/*
 * Keeps arbitrary values in memory, keyed first by a model Guid and then by a string key, and
 * returns them as object, int, bool or string. Every typed getter goes through GetAsObject, so a
 * missing model, a missing key and a stored null all look the same to callers. Store creates a
 * model's list on first use, and Remove drops all of one model's values at once.
 */
using Modbus.Application.Services.Interfaces;
using System;
using System.Collections.Generic;

namespace Modbus.Application.Services
{
    internal class SessionStorageService : ISessionStorageService
    {
        /// <summary>
        /// The outer key is the model id and each inner SortedList keeps that model's keys in
        /// order. A null key throws ArgumentNullException from the list.
        /// </summary>
        private readonly Dictionary<Guid, SortedList<string, object>> _values = new();

        public object GetAsObject(Guid modelId, string valueKey)
        {
            if (_values.TryGetValue(modelId, out SortedList<string, object> componentInfo))
            {
                if (componentInfo.TryGetValue(valueKey, out object result))
                {
                    return result;
                }
            }

            return null;
        }

        public int? GetAsInt(Guid modelId, string valueKey)
        {
            var value = GetAsObject(modelId, valueKey);
            // Only a boxed int matches; a stored long or the string "5" yields null.
            if (value is int intValue)
            {
                return intValue;
            }

            return null;
        }

        public bool GetAsBool(Guid modelId, string valueKey)
        {
            var value = GetAsObject(modelId, valueKey);

            // Parses the text form, so a stored true and a stored "True" both give true. A missing
            // or unparsable value gives false, never null.
            if (!bool.TryParse(value?.ToString(), out bool result))
            {
                return false;
            }

            return result;
        }

        public string GetAsString(Guid modelId, string valueKey)
        {
            var result = GetAsObject(modelId, valueKey);

            if (result is string s)
            {
                return s;
            }

            return null;
        }

        public void Store(Guid modelId, string valueKey, object value)
        {
            if (_values.TryGetValue(modelId, out SortedList<string, object> componentInfo))
            {
                // An existing key is overwritten, not duplicated.
                componentInfo[valueKey] = value;
            }
            else
            {
                var sortedList = new SortedList<string, object>
                {
                    { valueKey, value }
                };
                _values.Add(modelId, sortedList);
            }
        }

        public void Remove(Guid? modelId)
        {
            // Null and Guid.Empty are ignored rather than looked up.
            if (modelId != null && modelId != Guid.Empty)
            {
                _values.Remove(modelId.Value);
            }
        }
    }

}
