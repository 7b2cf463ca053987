namespace WindowThis.Core;

/// <summary>Kind of usage event.</summary>
public enum UsageEventKind { ViewCreated }

/// <summary>Outcome of the area-display relocation-on-resize decision.</summary>
public enum AreaRelocateOutcome
{
    /// <summary>
    /// Values follow declaration order, so adding a member in the middle renumbers the later ones.
    /// </summary>
    Original,
    Relocated,
    Unavailable
}

/// <summary>Capture mode recorded with usage events.</summary>
public enum UsageCaptureMode
{
    Area,
    Windows
}

/// <summary>Kind of view.</summary>
public enum ViewKind
{
    Area,
    Composition
}

/// <summary>One usage event as uploaded by <see cref="IUsageUploader"/>.</summary>
public sealed record UsageEvent(UsageEventKind Kind, DateTimeOffset OccurredUtc, UsageCaptureMode CaptureMode);
