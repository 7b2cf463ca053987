/*
 * Resolves the analytics API key and host on every property read, so environment variables
 * override the compiled-in values without needing a restart.
 */
namespace WindowThis.Services;

/// <summary>
/// Runtime PostHog credentials. Override per-session with
/// <c>WINDOWTHIS_POSTHOG_API_KEY</c>; leave the placeholder empty to disable at runtime.
/// </summary>
public static class AnalyticsConfig
{
    public const string DefaultPostHogHost = "https://eu.i.posthog.com";
    public const string PostHogPrivacyUrl = "https://posthog.com/privacy";

    public const string PostHogApiKeyPlaceholder =
        "YOUR_POSTHOG_PROJECT_API_KEY";

    public static string? PostHogApiKey
    {
        get
        {
            var environmentKey = Environment.GetEnvironmentVariable("WINDOWTHIS_POSTHOG_API_KEY");

            // A set variable wins after trimming. A whitespace-only variable counts as unset and
            // falls through to the constant.
            if (!string.IsNullOrWhiteSpace(environmentKey))
            {
                return environmentKey.Trim();
            }

            return string.IsNullOrWhiteSpace(PostHogApiKeyPlaceholder)
                ? null
                : PostHogApiKeyPlaceholder;
        }
    }

    public static string PostHogHost
    {
        get
        {
            var environmentHost = Environment.GetEnvironmentVariable("WINDOWTHIS_POSTHOG_HOST");

            // A blank or unset variable yields the default host. Otherwise the value is trimmed
            // and any trailing '/' characters are removed.
            return string.IsNullOrWhiteSpace(environmentHost)
                ? DefaultPostHogHost
                : environmentHost.Trim().TrimEnd('/');
        }
    }

    public static bool IsPostHogConfigured =>
        !string.IsNullOrWhiteSpace(PostHogApiKey);
}
