// Stand-in for the editor's language server: a gateway that knows a fixed list of variable names,
// read from a plain text file (one name a line) whose path the host passes in. It keeps each
// registered control's text, completes the word at the caret from the known names and reports an
// Error diagnostic for each name in the text that it does not know.
using System.Collections.Concurrent;
using System.Collections.Immutable;
using LanguageServerGateway.Contract;

namespace LanguageServerGateway;

public sealed class VariableListGateway : ILanguageServerGateway
{
    private const string VariableKind = "variable";

    private readonly ImmutableArray<string> _names;
    private readonly HashSet<string> _nameSet;
    private readonly ConcurrentDictionary<Guid, Control> _controls = new();

    private sealed record Control(ChannelProperty Property, string Text);

    /// <param name="namesFilePath">Text file with one variable name a line; a missing file gives no names.</param>
    public VariableListGateway(string namesFilePath)
    {
        _names = File.Exists(namesFilePath)
            ? File.ReadAllLines(namesFilePath).Select(x => x.Trim()).Where(x => x.Length > 0).Distinct()
                .Order(StringComparer.Ordinal).ToImmutableArray()
            : ImmutableArray<string>.Empty;
        _nameSet = new HashSet<string>(_names, StringComparer.Ordinal);
    }

    public Task<Guid> RegisterControl(ChannelProperty property, string text)
    {
        var id = Guid.NewGuid();
        _controls[id] = new Control(property, text ?? string.Empty);
        return Task.FromResult(id);
    }

    public Task UpdateControl(Guid controlId, ChannelProperty property, string text)
    {
        _controls[controlId] = new Control(property, text ?? string.Empty);
        return Task.CompletedTask;
    }

    public Task UnregisterControl(Guid controlId)
    {
        _controls.TryRemove(controlId, out _);
        return Task.CompletedTask;
    }

    public Task TextChanged(Guid controlId, string text)
    {
        _controls[controlId] = Get(controlId) with { Text = text ?? string.Empty };
        return Task.CompletedTask;
    }

    public Task<ImmutableArray<CompletionItem>> GetCompletion(Guid controlId, uint position)
    {
        var text = Get(controlId).Text;
        var end = (int)Math.Min(position, (uint)text.Length);
        var start = end;
        while (start > 0 && IsNameChar(text[start - 1]))
        {
            start--;
        }

        var word = text[start..end];
        return Task.FromResult(_names
            .Where(x => x.StartsWith(word, StringComparison.OrdinalIgnoreCase))
            .Select(x => new CompletionItem(null, x, VariableKind))
            .ToImmutableArray());
    }

    public Task<ImmutableArray<Diagnostic>> PullDiagnostic(Guid controlId)
    {
        var diagnostics = ImmutableArray.CreateBuilder<Diagnostic>();
        foreach (var name in Names(Get(controlId).Text))
        {
            if (!_nameSet.Contains(name))
            {
                diagnostics.Add(new Diagnostic(DiagnosticSeverity.Error, $"Unknown variable '{name}'"));
            }
        }

        return Task.FromResult(diagnostics.ToImmutable());
    }

    private Control Get(Guid controlId) =>
        _controls.TryGetValue(controlId, out var control)
            ? control
            : throw new KeyNotFoundException($"Control {controlId} is not registered");

    private static bool IsNameChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '.';

    /// <summary>The names in an expression: runs of name characters that do not start with a digit.</summary>
    private static IEnumerable<string> Names(string text)
    {
        var i = 0;
        while (i < text.Length)
        {
            if (!IsNameChar(text[i]))
            {
                i++;
                continue;
            }

            var start = i;
            while (i < text.Length && IsNameChar(text[i]))
            {
                i++;
            }

            if (!char.IsDigit(text[start]))
            {
                yield return text[start..i];
            }
        }
    }
}
