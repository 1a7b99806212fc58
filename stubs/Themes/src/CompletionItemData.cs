// Stand-in for the editor theme's CompletionItemData (Galtenix.Themes.Controls.CompletionBox): one
// entry of a completion box's list.
namespace Galtenix.Themes.Controls.CompletionBox;

public sealed record CompletionItemData(string? ImageSource, string Name, string Type, object? Extra);
