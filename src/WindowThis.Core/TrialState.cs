namespace WindowThis.Core;

/// <summary>Result of <see cref="TrialCalculator.Calculate"/>.</summary>
public abstract record TrialState
{
    private TrialState() { }

    /// <summary>No trial was ever started.</summary>
    public sealed record NotStarted : TrialState;

    /// <summary>The trial runs, with whole days left (1 to 14).</summary>
    public sealed record Active(int DaysRemaining) : TrialState;

    /// <summary>The trial has ended.</summary>
    public sealed record Expired : TrialState;
}
