/*
 * Keeps editor view values in memory, grouped by model id and then by key. Store creates a model's
 * group on first use, the typed getters read values back, and Remove drops a whole model's group.
 */
using Modbus.Application.Services.Interfaces;

namespace Modbus.Application.Services;

internal class SessionStorageService : ISessionStorageService
{
	/// <summary>
	/// Each model has its own key-to-value list, so the same key can hold different values for
	/// different models.
	/// </summary>
	private readonly Dictionary<Guid, SortedList<string, object>> _values = new();

	public object? GetAsObject(Guid modelId, string valueKey)
	{
		if (_values.TryGetValue(modelId, out SortedList<string, object> list))
		{
			if (list.TryGetValue(valueKey, out object value))
			{
				return value;
			}
		}

		return null;
	}

	/// <summary>
	/// Only a boxed int matches, so a stored long or the string "5" gives null.
	/// </summary>
	public int? GetAsInt(Guid modelId, string valueKey)
	{
		if (GetAsObject(modelId, valueKey) is int asInt)
		{
			return asInt;
		}

		return null;
	}

	public bool GetAsBool(Guid modelId, string valueKey)
	{
		// Parsing the ToString text means a stored bool true and the string "true" both give true;
		// a missing or unparseable value gives false.
		if (bool.TryParse(GetAsObject(modelId, valueKey)?.ToString(), out bool asBool))
		{
			return asBool;
		}

		return false;
	}

	public string? GetAsString(Guid modelId, string valueKey)
	{
		if (GetAsObject(modelId, valueKey) is string asString)
		{
			return asString;
		}

		return null;
	}

	public void Store(Guid modelId, string valueKey, object value)
	{
		if (_values.TryGetValue(modelId, out SortedList<string, object> list))
		{
			// An existing key is overwritten rather than added twice.
			list[valueKey] = value;
		}
		else
		{
			list = new SortedList<string, object>
			{
				{ valueKey, value },
			};
			_values.Add(modelId, list);
		}
	}

	public void Remove(Guid? modelId)
	{
		// A null or Empty id is ignored.
		if (modelId.HasValue && modelId != Guid.Empty)
		{
			_values.Remove(modelId.Value);
		}
	}
}
