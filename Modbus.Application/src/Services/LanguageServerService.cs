/*
 * Keeps the read and write expressions of tags and their bitmask bits registered with a language
 * server gateway, so the editor can get completion and diagnostics for them. Each registered
 * expression is tracked by a Guid stored on the Tag or Bitmask, and Guid.Empty means "not
 * registered". Register, update and unregister calls set or reset those Guids. The constructor
 * flag picks one of two layouts. In the slave-device layout there is one read-side field whose
 * channel mode comes from the tag's function code. In the other layout there is always one read
 * field and one write field. Every gateway call is skipped when no gateway is present, and its
 * failure leaves the default result.
 */
using System.Diagnostics;
using System.Collections.Immutable;

using Modbus.Application.Services.Interfaces;
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.Domain.ValueObjects;

using LanguageServerGateway.Contract;

using Modbus.Application.Services.Tags;

namespace Modbus.Application.Services;

/// <summary>
/// Running count and total of elapsed times for one gateway operation; the average is worked out on
/// demand instead of being stored.
/// </summary>
internal class MetricBucket
{
	public int Count { get; private set; }
	public double TotalMilliseconds { get; private set; }

	public void Add(TimeSpan elapsed)
	{
		Count++;
		TotalMilliseconds += elapsed.TotalMilliseconds;
	}

	/// <summary>
	/// The zero check covers an unused bucket; for example, 3 calls totalling 45 ms give 15.
	/// </summary>
	public double AverageMilliseconds => Count == 0 ? 0 : TotalMilliseconds / Count;
}

internal class LsgDebugMetrics
{
	private readonly object _sync = new();
	/// <summary>
	/// One bucket is created up front for every GatewayMetric value, so the indexer in Record
	/// always finds its key.
	/// </summary>
	private readonly Dictionary<GatewayMetric, MetricBucket> _buckets =
		Enum.GetValues<GatewayMetric>().ToDictionary(x => x, _ => new MetricBucket());

	public string Record(GatewayMetric metric, TimeSpan elapsed)
	{
		// The count and the total are updated and read back under one lock, so the returned line
		// shows a matching pair even when several calls arrive at once.
		lock (_sync)
		{
			var bucket = _buckets[metric];
			bucket.Add(elapsed);

			// The name is left-aligned in 17 columns and the count in 5, and the rounded average
			// is right-aligned in 4, so repeated lines line up as a table.
			return
				$"[ModbusLanguageServer] | {GetMetricName(metric),-17} | total_call_count={bucket.Count,-5} | avg_exec_time={FormatMs(bucket.AverageMilliseconds),4}";
		}
	}

	private string GetMetricName(GatewayMetric metric)
	{
		return metric switch
		{
			GatewayMetric.PullDiagnostic => "PullDiagnostic",
			GatewayMetric.GetCompletion => "GetCompletion",
			GatewayMetric.RegisterControl => "RegisterControl",
			GatewayMetric.TextChanged => "TextChanged",
			GatewayMetric.UnregisterControl => "UnregisterControl",
			GatewayMetric.UpdateControl => "UpdateControl",
			_ => metric.ToString(),
		};
	}

	private string FormatMs(double value)
	{
		// AwayFromZero rounds a 2.5 ms average to "3ms", not to the "2ms" that banker's rounding
		// would give.
		return $"{Math.Round(value, MidpointRounding.AwayFromZero):0}ms";
	}
}

internal class LanguageServerService : ILanguageServerService
{
	private readonly ILanguageServerGateway _gateway;
	private readonly ITagConfigurationService _tagConfig;

	private const string BoolDataType = "BOOL";
	private readonly LsgDebugMetrics _metrics = new();
	/// <summary>
	/// True selects the slave-device layout: only LsVariableRead is kept, with its mode taken from
	/// the function code, and any write registration is cleared on update.
	/// </summary>
	private readonly bool _isSlaveDeviceBased;

	public LanguageServerService(ILanguageServerGateway gateway, ITagConfigurationService tagConfig, bool slaveDevice)
	{
		_gateway = gateway;
		_tagConfig = tagConfig;
		_isSlaveDeviceBased = slaveDevice;
	}

	public async Task TextChanged(Guid uid, string allInputText)
	{
		Stopwatch sw = Stopwatch.StartNew();
		try
		{
			// With no gateway the call does nothing, and the same holds for every gateway call in
			// this class.
			if (_gateway is not null)
			{
				await _gateway.TextChanged(uid, allInputText);
			}
		}
		catch (Exception e)
		{
		}
		finally
		{
			sw.Stop();
		}
	}

	public async Task<ImmutableArray<CompletionItem>> GetCompletion(Guid uid, uint position)
	{
		// Starting from Empty means that both a missing gateway and a failed call give an empty
		// list of completions.
		ImmutableArray<CompletionItem> result = ImmutableArray<CompletionItem>.Empty;
		Stopwatch sw = Stopwatch.StartNew();
		try
		{
			if (_gateway is not null)
			{
				result = await _gateway.GetCompletion(uid, position);
			}
		}
		catch (Exception e)
		{
		}
		finally
		{
			sw.Stop();
		}

		return result;
	}

	public async Task<ImmutableArray<Diagnostic>> PullDiagnostic(Guid uid)
	{
		ImmutableArray<Diagnostic> result = ImmutableArray<Diagnostic>.Empty;
		Stopwatch sw = Stopwatch.StartNew();
		try
		{
			if (_gateway is not null)
			{
				result = await _gateway.PullDiagnostic(uid);
			}
		}
		catch (Exception e)
		{
		}
		finally
		{
			sw.Stop();
		}

		return result;
	}

	/// <summary>
	/// Returns null when the configuration gives no function mode for the code, so the caller can
	/// treat that tag as having nothing to register; any mode other than Read or Write throws.
	/// </summary>
	private ChannelMode? GetChannelMode(string functionCode)
	{
		FunctionMode? modeFromFunction = _tagConfig.GetFunctionMode(functionCode);
		if (modeFromFunction is null)
		{
			return null;
		}

		switch (modeFromFunction)
		{
			case FunctionMode.Read:
				return ChannelMode.Read;
			case FunctionMode.Write:
				return ChannelMode.Write;
			default:
				throw new ArgumentOutOfRangeException("mode");
		}
	}

	/// <summary>
	/// An Empty uid leads to a new registration whose Guid is returned, while a set uid is updated
	/// in place and returned unchanged, so callers can always assign the result back.
	/// </summary>
	private async Task<Guid> EnsureFieldRegistered(Guid uid, string dataType, ChannelMode mode, string allText)
	{
		if (uid == Guid.Empty)
		{
			return await RegisterField(dataType, mode, allText);
		}
		else
		{
			await UpdateField(uid, dataType, mode, allText);
			return uid;
		}
	}

	/// <summary>
	/// Returning Empty lets callers reset the stored Guid in the same assignment.
	/// </summary>
	private async Task<Guid> ClearFieldRegistration(Guid uid)
	{
		// Any access to the function codes that don't match should be empty
		await UnregisterUid(uid);
		return Guid.Empty;
	}

	/// <summary>
	/// When the function code maps to no mode, Empty is returned and no gateway call is made.
	/// </summary>
	private async Task<Guid> RegisterSlaveField(string dataType, string functionCode, string allText, string ownerDescription)
	{
		var mode = GetChannelMode(functionCode);
		if (mode == null)
		{
			return Guid.Empty;
		}

		return await RegisterField(dataType, (ChannelMode)mode, allText);
	}

	/// <summary>
	/// If the function code has stopped mapping to a mode, for example after an edit, the existing
	/// registration is removed and Empty is returned; otherwise the field is registered or updated.
	/// </summary>
	private async Task<Guid> EnsureSlaveFieldRegistered(Guid uid, string dataType, string functionCode, string allText, string debugMessage = "")
	{
		var mode = GetChannelMode(functionCode);
		if (mode == null)
		{
			return await ClearFieldRegistration(uid);
		}

		return await EnsureFieldRegistered(uid, dataType, (ChannelMode)mode, allText);
	}

	public async Task RegisterTag(Tag tag)
	{
		if (_isSlaveDeviceBased)
		{
			// In the slave-device layout only the read side is registered, and LsVariableWrite
			// keeps whatever value it had before.
			tag.LsVariableRead = await RegisterSlaveField(tag.DataType, tag.FunctionCode, tag.VariableRead, $"tag {tag}");
		}
		else
		{
			tag.LsVariableRead = await RegisterField(tag.DataType, ChannelMode.Read, tag.VariableRead);
			tag.LsVariableWrite = await RegisterField(tag.DataType, ChannelMode.Write, tag.VariableWrite);
		}


		// Bits are registered only when bitmasks are on and a list exists. Each bit is a BOOL
		// field that uses the parent tag's function code for its mode.
		if (!tag.UsingBitmask)
		{
			return;
		}

		if (tag.Bitmasks == null)
		{
			return;
		}

		foreach (Bitmask bm in tag.Bitmasks)
		{
			if (_isSlaveDeviceBased)
			{
				bm.LsVariableRead = await RegisterSlaveField(BoolDataType, tag.FunctionCode, bm.VariableRead, $"bitmap {bm} for tag {tag}");
			}
			else
			{
				bm.LsVariableRead = await RegisterField(BoolDataType, ChannelMode.Read, bm.VariableRead);
				bm.LsVariableWrite = await RegisterField(BoolDataType, ChannelMode.Write, bm.VariableWrite);
			}
		}
	}

	/// <summary>
	/// Null text is sent as an empty string, and the type id comes from tag configuration with no
	/// Min or Max. If the gateway is missing or the call fails, Empty is returned, which
	/// EnsureFieldRegistered later treats as unregistered, so the next update tries a fresh
	/// registration.
	/// </summary>
	private async Task<Guid> RegisterField(string dataType, ChannelMode mode, string allText)
	{
		if (string.IsNullOrEmpty(allText))
		{
			allText = string.Empty;
		}

		var sw = Stopwatch.StartNew();
		Guid result = Guid.Empty;
		try
		{
			string typeId = _tagConfig.GetTypeId(dataType);
			ChannelProperty props = new()
			{
				TypeName = typeId,
				Mode = mode,
				Max = null,
				Min = null,
			};

			if (_gateway is not null)
			{
				result = await _gateway.RegisterControl(props, allText);
			}
		}
		catch (Exception e)
		{
		}
		finally
		{
			sw.Stop();
		}

		return result;
	}

	/// <summary>
	/// Tags are handled one after another, and progress is reported after each one; for 3 tags it
	/// reports (1,3), (2,3) and (3,3).
	/// </summary>
	public async Task RegisterTagList(IList<Tag> tagList, IProgress<(int, int)> progress = null)
	{
		if (tagList == null || tagList.Count == 0)
		{
			return;
		}

		int total = tagList.Count;
		for (int i = 0; i < total; ++i)
		{
			await RegisterTag(tagList[i]);
			progress?.Report((i + 1, total));
		}
	}

	/// <summary>
	/// An Empty uid stands for no registration, so it is skipped without a gateway call.
	/// </summary>
	private async Task UnregisterUid(Guid uid)
	{
		if (uid == Guid.Empty)
		{
			return;
		}

		Stopwatch sw = Stopwatch.StartNew();
		try
		{
			if (_gateway is not null)
			{
				await _gateway.UnregisterControl(uid);
			}
		}
		catch (Exception e)
		{
		}
		finally
		{
			sw.Stop();
		}
	}

	private async Task UnregisterTagBitmask(Tag tag)
	{
		if (tag.Bitmasks == null)
		{
			return;
		}

		foreach (Bitmask bm in tag.Bitmasks)
		{
			// Each Guid is reset right after it is unregistered, so calling this again makes no
			// further gateway calls.
			await UnregisterUid(bm.LsVariableWrite);
			bm.LsVariableWrite = Guid.Empty;

			await UnregisterUid(bm.LsVariableRead);
			bm.LsVariableRead = Guid.Empty;
		}
	}

	/// <summary>
	/// Bitmask registrations are removed whether or not UsingBitmask is set, so no bit registration
	/// is left behind.
	/// </summary>
	public async Task UnregisterTag(Tag tag)
	{
		await UnregisterUid(tag.LsVariableWrite);
		tag.LsVariableWrite = Guid.Empty;

		await UnregisterUid(tag.LsVariableRead);
		tag.LsVariableRead = Guid.Empty;

		await UnregisterTagBitmask(tag);
	}

	public async Task UnregisterTagList(IList<Tag> tagList, IProgress<(int, int)> progress = null)
	{
		if (tagList == null || tagList.Count == 0)
		{
			return;
		}

		int total = tagList.Count;
		for (int i = 0; i < total; ++i)
		{
			await UnregisterTag(tagList[i]);
			progress?.Report((i + 1, total));
		}
	}

	/// <summary>
	/// Takes the same steps as RegisterField, but sends an update for an existing uid and returns
	/// nothing.
	/// </summary>
	private async Task UpdateField(Guid uid, string dataType, ChannelMode mode, string allText)
	{
		if (string.IsNullOrEmpty(allText))
		{
			allText = string.Empty;
		}

		var sw = Stopwatch.StartNew();
		try
		{
			string typeId = _tagConfig.GetTypeId(dataType);
			ChannelProperty props = new()
			{
				TypeName = typeId,
				Mode = mode,
				Max = null,
				Min = null,
			};

			if (_gateway is not null)
			{
				await _gateway.UpdateControl(uid, props, allText);
			}
		}
		catch (Exception e)
		{
		}
		finally
		{
			sw.Stop();
		}
	}

	private async Task UpdateTagBitmask(Tag tag)
	{
		if (tag.Bitmasks == null)
		{
			return;
		}

		foreach (Bitmask bm in tag.Bitmasks)
		{
			if (_isSlaveDeviceBased)
			{
				bm.LsVariableRead = await EnsureSlaveFieldRegistered(bm.LsVariableRead, BoolDataType, tag.FunctionCode, bm.VariableRead, $"bitmap {bm} for tag {tag}");
				// The slave-device layout keeps no write field, so any stored write Guid is
				// unregistered and reset to Empty.
				bm.LsVariableWrite = await ClearFieldRegistration(bm.LsVariableWrite);
			}
			else
			{
				bm.LsVariableRead = await EnsureFieldRegistered(bm.LsVariableRead, BoolDataType, ChannelMode.Read, bm.VariableRead);
				bm.LsVariableWrite = await EnsureFieldRegistered(bm.LsVariableWrite, BoolDataType, ChannelMode.Write, bm.VariableWrite);
			}
		}
	}

	/// <summary>
	/// Brings an already registered tag in line with its current values, registering, updating or
	/// removing each field as needed, and then updates or removes its bits.
	/// </summary>
	public async Task UpdateTagRegistration(Tag tag)
	{
		if (_isSlaveDeviceBased)
		{
			tag.LsVariableRead = await EnsureSlaveFieldRegistered(tag.LsVariableRead, tag.DataType, tag.FunctionCode, tag.VariableRead, $"tag {tag}");
			tag.LsVariableWrite = await ClearFieldRegistration(tag.LsVariableWrite);
		}
		else
		{
			tag.LsVariableRead = await EnsureFieldRegistered(tag.LsVariableRead, tag.DataType, ChannelMode.Read, tag.VariableRead);
			tag.LsVariableWrite = await EnsureFieldRegistered(tag.LsVariableWrite, tag.DataType, ChannelMode.Write, tag.VariableWrite);
		}

		// When bitmasks are turned off, the registrations of the bits are removed and their Guids
		// are reset.
		if (tag.UsingBitmask)
		{
			await UpdateTagBitmask(tag);
		}
		else
		{
			await UnregisterTagBitmask(tag);
		}
	}
}
