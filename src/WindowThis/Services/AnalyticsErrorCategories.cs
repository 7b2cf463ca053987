/*
 * Reduces free-text ErrorLog contexts to a small fixed set of category strings using
 * case-insensitive substring checks.
 */
namespace WindowThis.Services;

/// <summary>Maps sanitized ErrorLog contexts to low-cardinality error_category enums.</summary>
internal static class AnalyticsErrorCategories
{
    public static string FromContext(string? context)
    {
        if (string.IsNullOrWhiteSpace(context))
        {
            return "application_error";
        }

        // The checks run top to bottom and the first match wins, so their order decides overlaps.
        // For example, "Failed to read activation file" is lowercased, matches "activation" and
        // yields licensing_error. "Analytics capture failed" matches none of the earlier checks
        // and ends at analytics_error.
        var normalized = context.ToLowerInvariant();

        if (normalized.Contains("pick windows"))
        {
            return "pick_windows_failed";
        }

        if (normalized.Contains("re-capture", StringComparison.Ordinal)
            || normalized.Contains("recapture", StringComparison.Ordinal))
        {
            return "recapture_failed";
        }

        if (normalized.Contains("select area", StringComparison.Ordinal)
            || normalized.Contains("create window", StringComparison.Ordinal))
        {
            return "create_output_failed";
        }

        if (normalized.Contains("license", StringComparison.Ordinal)
            || normalized.Contains("activation", StringComparison.Ordinal))
        {
            return "licensing_error";
        }

        if (normalized.Contains("unhandled ui", StringComparison.Ordinal))
        {
            return "unhandled_ui_exception";
        }

        if (normalized.Contains("usage event", StringComparison.Ordinal)
            || normalized.Contains("analytics", StringComparison.Ordinal))
        {
            return "analytics_error";
        }

        return "application_error";
    }
}
