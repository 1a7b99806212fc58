// Stand-in for the contract of the editor's language server gateway (LanguageServerGateway.Contract):
// the calls a plug-in makes for the variable expressions typed in its cells, and what comes back.
using System.Collections.Immutable;

namespace LanguageServerGateway.Contract;

public interface ILanguageServerGateway
{
    /// <summary>Registers a control (a cell holding a variable expression); returns its id.</summary>
    Task<Guid> RegisterControl(ChannelProperty property, string text);

    Task UpdateControl(Guid controlId, ChannelProperty property, string text);

    Task UnregisterControl(Guid controlId);

    Task TextChanged(Guid controlId, string text);

    /// <summary>Completions for the word that ends at position in the control's text.</summary>
    Task<ImmutableArray<CompletionItem>> GetCompletion(Guid controlId, uint position);

    Task<ImmutableArray<Diagnostic>> PullDiagnostic(Guid controlId);
}

public enum ChannelMode
{
    Read,
    Write
}

/// <summary>The channel a control's expression is bound to: its type id and direction.</summary>
public sealed class ChannelProperty
{
    public string TypeName { get; init; } = string.Empty;

    public ChannelMode Mode { get; init; }

    public string? Min { get; init; }

    public string? Max { get; init; }
}

public sealed record CompletionItem(string? ImageSource, string Name, string Type);

public enum DiagnosticSeverity
{
    Error,
    Warning,
    Information,
    Hint
}

public readonly record struct Diagnostic(DiagnosticSeverity Severity, string Message);
