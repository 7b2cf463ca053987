namespace WindowThis;

/// <summary>
/// The answer given in <see cref="SavedAreaRelocateWindow"/>. <see cref="None"/> (the default)
/// means the dialog closed without an answer, which callers treat as Cancel.
/// </summary>
public enum SavedAreaRelocateChoice
{
    None,
    OpenAtPosition,
    PickNewArea,
    Cancel
}
