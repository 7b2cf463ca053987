using System.Diagnostics;
using WindowThis.Core;
using WindowThis.Models;

namespace WindowThis.Services;

/// <summary>
/// The features and size cap of the current edition, and the prompts that offer Pro when the user
/// reaches one of them.
/// </summary>
public static class FreeLimitGate
{
    /// <summary>The page where WindowThis Pro is bought.</summary>
    public const string PurchaseUrl = "https://windowthis.app/buy";

    public static bool CanUseSavedViews => EntitlementService.Instance.Current.SavedViews;

    public static bool CanUsePresentationControls => EntitlementService.Instance.Current.PresentationControls;

    public static bool CanRenameOutputs => EntitlementService.Instance.Current.NamedViews;

    public static bool CanUseAdvancedHotkeys => EntitlementService.Instance.Current.AdvancedHotkeys;

    public static bool CanUseMultipleOutputs => EntitlementService.Instance.Current.MultipleOutputs;

    public static void ShowSavedViewsPrompt() => ShowPrompt(UpgradePromptMode.SavedViews);

    public static void ShowPresentationControlsPrompt() => ShowPrompt(UpgradePromptMode.PresentationControls);

    public static void ShowNamedViewsPrompt() => ShowPrompt(UpgradePromptMode.NamedViews);

    public static void ShowAdvancedHotkeysPrompt() => ShowPrompt(UpgradePromptMode.AdvancedHotkeys);

    /// <summary>
    /// True when the region is larger than the edition allows; the combine prompt has then been
    /// shown with the region's size at 100 % scale.
    /// </summary>
    public static bool RequiresUpgradePrompt(CaptureRegion region)
    {
        var size = ViewSizeMeasurer.Measure(region);
        if (!SelectionFeedback.IsOverFreeLimit(size, EntitlementService.Instance.Current))
        {
            return false;
        }

        new UpgradePromptWindow(SelectionFeedback.FormatDimensions(size), UpgradePromptMode.CombineWindows)
            .ShowDialog();
        return true;
    }

    /// <summary>Opens the purchase page in the default browser.</summary>
    public static void OpenPurchasePage() => OpenLink(PurchaseUrl);

    /// <summary>Opens a web or mailto link in its default program; a failure is logged, not raised.</summary>
    public static void OpenLink(string url)
    {
        try
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            ErrorLog.Write($"Failed to open {url}", ex);
        }
    }

    private static void ShowPrompt(UpgradePromptMode mode) =>
        new UpgradePromptWindow("", mode).ShowDialog();
}
