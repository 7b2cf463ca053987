using System.Net.Http;
using System.Net.Http.Json;

namespace WindowThis.Services;

/// <summary>Sends one event to PostHog's capture endpoint.</summary>
public sealed class PostHogAnalyticsClient
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>
    /// Sends nothing without an API key. A refused request throws; <see cref="AnalyticsService"/>
    /// catches and logs it.
    /// </summary>
    public async Task CaptureAsync(string eventName, Dictionary<string, object?> properties)
    {
        var apiKey = AnalyticsConfig.PostHogApiKey;
        if (apiKey is null)
        {
            return;
        }

        var payload = new Dictionary<string, object?>
        {
            ["api_key"] = apiKey,
            ["event"] = eventName,
            ["distinct_id"] = AnalyticsDistinctIdStore.Instance.Id,
            ["properties"] = properties,
            ["timestamp"] = DateTimeOffset.UtcNow.ToString("o"),
        };

        using var response = await Http
            .PostAsJsonAsync($"{AnalyticsConfig.PostHogHost}/capture/", payload)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
    }
}
