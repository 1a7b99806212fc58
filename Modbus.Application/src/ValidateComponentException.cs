/*
 * Collects the failed parameter checks of one component and turns them into a project error
 * report. Callers create the exception, feed each check result to AddError, which keeps only
 * failures, and set PluginName and ComponentName. They then use NoErrors to decide whether to
 * throw, and call CreateUserProjectResult to build the report. Each error in the report points
 * back to this exception as its source.
 */
using System.Runtime.InteropServices;

using EditorModule.MessageSystem;

using Modbus.Application.Common.Validation;

namespace Modbus.Application;

/// <summary>
/// Exception thrown during component validation containing a list of validation errors.
/// </summary>
internal class ValidateComponentException : Exception
{
	/// <summary>
	/// Gets a value indicating whether there are no errors in the exception.
	/// </summary>
	public bool NoErrors => ErrorList.Count == 0;

	/// <summary>
	/// Gets or sets the name of the plugin.
	/// </summary>
	public string PluginName { get; set; } = "Unknown";

	/// <summary>
	/// Gets or sets the name of the component.
	/// </summary>
	public string ComponentName { get; set; } = "Unknown";

	/// <summary>
	/// Gets the list of parameter validation results.
	/// </summary>
	public List<ParameterValidationResult> ErrorList { get; } = new();

	/// <summary>
	/// Initializes a new instance of the <see cref="ValidateComponentException"/> class.
	/// </summary>
	public ValidateComponentException()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ValidateComponentException"/> class with a specified error message.
	/// </summary>
	/// <param name="message">The message that describes the error.</param>
	public ValidateComponentException(string message)
		: base(message)
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ValidateComponentException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
	/// </summary>
	/// <param name="message">The error message that explains the reason for the exception.</param>
	/// <param name="inner">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
	public ValidateComponentException(string message, Exception inner)
		: base(message, inner)
	{
	}

	/// <summary>
	/// Creates a user project error result from the validation errors.
	/// </summary>
	/// <returns>A <see cref="UserProjectErrorResult"/> containing the list of user project errors.</returns>
	public UserProjectErrorResult CreateUserProjectResult()
	{
		// Each failed check becomes one report entry, in the order it was added.
		List<UserProjectError> errors = new();
		foreach (ParameterValidationResult item in ErrorList)
		{
			// Null or empty messages and help texts both become string.Empty, so no report entry
			// carries a null string.
			string msg = string.IsNullOrEmpty(item.ErrorMessage) ? string.Empty : item.ErrorMessage;
			string help = string.IsNullOrEmpty(item.HelpMessage) ? string.Empty : item.HelpMessage;
			// Every entry gets the Compilation category and keeps the numeric code of its check
			// result.
			errors.Add(new UserProjectError(msg, help, new ErrorCode(ErrorCategory.Compilation, item.ErrorCode), this));
		}

		// The array from ToArray is referenced nowhere else, so wrapping it with
		// ImmutableCollectionsMarshal leaves no writable handle to the report's contents. An empty
		// ErrorList gives an empty report that still names the plugin and component.
		return new UserProjectErrorResult(ImmutableCollectionsMarshal.AsImmutableArray(errors.ToArray()), PluginName, ComponentName);
	}

	/// <summary>
	/// Adds a validation result to the error list if it represents a failure.
	/// </summary>
	/// <param name="result">The validation result to add.</param>
	public void AddError(ParameterValidationResult result)
	{
		// The property pattern also rejects a null result, so only non-null failures are kept and
		// NoErrors stays true until the first failure arrives.
		if (result is
		    {
			    IsSuccess: false,
		    })
		{
			ErrorList.Add(result);
		}
	}
}
