/*
 * Base for editor view models that validate input. Derived classes store error messages per
 * property in a dictionary and raise ErrorsChanged, and the binding layer reads them back through
 * GetErrors and HasErrors. ValidateEmptyOrWhitespace passes the check to the injected validation
 * service and records any failure. GetSimpleErrorTooltip turns the recorded messages for one
 * property into an error tooltip sized from the first message.
 */
using Modbus.Application.Common.Validation;
using Modbus.Application.Services.Interfaces;
using Modbus.Infrastructure.Presentation.Enums;
using Modbus.Infrastructure.Presentation.Extensions;
using Modbus.Infrastructure.Presentation.Utils;
using System.ComponentModel;
using ErrorExtensions = Modbus.Infrastructure.Presentation.Extensions.ToolTipExtensions;
using EditorModule.MessageSystem;

namespace Modbus.Infrastructure.Presentation.ViewModels.Base
{
    /// <summary>
    /// Implements INotifyDataErrorInfo over _errors. Bound controls show a property as invalid
    /// while it has an entry there, until the entry is removed and ErrorsChanged is raised for that
    /// property.
    /// </summary>
    internal class ValidationViewModel : BaseViewModel, INotifyDataErrorInfo
    {
        /// <summary>
        /// Service used for validating individual parameters.
        /// </summary>
        protected readonly IValidationService _validationService;

        /// <summary>
        /// Tracks whether an error-detected notification has already been forwarded upstream.
        /// </summary>
        protected bool _hasNotifiedErrorDetected;

        /// <summary>
        /// Occurs when the validation errors for a property have changed.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        /// <summary>
        /// Gets whether there are any current validation errors.
        /// </summary>
        public virtual bool HasErrors => _errors.Count > 0;

        /// <summary>
        /// Returns the validation errors for the specified property.
        /// </summary>
        /// <param name="propertyName">The name of the property whose errors to return.</param>
        /// <returns>An enumerable of error messages for the specified property.</returns>
        public System.Collections.IEnumerable GetErrors(string? propertyName)
        {
            // A null name or a property with no entry gives an empty sequence, never null.
            if (propertyName == null || !_errors.TryGetValue(propertyName, out var errors))
            {
                return Array.Empty<string>();
            }
            return errors;
        }

        /// <summary>
        /// Raises the ErrorsChanged event for the specified property.
        /// </summary>
        /// <param name="propertyName">The name of the property whose errors have changed.</param>
        protected void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Keyed by property name. HasErrors counts keys, so a key left with an empty list still
        /// reports errors.
        /// </summary>
        protected readonly Dictionary<string, List<string>> _errors = new();

        /// <summary>
        /// Initializes a new instance of the ValidationViewModel class.
        /// </summary>
        /// <param name="validationService">The validation service used for parameter validation.</param>
        protected ValidationViewModel(
            IValidationService validationService,
            IErrorChannel errorChannel) : base(errorChannel)
        {
            _validationService = validationService;
        }

        /// <summary>
        /// Validates the specified input ensuring it is not null or whitespace.
        /// Notifies property errors as needed.
        /// </summary>
        protected ParameterValidationResult ValidateEmptyOrWhitespace(string input, string propertyName, string? labelName = null, bool? notifyProperty = true)
        {
            // The label, when given, names the field in the message, while propertyName stays the
            // dictionary key.
            var validationResult = _validationService.ValidateEmptyOrWhitespace(input, labelName ?? propertyName);
            if (!validationResult.IsSuccess)
            {
                // On failure, any earlier messages for the property are replaced by the single new
                // one. On success nothing is removed, so clearing an earlier error is left to the
                // caller.
                _errors.Remove(propertyName);
                _errors[propertyName] = [validationResult.ErrorMessage ?? string.Empty];
                // A null notifyProperty counts as false, so only true raises ErrorsChanged. Callers
                // that run several checks can pass false and notify once at the end.
                if (notifyProperty.GetValueOrDefault())
                {
                    OnErrorsChanged(propertyName);
                }
            }

            return validationResult;
        }

        /// <summary>
        /// Builds a tooltip object visualising collected errors for a property.
        /// </summary>
        protected object? GetSimpleErrorTooltip(string propertyName)
        {
            if (_errors.TryGetValue(propertyName, out var messages))
            {
                // Width is estimated at 10 units per character with a floor of 248. A 30-character
                // message gives 300, and a 12-character one stays at 248.
                double charRatio = 10.0;
                double minWidth = 248;
                // Exactly two non-null messages are passed as two texts, and only the first one's
                // length sets the width. Any other count shows just the first message, or an empty
                // one if the list is empty.
                if (messages.Count == 2 && messages[0] != null && messages[1] != null)
                {
                    return ErrorExtensions.CreateErrorToolTip(
                                    messages[0],
                                    messages[1],
                                    severity: ErrorToolTipSeverity.Error,
                                    maxWidth: Math.Max(messages[0].Length * charRatio, minWidth));
                }
                else
                {
                    var message = messages.FirstOrDefault() ?? string.Empty;
                    return ErrorExtensions.CreateErrorToolTip(
                                    message,
                                    severity: ErrorToolTipSeverity.Error,
                                    maxWidth: Math.Max(message.Length * charRatio, minWidth));
                }
            }

            return null;
        }
    }
}
