/*
 * Supplies one persisted random identifier for analytics, created the first time it is needed and
 * read back from settings afterward.
 */
namespace WindowThis.Services;

public sealed class AnalyticsDistinctIdStore
{
    public static AnalyticsDistinctIdStore Instance { get; } = new();

    public string Id { get; private set; } = "";

    private AnalyticsDistinctIdStore()
    {
    }

    /// <summary>
    /// Call this before reading Id, which stays empty until then. A blank stored value is replaced
    /// with a new GUID and saved immediately.
    /// </summary>
    public void Ensure()
    {
        var id = SettingsService.Current.AnalyticsDistinctId;

        if (string.IsNullOrWhiteSpace(id))
        {
            id = Guid.NewGuid().ToString("D");
            SettingsService.Current.AnalyticsDistinctId = id;
            SettingsService.Save();
        }

        Id = id;
    }
}
