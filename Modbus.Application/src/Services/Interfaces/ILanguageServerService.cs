/*
 * Asynchronous editor language support keyed by one Guid per input. The full current text is sent
 * on each change, and completion at a character position and diagnostics are then requested for
 * the same Guid.
 */
using LanguageServerGateway.Contract;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Modbus.Application.Services.Interfaces
{
    internal interface ILanguageServerService
    {
        Task TextChanged(Guid uid, string allInputText);
        Task<ImmutableArray<CompletionItem>> GetCompletion(Guid uid, uint position);
        Task<ImmutableArray<Diagnostic>> PullDiagnostic(Guid uid);

        Task RegisterTag(Domain.ValueObjects.Tag tag);
        /// <summary>
        /// The list variants can report progress as current and total counts; the progress argument
        /// may be omitted.
        /// </summary>
        Task RegisterTagList(IList<Domain.ValueObjects.Tag> tagList, IProgress<(int current, int total)> progress = null);

        Task UnregisterTag(Domain.ValueObjects.Tag tag);
        Task UnregisterTagList(IList<Domain.ValueObjects.Tag> tagList, IProgress<(int current, int total)> progress = null);

        Task UpdateTagRegistration(Domain.ValueObjects.Tag tag);
    }
}
