/*
 * Sends anonymous usage events to the analytics backend without blocking callers. Each Track
 * method returns at once when the user has opted out or no API key is configured; otherwise it
 * builds a property dictionary and passes it to CaptureSafe. CaptureSafe starts the send and
 * records its task in a pending list shared under a lock. Finished sends prune that list, and
 * FlushAsync takes whatever remains so a caller can wait for it up to a timeout. Failures are
 * logged without writing to disk and never reach the caller.
 */
using System.Runtime.InteropServices;
using WindowThis.Core;
using WindowThis.Models;

namespace WindowThis.Services;

public sealed class AnalyticsService
{
    public static AnalyticsService Instance { get; } = new();

    private readonly PostHogAnalyticsClient _client = new();
    private readonly object _pendingLock = new();
    private readonly List<Task> _pending = [];

    private AnalyticsService()
    {
    }

    /// <summary>
    /// This is re-evaluated on every access, so a change to the sharing setting takes effect on the
    /// next event.
    /// </summary>
    public static bool IsCollectionEnabled =>
        SettingsService.Current.ShareAnonymousUsageAnalytics
        && AnalyticsConfig.IsPostHogConfigured;

    public void TrackApplicationLaunch()
    {
        if (!IsCollectionEnabled)
        {
            return;
        }

        var appVersion = System.Reflection.Assembly
            .GetExecutingAssembly()
            .GetName()
            .Version?.ToString(3) ?? "unknown";

        // The returned task is discarded here because completion is tracked through _pending
        // instead.
        _ = CaptureSafe("application_launch", new Dictionary<string, object?>
        {
            ["app_version"] = appVersion,
            ["os_version"] = Environment.OSVersion.Version.ToString(),
            ["os_platform"] = RuntimeInformation.OSDescription,
        });
    }

    public void TrackScreenView(string screen)
    {
        if (!IsCollectionEnabled)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(screen))
        {
            return;
        }

        // Screen names are trimmed and lowercased, so " Settings " and "settings" count as the
        // same screen.
        _ = CaptureSafe("screen_viewed", new Dictionary<string, object?>
        {
            ["screen"] = screen.Trim().ToLowerInvariant(),
        });
    }

    public void TrackCaptureCompleted(
        UsageCaptureMode mode,
        CaptureRegion region,
        int combinedWindowCount,
        bool fromSavedView)
    {
        if (!IsCollectionEnabled)
        {
            return;
        }

        var settings = SettingsService.Current;
        var size = ViewSizeMeasurer.Measure(region);
        var metrics = MonitorMetrics.GetDesktopMetrics();
        var entitlements = EntitlementService.Instance.Current;
        // Only editions with a pixel cap can be over it. Without MaxViewPixels the flag is false
        // and SelectionFeedback is never called.
        var overFreeLimit = entitlements.MaxViewPixels.HasValue
            && SelectionFeedback.IsOverFreeLimit(size, entitlements);

        // The window count is reported only for Windows mode and is forced to 0 otherwise. The raw
        // region size is sent alongside the normalized size.
        _ = CaptureSafe("capture_completed", new Dictionary<string, object?>
        {
            ["mode"] = mode.ToString(),
            ["combined_window_count"] = mode == UsageCaptureMode.Windows
                ? combinedWindowCount
                : 0,
            ["from_saved_view"] = fromSavedView,
            ["capture_engine"] = CaptureSettings.Engine.ToString(),
            ["show_cursor"] = settings.ShowCursor,
            ["frame_rate"] = settings.FrameRate,
            ["width"] = region.Width,
            ["height"] = region.Height,
            ["normalized_width"] = size.NormalizedWidth,
            ["normalized_height"] = size.NormalizedHeight,
            ["monitor_count"] = metrics.MonitorCount,
            ["largest_monitor_width"] = metrics.LargestWidth,
            ["largest_monitor_height"] = metrics.LargestHeight,
            ["edition"] = EntitlementService.Instance.Edition.ToString(),
            ["over_free_limit"] = overFreeLimit,
        });
    }

    public void TrackErrorCategory(string? context)
    {
        if (!IsCollectionEnabled)
        {
            return;
        }

        _ = CaptureSafe(
            "error_reported",
            new Dictionary<string, object?>
            {
                ["error_category"] = AnalyticsErrorCategories.FromContext(context),
            });
    }

    public async Task FlushAsync(TimeSpan timeout)
    {
        Task[] snapshot;

        // The list is copied and cleared under the lock, so sends started after this point are not
        // awaited by this flush.
        lock (_pendingLock)
        {
            snapshot = _pending.ToArray();
            _pending.Clear();
        }

        if (snapshot.Length == 0)
        {
            return;
        }

        try
        {
            // WaitAsync stops waiting at the timeout but does not cancel the sends, which keep
            // running. SendAsync catches its own exceptions, so WhenAll normally only ends in a
            // timeout.
            await Task.WhenAll(snapshot).WaitAsync(timeout).ConfigureAwait(false);
        }
        catch (TimeoutException ex)
        {
            ErrorLog.Write("Analytics flush timed out", ex, logToDisk: false);
        }
        catch (Exception ex)
        {
            ErrorLog.Write("Analytics flush failed", ex, logToDisk: false);
        }
    }

    private Task CaptureSafe(
        string eventName,
        Dictionary<string, object?> properties)
    {
        // The setting is checked again at the point the send actually starts, so a send is not
        // started if collection has been turned off since the Track method's own check.
        if (!IsCollectionEnabled)
        {
            return Task.CompletedTask;
        }

        var task = SendAsync(eventName, properties);

        lock (_pendingLock)
        {
            _pending.Add(task);
        }

        return task;
    }

    private async Task SendAsync(
        string eventName,
        Dictionary<string, object?> properties)
    {
        try
        {
            await _client.CaptureAsync(eventName, properties).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            ErrorLog.Write("Analytics capture failed", ex, logToDisk: false);
        }
        finally
        {
            lock (_pendingLock)
            {
                // Each finishing send removes every completed task, not just its own. This finally
                // block runs before this task itself completes, so its own entry stays in the list
                // until a later send or a flush removes it.
                _pending.RemoveAll(static t => t.IsCompleted);
            }
        }
    }
}
