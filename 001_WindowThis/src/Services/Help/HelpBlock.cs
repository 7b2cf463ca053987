namespace WindowThis.Services.Help;

/// <summary>
/// Number is optional and defaults to null when a block has none.
/// </summary>
public sealed record HelpBlock(HelpBlockKind Kind, string Text, int? Number = null);
