/*
 * Holds the app's single activation record and persists it as JSON under the user's roaming
 * application data folder. Load rebuilds Current from disk and drops files that fail to parse or
 * that name an unknown product/variant. Save writes the file first and only then updates Current.
 * Clear deletes the file and always resets Current. HasValidActivation re-checks the in-memory
 * record on every read.
 */
using System.IO;
using WindowThis.Core;

namespace WindowThis.Services;

public sealed class ActivationStore
{
    private static readonly string FilePath =
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "WindowThis", "activation.json");

    private ActivationStore() { }

    public static ActivationStore Instance { get; } = new ActivationStore();

    public StoredActivation? Current { get; private set; }

    /// <summary>
    /// This is true only when the record is structurally valid and its product/variant pair
    /// resolves to Pro or Business. A record that resolves to any other edition is kept by Load but
    /// counts as not activated here.
    /// </summary>
    public bool HasValidActivation =>
        Current is not null
        && ActivationRecords.IsStructurallyValid(Current)
        && LicensingConfig.Default.TryResolve(
               Current.ProductId, Current.VariantId,
               out var edition, out _)
        && edition is Edition.Pro or Edition.Business;

    public void Load()
    {
        // Current is reset first so that every early return or caught exception leaves it null
        // rather than holding a stale record.
        Current = null;

        try
        {
            if (!File.Exists(FilePath))
            {
                return;
            }

            var json = File.ReadAllText(FilePath);

            if (!ActivationPersistence.TryParse(json, out var activation, out var status))
            {
                ErrorLog.Write(
                    "Ignored corrupt activation file",
                    new InvalidDataException(status ?? "unknown"),
                    logToDisk: true);

                return;
            }

            if (!LicensingConfig.Default.TryResolve(
                    activation.ProductId,
                    activation.VariantId,
                    out _,
                    out _))
            {
                ErrorLog.Write(
                    "Ignored activation with unknown product/variant",
                    new InvalidDataException(
                        $"product={activation.ProductId}, variant={activation.VariantId}"),
                    logToDisk: true);

                return;
            }

            Current = activation;
        }
        catch (Exception ex)
        {
            ErrorLog.Write("Failed to read activation file", ex, logToDisk: true);
        }
    }

    public void Save(StoredActivation activation)
    {
        // Nothing is caught here. A failed directory create or write throws to the caller and
        // leaves Current unchanged.
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);

        File.WriteAllText(
            FilePath,
            ActivationPersistence.Serialize(activation));

        Current = activation;
    }

    public void Clear()
    {
        try
        {
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
        }
        catch (Exception ex)
        {
            ErrorLog.Write("Failed to delete activation file", ex, logToDisk: true);
        }

        Current = null;
    }
}
