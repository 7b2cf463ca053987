using System.Diagnostics;
using System.IO;

namespace WindowThis.Services;

/// <summary>
/// Appends errors to %APPDATA%\WindowThis\error.log and reports their category to analytics.
/// Errors of analytics itself pass logToDisk: false and only reach the debug output, so they never
/// report themselves.
/// </summary>
public static class ErrorLog
{
    private static readonly object Gate = new();

    public static string FilePath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "WindowThis", "error.log");

    public static void Write(
        string context, Exception ex, bool logToDisk = true, bool includeStack = false, bool crash = false)
    {
        var line = $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss zzz} {(crash ? "[CRASH] " : "")}{context}: " +
                   $"{ex.GetType().Name}: {ex.Message}";
        if (includeStack || crash)
            line += Environment.NewLine + ex;
        Debug.WriteLine(line);
        if (!logToDisk) return;

        try
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
                File.AppendAllText(FilePath, line + Environment.NewLine);
            }
        }
        catch (Exception writeError)
        {
            Debug.WriteLine("Error log write failed: " + writeError.Message);
        }
        AnalyticsService.Instance.TrackErrorCategory(context);
    }
}
