/*
 * Keeps the app settings in one shared static instance, read from JSON in the user's roaming app
 * data folder and written back whole on every save. Callers change Current, then call Save. Enums
 * are stored by name.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WindowThis.Services;

/// <summary>Loads and saves <see cref="AppSettings"/> in %APPDATA%\WindowThis\settings.json.</summary>
public static class SettingsService
{
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "WindowThis", "settings.json");

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public static AppSettings Current { get; private set; } = new();

    /// <summary>A missing or unreadable file leaves the defaults in place.</summary>
    public static void Load()
    {
        try
        {
            // A file holding JSON null yields fresh defaults, not null.
            if (File.Exists(FilePath))
                Current = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath), JsonOptions) ?? new();
        }
        catch (Exception ex)
        {
            ErrorLog.Write("Failed to read settings", ex);
            // A malformed file is left on disk until the next Save overwrites it.
            Current = new AppSettings();
        }
    }

    public static void Save()
    {
        try
        {
            // WriteAllText fails when the folder is missing, so it is created first.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Current, JsonOptions));
        }
        catch (Exception ex)
        {
            // A failed save is only logged; Current keeps its changes in memory.
            ErrorLog.Write("Failed to save settings", ex);
        }
    }
}
