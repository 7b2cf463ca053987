using System.Diagnostics;
using System.IO;
using System.Threading;

namespace WindowThis.Services;

/// <summary>
/// While WINDOWTHIS_DEBUG is "1", counts the frames a live view shows and appends each second's
/// count to %APPDATA%\WindowThis\framerate.log, beside error.log; otherwise nothing is written.
/// </summary>
public sealed class FrameRateLog(string engine)
{
    private static readonly bool Enabled = Environment.GetEnvironmentVariable("WINDOWTHIS_DEBUG") == "1";
    private static readonly string FilePath = Path.Combine(Path.GetDirectoryName(ErrorLog.FilePath)!, "framerate.log");
    private static int _lastId;

    private readonly string _name = $"{engine} view {Interlocked.Increment(ref _lastId)}";
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private int _frames;

    /// <summary>
    /// Counts one shown frame; once a second has passed, writes the count and starts over. Called on
    /// the UI thread only, so the views never write at the same time.
    /// </summary>
    public void FrameShown()
    {
        if (!Enabled) return;
        _frames++;
        if (_clock.ElapsedMilliseconds < 1000) return;

        var line = $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss zzz} {_name}: {_frames} frames in {_clock.Elapsed.TotalSeconds:0.0} s";
        _frames = 0;
        _clock.Restart();
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.AppendAllText(FilePath, line + Environment.NewLine);
        }
        catch (Exception ex)
        {
            ErrorLog.Write("Frame-rate log write failed", ex, logToDisk: false);
        }
    }
}
