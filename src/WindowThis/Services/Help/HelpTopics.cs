/*
 * Holds the built-in help guide as immutable data. Each HelpTopic has an id, a category, a title,
 * a summary and an ordered list of HelpBlocks, and each block pairs a HelpBlockKind with text and,
 * for numbered steps, a step number. HelpContent builds every topic once through private factory
 * methods and exposes them in a fixed order through AllTopics, with FindById giving a
 * case-insensitive lookup by id. The short helpers at the end keep the topic bodies compact by
 * fixing each block's kind. Block text is plain except for ** pairs, which HelpTextFormatter can
 * render as bold runs.
 */
namespace WindowThis.Services.Help;

/// <summary>Single section of in-app help content.</summary>
public sealed record HelpTopic(
    string Id,
    string Category,
    string Title,
    string Summary,
    IReadOnlyList<HelpBlock> Blocks);

/// <summary>Content block within a help topic.</summary>
public enum HelpBlockKind
{
    /// <summary>
    /// Each member has one matching factory at the bottom of HelpContent (P, H, B, N, Note), and
    /// only Numbered is built with a number.
    /// </summary>
    Paragraph,
    Heading,
    Bullet,
    Numbered,
    /// <summary>
    /// In the content here a topic has at most one Note, and when it has one the Note is always its
    /// last block.
    /// </summary>
    Note
}

/// <summary>
/// Number is null for every kind except Numbered. It is stored rather than taken from list position
/// because numbering restarts per section: FirstShare uses 1–3, then 1–2 under the next heading.
/// </summary>
public sealed record HelpBlock(HelpBlockKind Kind, string Text, int? Number = null);

/// <summary>Built-in user guide text (bundled with the executable).</summary>
public static class HelpContent
{
    /// <summary>
    /// The static initializer builds all 13 topics once, on first use of HelpContent. The order of
    /// this collection expression is the enumeration order, and FindById returns the first match,
    /// so a duplicate id placed later would never be found.
    /// </summary>
    public static IReadOnlyList<HelpTopic> AllTopics { get; } =
    [
        Welcome(),
        FirstShare(),
        SelectArea(),
        CombineWindows(),
        CaptureMethod(),
        OutputWindows(),
        SharingInMeetings(),
        SavedViews(),
        SettingsPage(),
        KeyboardShortcuts(),
        FreeVsPro(),
        PrivacyAndCapture(),
        Troubleshooting(),
    ];

    /// <summary>
    /// A null, empty or whitespace id returns null without scanning. Otherwise the comparison
    /// ignores case, so "Capture-Method" finds the "capture-method" topic, and an unknown id also
    /// gives null. Ids are not trimmed, so " settings" with a leading space matches nothing.
    /// </summary>
    public static HelpTopic? FindById(string id) =>
        string.IsNullOrWhiteSpace(id)
            ? null
            : AllTopics.FirstOrDefault(t =>
                t.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Ids are lowercase and hyphenated. Categories are plain strings: two topics use "Getting
    /// Started", two "Capture modes", two "Using outputs", one "Workflows" and six "Reference", so
    /// a misspelled category quietly forms a group of its own.
    /// </summary>
    private static HelpTopic Welcome() => new(
        "welcome",
        "Getting Started",
        "Welcome to WindowThis",
        "Share exactly the part of your desktop you choose, as one normal window.",
        [
            P("WindowThis turns a rectangle of your desktop — or a set of application windows — into a single live Windows window. Pick that window in Zoom, Teams, Google Meet, Discord, and similar apps instead of sharing your whole monitor."),
            H("Why use it"),
            B("Share two or three apps together without exposing notifications, email, or other monitors"),
            B("Share one panel of an ultrawide display"),
            B("Keep a demo view visible to others while you work privately elsewhere"),
            H("Core ideas"),
            B("Output window — the shareable window titled WindowThis - …; this is what your meeting app captures"),
            B("Control panel — Capture, Windows, Settings, and About; hides to the notification area when closed"),
            B("Select an Area — fixed rectangle on the desktop"),
            B("Combine Windows — bounding box of picked windows that follows them as they move"),
            Note("Screen content stays on your machine. WindowThis does not upload your desktop. Network use is licensing and optional anonymous usage analytics (see Settings → Privacy)."),
        ]);

    /// <summary>
    /// The hotkey Ctrl+Shift+W is literal text here and in the select-area, settings,
    /// keyboard-shortcuts and troubleshooting topics, so changing the hotkey means editing each of
    /// these strings by hand.
    /// </summary>
    private static HelpTopic FirstShare() => new(
        "first-share",
        "Getting Started",
        "Your first share",
        "From install to sharing in a meeting in under a minute.",
        [
            H("Start a capture"),
            N(1, "Open WindowThis from the notification area or press Ctrl+Shift+W."),
            N(2, "On Capture, choose Select an Area or Combine Windows (or use the same items from the tray menu)."),
            N(3, "Draw a rectangle or pick windows, then confirm with Create Window in the preview dialog."),
            H("Share in your meeting app"),
            N(1, "In Zoom, Teams, Meet, or Discord, choose Share and pick the WindowThis output window (look for WindowThis - in the title)."),
            N(2, "Resize the output window freely — only the scale changes; the captured region stays the same."),
            H("After the meeting"),
            P("Close the output from the Windows page or its window controls. Closing the control panel hides it to the tray; use Exit on the tray menu to quit WindowThis entirely."),
            Note("New output windows are placed beside the captured area so they do not cover what you are sharing."),
        ]);

    /// <summary>
    /// Menu paths written with → are literal strings. Nothing ties them to the real settings
    /// labels, so a renamed option leaves this bullet out of step until it is edited.
    /// </summary>
    private static HelpTopic SelectArea() => new(
        "select-area",
        "Capture modes",
        "Select an Area",
        "Share any fixed rectangle on your desktop.",
        [
            P("The screen dims. Drag a rectangle anywhere across your monitors. Esc or right-click cancels."),
            H("After you release the mouse"),
            P("A confirm dialog shows a live preview of that region. Choose Create Window or Cancel."),
            H("What viewers see"),
            P("The output window shows whatever is on screen inside that rectangle — apps, video, and wallpaper — updated at the refresh rate in Settings."),
            H("Tips"),
            B("Use this when the content you need fits in one stable rectangle"),
            B("Re-capture from the Windows page ⋯ menu if you need a different rectangle"),
            B("Ctrl+Shift+W starts Select an Area unless Settings → Starting a capture → Start directly in my last-used mode is on"),
        ]);

    /// <summary>
    /// This topic points to the capture-method topic by its Title text, not by id. Renaming that
    /// Title leaves this paragraph naming a section that no longer exists.
    /// </summary>
    private static HelpTopic CombineWindows() => new(
        "combine-windows",
        "Capture modes",
        "Combine Windows",
        "Share several application windows as one window.",
        [
            P("Hover open windows to highlight them. Click to add or remove (numbered badges show your picks). Press Enter or click Done in the bar at the bottom; Esc cancels."),
            H("Live behavior"),
            B("The output shows the bounding box of all picked windows"),
            B("When a picked window moves, resizes, minimizes, restores, or closes, the area updates automatically"),
            B("Gaps between windows are blanked (black) so other apps do not leak into the share"),
            B("Dialogs and menus owned by a picked window are included and can expand the area while open"),
            H("Capture method matters here"),
            P("Settings → Capture method controls what happens when you cover a picked window with another app, and how menus and dialogs appear. See Capture method (Classic vs Direct) for the full comparison."),
            B("Classic (default) — viewers see exactly what is on your monitor inside the bounding box, including anything that covers a picked window."),
            B("Direct — each picked app stays visible in the share even if you open other windows on top of it locally; spaces between picked windows stay black."),
            H("Limits"),
            P("If every picked window is minimized, the output goes black until one returns."),
            H("Change the set later"),
            P("On the Windows page, use ⋯ → Change combined windows… or Re-capture area… to switch to a fixed rectangle."),
        ]);

    /// <summary>
    /// The Category is "Reference", but this topic sits between the Capture modes and Using outputs
    /// topics in AllTopics, so grouping by category must not rely on list adjacency. One bullet
    /// wraps a sentence in ** pairs, which is the only bold markup in the guide.
    /// </summary>
    private static HelpTopic CaptureMethod() => new(
        "capture-method",
        "Reference",
        "Capture method (Classic vs Direct)",
        "Settings → Capture method — what viewers see in Select an Area and Combine Windows.",
        [
            P("Two ways to build the live picture. Default is Classic. The setting applies to new confirm previews and outputs (existing outputs keep their current method until recreated)."),
            H("Classic — matches your screen"),
            P("What you see on your monitor inside the capture area is what viewers get."),
            B("Select an Area — the rectangle follows your display: apps, video, and wallpaper in that region."),
            B("Combine Windows — spaces between picked windows are black. Each picked window shows what is on screen in that spot. **If you cover a picked app with another window, viewers see the covering window too.**"),
            B("Menus, dropdowns, and dialogs (File → Open, right‑click menus, etc.) from a picked app are included and can expand the shared area while they are open."),
            B("Side effects — usually none. This is the most compatible choice on older PCs, virtual machines, and remote-desktop sessions."),
            H("Direct — picked apps stay in the share"),
            P("Use Direct for Combine Windows when you keep working on top of the apps you are sharing and want viewers to still see those apps clearly."),
            B("Combine Windows — spaces between picks stay black, so random desktop apps do not appear in the gaps. Each picked app stays visible in the share even if you stack other windows on top of it on your monitor."),
            B("Menus and dialogs from picked apps still appear."),
            B("Select an Area — same rectangle idea as Classic; usually looks the same."),
            B("Side effects — preview may go blank, flicker, or look wrong on some PCs (often without a recent graphics driver, or on a VM). If that happens, switch to Classic. If every picked window is minimized, the output is black until one is restored."),
            H("Quick comparison"),
            B("Another app covers a picked window on your monitor — Classic: viewers see the covering app. Direct: viewers still see the picked app."),
            B("Something outside your picks (email, other monitor) — neither mode should show it in Combine; gaps stay black in Direct, and Classic only shows the bounding box you defined."),
            B("Menus and nested dialogs — both modes try to include them when they belong to a picked app."),
            H("Which should I use?"),
            N(1, "Classic — default, simplest, and best when you want the share to mirror your screen exactly."),
            N(2, "Direct — Combine Windows when you multitask on top of shared apps but want viewers to keep seeing those apps clearly."),
            N(3, "If Direct misbehaves, use Classic; you can switch back anytime in Settings."),
            Note("Protected video and apps that block capture still appear black in either mode."),
        ]);

    /// <summary>
    /// The closing Note states the Free limit of one live output. The free-vs-pro topic restates
    /// the same rule in its own words, so a change to the limit needs both texts updated.
    /// </summary>
    private static HelpTopic OutputWindows() => new(
        "output-windows",
        "Using outputs",
        "Output windows & the Windows page",
        "Manage live views, rename for meeting pickers, and control presentation.",
        [
            H("Windows page"),
            P("Each active output appears with a live thumbnail, size, and age. Use Focus to bring an output forward, Rename to change its title (meeting apps list the title), and Keep on Top to pin it above other windows."),
            H("More actions (⋯)"),
            B("Resize to 1:1 or half size"),
            B("Move to next monitor"),
            B("Re-capture area… or Change combined windows…"),
            B("Close"),
            H("Presentation"),
            B("F11 on an output toggles borderless view; Esc exits borderless"),
            B("Freeze pauses the live image; Privacy Pause shows your custom message instead of content"),
            H("Mirror effect"),
            P("If an output window covers its own capture area, it shows itself recursively. Keep the window beside the area, or move it away if you drag it on top."),
            Note("WindowThis Free supports one live output at a time. Starting a new capture replaces the existing output unless you upgrade to Pro."),
        ]);

    /// <summary>
    /// The troubleshooting topic quotes this Title word for word as a cross-reference. The Title
    /// and that reference must change together.
    /// </summary>
    private static HelpTopic SharingInMeetings() => new(
        "sharing-in-meetings",
        "Using outputs",
        "Share in Zoom, Teams, and others",
        "Pick the WindowThis window, not your full screen.",
        [
            P("Always share the WindowThis output window — not the control panel, selection overlay, or your entire monitor."),
            H("Finding the right window"),
            P("Outputs are titled WindowThis - … Rename on the Windows page if you run several outputs (Pro) so each is easy to spot in the picker."),
            H("Smooth motion for video"),
            P("Set refresh rate to 60 FPS in Settings when showing video. Meeting apps may still limit frame rate; that is outside WindowThis."),
            H("Zoom tip"),
            P("If motion looks choppy in Zoom, open Zoom Settings → Share Screen → Advanced and set Screen capture mode to Secure share with window filtering. Stop and restart the share after changing it."),
            H("Protected content"),
            P("DRM-protected video and windows that exclude themselves from capture appear black in the output. WindowThis does not bypass protection."),
        ]);

    /// <summary>
    /// The Pro-only status is stated twice, once in the opening paragraph and again in the Note.
    /// Edition rules are repeated across topics as text rather than drawn from shared data.
    /// </summary>
    private static HelpTopic SavedViews() => new(
        "saved-views",
        "Workflows",
        "Saved views",
        "Reopen a named setup from the tray.",
        [
            P("After a successful capture you can save the setup as a named view (Pro). Saved views appear under Saved views on the tray menu for one-click reopen."),
            H("Combine Windows matching"),
            P("When saving, you can choose whether window titles must match exactly when reopening. When matching is off, WindowThis finds windows by app and window type only — useful when titles change (browser tabs, documents)."),
            H("Saved area views"),
            P("Fixed-area saved views may ask you to relocate the rectangle if monitor layout changed since the save."),
            Note("Saved views are a Pro feature. Free users see an upgrade prompt from the tray menu."),
        ]);

    /// <summary>
    /// The id "settings" differs from the method name SettingsPage, and "privacy" likewise differs
    /// from PrivacyAndCapture. Lookups always use the string id, so renaming a method has no effect
    /// on FindById.
    /// </summary>
    private static HelpTopic SettingsPage() => new(
        "settings",
        "Reference",
        "Settings",
        "Defaults for new outputs, capture engine, hotkeys, and privacy.",
        [
            H("Window options"),
            B("Keep on top — default for new outputs; per-window Keep on Top still works on the Windows page"),
            B("Show border — thin frame on the real desktop outside the shared area"),
            B("Remember size and position — control panel placement"),
            H("Capture"),
            B("Show cursor in the shared view"),
            B("Refresh rate — 15, 30, or 60 FPS"),
            B("Capture method — Classic (matches your screen, default) or Direct (picked apps stay visible when covered). Most important for Combine Windows — see Help → Capture method (Classic vs Direct)."),
            B("Start directly in last-used mode — Ctrl+Shift+W skips the Capture chooser"),
            H("Hotkeys"),
            P("Ctrl+Shift+W is fixed for starting capture. Pro unlocks additional global hotkeys for focus, freeze, privacy pause, and opening the control panel."),
            H("Privacy"),
            B("Privacy Pause message — text shown when Privacy Pause is active"),
            B("Usage analytics — optional; no screen content is collected"),
            B("Allow local UI screenshots — lets screenshot tools capture WindowThis UI; does not change shared outputs"),
        ]);

    /// <summary>
    /// This list is text only and neither registers nor reads any key binding. When a real binding
    /// changes, this topic and the others that quote keys must be edited to match.
    /// </summary>
    private static HelpTopic KeyboardShortcuts() => new(
        "keyboard-shortcuts",
        "Reference",
        "Keyboard shortcuts",
        "Global and per-window keys.",
        [
            H("Global"),
            B("Ctrl+Shift+W — Start capture (Select an Area, or last-used mode if enabled in Settings)"),
            H("During selection"),
            B("Esc — Cancel area drag or window picker"),
            B("Enter — Finish Combine Windows picker (when at least one window is picked)"),
            H("Output window"),
            B("F11 — Toggle borderless presentation view"),
            B("Esc — Exit borderless presentation view"),
            H("Control panel"),
            B("F1 — Open this help"),
            Note("Additional global hotkeys appear in Settings → Hotkeys when you have Pro."),
        ]);

    /// <summary>
    /// The trial length and the edition limits are literal text in these blocks. Nothing in this
    /// file reads them from licensing data, so they must be kept in step by hand.
    /// </summary>
    private static HelpTopic FreeVsPro() => new(
        "free-vs-pro",
        "Reference",
        "Free vs Pro",
        "What each edition includes.",
        [
            H("WindowThis Free"),
            B("One live output window at a time"),
            B("Select an Area and Combine Windows"),
            B("Full image quality and frame rate — no watermark or time limit"),
            B("Size limits on very large regions (upgrade prompt when you exceed Free limits)"),
            H("WindowThis Pro"),
            B("Multiple simultaneous outputs"),
            B("Larger capture regions"),
            B("Saved views and advanced hotkeys"),
            B("Named views and related Pro features on the Windows page"),
            P("Activate under Settings → License, or use Upgrade to Pro when the app prompts you at the moment you need a larger area."),
            Note("New installs include a 14-day Pro trial. When the trial ends, the app becomes Free with no loss of access — only Pro limits apply."),
        ]);

    /// <summary>
    /// This topic explains why output windows stay capturable. Its remark about mirroring matches
    /// the Mirror effect section of output-windows, and both texts describe the same behavior.
    /// </summary>
    private static HelpTopic PrivacyAndCapture() => new(
        "privacy",
        "Reference",
        "Privacy & capture",
        "What is excluded from shares and what leaves your PC.",
        [
            H("Local processing"),
            P("WindowThis copies pixels on your machine into the output window. Meeting software captures that window — content is not uploaded by WindowThis for sharing."),
            H("Excluded from capture"),
            P("The control panel, selection overlay, region border, confirm dialog, and most WindowThis dialogs use Windows exclude-from-capture so they do not appear in a live view or screen share."),
            H("Not excluded"),
            P("Output windows must remain capturable so meeting apps can share them. That is why outputs can mirror themselves if placed on top of their source area."),
            H("Analytics and licensing"),
            P("Optional usage analytics (Settings → Privacy) sends feature usage, not screen content. License activation talks to Lemon Squeezy; see the privacy policy link in Settings."),
        ]);

    /// <summary>
    /// The log path is a normal C# string with escaped backslashes, so the displayed text reads
    /// %APPDATA%\WindowThis\error.log. The environment-variable syntax is shown literally and is
    /// never expanded.
    /// </summary>
    private static HelpTopic Troubleshooting() => new(
        "troubleshooting",
        "Reference",
        "Troubleshooting",
        "Common issues and fixes.",
        [
            H("Hotkey does not work"),
            P("Another app may own Ctrl+Shift+W. Settings shows a warning when registration fails. Close or reconfigure the conflicting app."),
            H("Choppy share in Zoom"),
            P("Change Zoom screen capture mode to Secure share with window filtering (see Share in Zoom, Teams, and others)."),
            H("Black regions in the output"),
            P("Protected or capture-excluded windows, or all combined windows minimized, produce black areas — expected behavior."),
            H("Direct capture issues"),
            P("Switch Settings → Capture method to Classic if the confirm preview or output is blank, flickers, or looks wrong. If menus or dialogs look incorrect in Direct, Classic is the reliable fallback."),
            H("Logs"),
            P("Errors are written to %APPDATA%\\WindowThis\\error.log. Set WINDOWTHIS_DEBUG=1 for frame-rate logging during diagnosis."),
        ]);

    /// <summary>
    /// Each helper fixes one HelpBlockKind, so topic bodies read as a series of short calls. Every
    /// helper except N leaves Number at its null default.
    /// </summary>
    private static HelpBlock P(string text) => new(HelpBlockKind.Paragraph, text);
    private static HelpBlock H(string text) => new(HelpBlockKind.Heading, text);
    private static HelpBlock B(string text) => new(HelpBlockKind.Bullet, text);
    /// <summary>
    /// The number is stored as given, with no check that steps start at 1 or run in sequence; the
    /// caller writes each value by hand.
    /// </summary>
    private static HelpBlock N(int number, string text) => new(HelpBlockKind.Numbered, text, number);
    private static HelpBlock Note(string text) => new(HelpBlockKind.Note, text);
}
