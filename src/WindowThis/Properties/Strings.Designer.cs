namespace WindowThis.Properties {
    // Localizable strings, looked up by name in the Strings resources of this assembly.
    public static class Strings {
    
        private static string Get(string name) {
            return ResourceManager.GetString(name);
        }
        public static string MainWindow_Title {
            get => Get("MainWindow_Title");
        }

        public static string Nav_Capture {
            get => Get("Nav_Capture");
        }

        public static string Nav_Windows {
            get => Get("Nav_Windows");
        }

        public static string Nav_Settings {
            get => Get("Nav_Settings");
        }

        public static string Nav_About {
            get => Get("Nav_About");
        }

        public static string Nav_Help {
            get => Get("Nav_Help");
        }

        public static string EditionChip_Tooltip {
            get => Get("EditionChip_Tooltip");
        }

        public static string Sidebar_UpgradeToPro {
            get => Get("Sidebar_UpgradeToPro");
        }

        public static string Sidebar_TrialLabel {
            get => Get("Sidebar_TrialLabel");
        }

        public static string Sidebar_TrialDaysRemaining {
            get => Get("Sidebar_TrialDaysRemaining");
        }

        public static string Sidebar_TrialExpiresTomorrow {
            get => Get("Sidebar_TrialExpiresTomorrow");
        }

        public static string Sidebar_TrialExpiresToday {
            get => Get("Sidebar_TrialExpiresToday");
        }

        public static string Capture_Heading {
            get => Get("Capture_Heading");
        }

        public static string Capture_Subheading {
            get => Get("Capture_Subheading");
        }

        public static string Capture_KeyboardShortcuts {
            get => Get("Capture_KeyboardShortcuts");
        }

        public static string Mode_Area_Title {
            get => Get("Mode_Area_Title");
        }

        public static string Mode_Area_Description {
            get => Get("Mode_Area_Description");
        }

        public static string Mode_Area_Tooltip {
            get => Get("Mode_Area_Tooltip");
        }

        public static string Mode_Windows_Title {
            get => Get("Mode_Windows_Title");
        }

        public static string Mode_Windows_Description {
            get => Get("Mode_Windows_Description");
        }

        public static string Mode_Windows_Tooltip {
            get => Get("Mode_Windows_Tooltip");
        }

        public static string CombineIntro_Title {
            get => Get("CombineIntro_Title");
        }

        public static string CombineIntro_PickerSteps {
            get => Get("CombineIntro_PickerSteps");
        }

        public static string CombineIntro_Why {
            get => Get("CombineIntro_Why");
        }

        public static string CombineIntro_DirectHint {
            get => Get("CombineIntro_DirectHint");
        }

        public static string CombineIntro_DirectCompat {
            get => Get("CombineIntro_DirectCompat");
        }

        public static string CombineIntro_Continue {
            get => Get("CombineIntro_Continue");
        }

        public static string CombineIntro_Cancel {
            get => Get("CombineIntro_Cancel");
        }

        public static string LastUsed_Badge {
            get => Get("LastUsed_Badge");
        }

        public static string Hotkey_Ctrl {
            get => Get("Hotkey_Ctrl");
        }

        public static string Hotkey_Shift {
            get => Get("Hotkey_Shift");
        }

        public static string Hotkey_W {
            get => Get("Hotkey_W");
        }

        public static string Hotkey_Esc {
            get => Get("Hotkey_Esc");
        }

        public static string Hotkey_StartSelection {
            get => Get("Hotkey_StartSelection");
        }

        public static string Hotkey_CancelSelection {
            get => Get("Hotkey_CancelSelection");
        }

        public static string Hotkey_ConflictWarning {
            get => Get("Hotkey_ConflictWarning");
        }

        public static string Hotkey_ConflictRow {
            get => Get("Hotkey_ConflictRow");
        }

        public static string Hotkey_ProTooltip {
            get => Get("Hotkey_ProTooltip");
        }

        public static string Hotkey_NotAssigned {
            get => Get("Hotkey_NotAssigned");
        }

        public static string Hotkey_Recording {
            get => Get("Hotkey_Recording");
        }

        public static string Hotkeys_Clear {
            get => Get("Hotkeys_Clear");
        }

        public static string Hotkeys_ResetDefaults {
            get => Get("Hotkeys_ResetDefaults");
        }

        public static string HotkeyAction_StartCapture {
            get => Get("HotkeyAction_StartCapture");
        }

        public static string HotkeyAction_SelectArea {
            get => Get("HotkeyAction_SelectArea");
        }

        public static string HotkeyAction_CombineWindows {
            get => Get("HotkeyAction_CombineWindows");
        }

        public static string HotkeyAction_OpenSavedView {
            get => Get("HotkeyAction_OpenSavedView");
        }

        public static string HotkeyAction_FocusNextOutput {
            get => Get("HotkeyAction_FocusNextOutput");
        }

        public static string HotkeyAction_ShowControlPanel {
            get => Get("HotkeyAction_ShowControlPanel");
        }

        public static string HotkeyAction_FreezeResume {
            get => Get("HotkeyAction_FreezeResume");
        }

        public static string HotkeyAction_PrivacyPause {
            get => Get("HotkeyAction_PrivacyPause");
        }

        public static string Hotkey_OpenSavedView_Pick {
            get => Get("Hotkey_OpenSavedView_Pick");
        }

        public static string Windows_Heading {
            get => Get("Windows_Heading");
        }

        public static string Windows_Subheading {
            get => Get("Windows_Subheading");
        }

        public static string ActiveWindows_Heading {
            get => Get("ActiveWindows_Heading");
        }

        public static string NoActiveWindows_Heading {
            get => Get("NoActiveWindows_Heading");
        }

        public static string NoActiveWindows_Body {
            get => Get("NoActiveWindows_Body");
        }

        public static string Confirm_Heading {
            get => Get("Confirm_Heading");
        }

        public static string Confirm_Subheading {
            get => Get("Confirm_Subheading");
        }

        public static string Confirm_CreateWindow {
            get => Get("Confirm_CreateWindow");
        }

        public static string Confirm_Cancel {
            get => Get("Confirm_Cancel");
        }

        public static string Confirm_SizePixels {
            get => Get("Confirm_SizePixels");
        }

        public static string Confirm_PositionTooltip {
            get => Get("Confirm_PositionTooltip");
        }

        public static string CaptureNewWindow {
            get => Get("CaptureNewWindow");
        }

        public static string CaptureNewWindow_Tooltip {
            get => Get("CaptureNewWindow_Tooltip");
        }

        public static string NoWindowsYet {
            get => Get("NoWindowsYet");
        }

        public static string Action_Focus {
            get => Get("Action_Focus");
        }

        public static string Action_FocusWindow {
            get => Get("Action_FocusWindow");
        }

        public static string Action_Rename {
            get => Get("Action_Rename");
        }

        public static string Action_KeepOnTop_MenuTooltip {
            get => Get("Action_KeepOnTop_MenuTooltip");
        }

        public static string ProFeature_NamedViews_Tooltip {
            get => Get("ProFeature_NamedViews_Tooltip");
        }

        public static string SavedViews_Heading {
            get => Get("SavedViews_Heading");
        }

        public static string SavedViews_Subheading {
            get => Get("SavedViews_Subheading");
        }

        public static string SavedViews_NoneYet {
            get => Get("SavedViews_NoneYet");
        }

        public static string SavedViews_QuickHeading {
            get => Get("SavedViews_QuickHeading");
        }

        public static string Action_Open {
            get => Get("Action_Open");
        }

        public static string Action_Delete {
            get => Get("Action_Delete");
        }

        public static string Action_SaveAsView {
            get => Get("Action_SaveAsView");
        }

        public static string Action_UpdateSavedView {
            get => Get("Action_UpdateSavedView");
        }

        public static string Action_RecaptureArea {
            get => Get("Action_RecaptureArea");
        }

        public static string Action_ReselectWindows {
            get => Get("Action_ReselectWindows");
        }

        public static string Action_ChangeCombinedWindows {
            get => Get("Action_ChangeCombinedWindows");
        }

        public static string Menu_ResizeActualSize {
            get => Get("Menu_ResizeActualSize");
        }

        public static string Menu_ResizeHalfSize {
            get => Get("Menu_ResizeHalfSize");
        }

        public static string Menu_MoveNextMonitor {
            get => Get("Menu_MoveNextMonitor");
        }

        public static string SavedView_SavePrompt {
            get => Get("SavedView_SavePrompt");
        }

        public static string SavedView_RenamePrompt {
            get => Get("SavedView_RenamePrompt");
        }

        public static string SavedView_NamePrompt {
            get => Get("SavedView_NamePrompt");
        }

        public static string SavedView_NameOk {
            get => Get("SavedView_NameOk");
        }

        public static string SavedView_KindArea {
            get => Get("SavedView_KindArea");
        }

        public static string SavedView_KindWindows {
            get => Get("SavedView_KindWindows");
        }

        public static string SavedView_ProTooltip {
            get => Get("SavedView_ProTooltip");
        }

        public static string SavedView_MatchWindowTitles {
            get => Get("SavedView_MatchWindowTitles");
        }

        public static string SavedView_MatchWindowTitles_Help {
            get => Get("SavedView_MatchWindowTitles_Help");
        }

        public static string Tray_SavedViews {
            get => Get("Tray_SavedViews");
        }

        public static string Tray_Tooltip_OneOutput {
            get => Get("Tray_Tooltip_OneOutput");
        }

        public static string Tray_Tooltip_ManyOutputs {
            get => Get("Tray_Tooltip_ManyOutputs");
        }

        public static string Action_Freeze {
            get => Get("Action_Freeze");
        }

        public static string Action_Unfreeze {
            get => Get("Action_Unfreeze");
        }

        public static string Action_PrivacyPause {
            get => Get("Action_PrivacyPause");
        }

        public static string Action_ResumeSharing {
            get => Get("Action_ResumeSharing");
        }

        public static string Output_PausedBadge {
            get => Get("Output_PausedBadge");
        }

        public static string Output_ThumbnailPaused {
            get => Get("Output_ThumbnailPaused");
        }

        public static string Output_Freeze {
            get => Get("Output_Freeze");
        }

        public static string Output_PrivacyPause {
            get => Get("Output_PrivacyPause");
        }

        public static string Output_Freeze_Tooltip {
            get => Get("Output_Freeze_Tooltip");
        }

        public static string Output_PrivacyPause_Tooltip {
            get => Get("Output_PrivacyPause_Tooltip");
        }

        public static string Output_PrivacyPause_DefaultMessage {
            get => Get("Output_PrivacyPause_DefaultMessage");
        }

        public static string Output_StreamStatus_Frozen {
            get => Get("Output_StreamStatus_Frozen");
        }

        public static string Output_StreamStatus_PrivacyPaused {
            get => Get("Output_StreamStatus_PrivacyPaused");
        }

        public static string ProFeature_PresentationControls_Tooltip {
            get => Get("ProFeature_PresentationControls_Tooltip");
        }

        public static string Settings_Presentation {
            get => Get("Settings_Presentation");
        }

        public static string Settings_PrivacyPauseMessage {
            get => Get("Settings_PrivacyPauseMessage");
        }

        public static string Settings_PrivacyPauseMessage_Help {
            get => Get("Settings_PrivacyPauseMessage_Help");
        }

        public static string Action_KeepOnTop {
            get => Get("Action_KeepOnTop");
        }

        public static string Action_AlwaysOnTop {
            get => Get("Action_AlwaysOnTop");
        }

        public static string Action_TurnOffAlwaysOnTop {
            get => Get("Action_TurnOffAlwaysOnTop");
        }

        public static string Action_Close {
            get => Get("Action_Close");
        }

        public static string Action_CloseWindow {
            get => Get("Action_CloseWindow");
        }

        public static string Action_Close_Tooltip {
            get => Get("Action_Close_Tooltip");
        }

        public static string Action_More {
            get => Get("Action_More");
        }

        public static string FreeOverLimit_Prefix {
            get => Get("FreeOverLimit_Prefix");
        }

        public static string FreeOverLimit_GetPro {
            get => Get("FreeOverLimit_GetPro");
        }

        public static string Settings_Appearance {
            get => Get("Settings_Appearance");
        }

        public static string Settings_Appearance_Light {
            get => Get("Settings_Appearance_Light");
        }

        public static string Settings_Appearance_Dark {
            get => Get("Settings_Appearance_Dark");
        }

        public static string Settings_Appearance_System {
            get => Get("Settings_Appearance_System");
        }

        public static string Settings_WindowOptions {
            get => Get("Settings_WindowOptions");
        }

        public static string Settings_KeepOnTop {
            get => Get("Settings_KeepOnTop");
        }

        public static string Settings_KeepOnTop_Help {
            get => Get("Settings_KeepOnTop_Help");
        }

        public static string Settings_ShowBorder {
            get => Get("Settings_ShowBorder");
        }

        public static string Settings_RememberSize {
            get => Get("Settings_RememberSize");
        }

        public static string Settings_Hotkeys {
            get => Get("Settings_Hotkeys");
        }

        public static string Settings_CaptureOptions {
            get => Get("Settings_CaptureOptions");
        }

        public static string Settings_Cursor {
            get => Get("Settings_Cursor");
        }

        public static string Settings_CaptureEngine {
            get => Get("Settings_CaptureEngine");
        }

        public static string Settings_CaptureEngine_Classic {
            get => Get("Settings_CaptureEngine_Classic");
        }

        public static string Settings_CaptureEngine_Direct {
            get => Get("Settings_CaptureEngine_Direct");
        }

        public static string Settings_CaptureEngine_Help {
            get => Get("Settings_CaptureEngine_Help");
        }

        public static string Settings_StartingCapture {
            get => Get("Settings_StartingCapture");
        }

        public static string Settings_LastUsedMode {
            get => Get("Settings_LastUsedMode");
        }

        public static string Settings_LastUsedMode_Help {
            get => Get("Settings_LastUsedMode_Help");
        }

        public static string Settings_Performance {
            get => Get("Settings_Performance");
        }

        public static string Settings_LimitFps {
            get => Get("Settings_LimitFps");
        }

        public static string Settings_Fps15 {
            get => Get("Settings_Fps15");
        }

        public static string Settings_Fps30 {
            get => Get("Settings_Fps30");
        }

        public static string Settings_Fps60 {
            get => Get("Settings_Fps60");
        }

        public static string Settings_Privacy {
            get => Get("Settings_Privacy");
        }

        public static string Settings_AnalyticsTitle {
            get => Get("Settings_AnalyticsTitle");
        }

        public static string Settings_AnalyticsBody {
            get => Get("Settings_AnalyticsBody");
        }

        public static string Settings_AllowLocalUiScreenshots {
            get => Get("Settings_AllowLocalUiScreenshots");
        }

        public static string Settings_AllowLocalUiScreenshots_Help {
            get => Get("Settings_AllowLocalUiScreenshots_Help");
        }

        public static string Settings_PrivacyPolicy {
            get => Get("Settings_PrivacyPolicy");
        }

        public static string Settings_License {
            get => Get("Settings_License");
        }

        public static string Settings_LicenseType {
            get => Get("Settings_LicenseType");
        }

        public static string Settings_LicenseStatus {
            get => Get("Settings_LicenseStatus");
        }

        public static string Settings_LicenseKey {
            get => Get("Settings_LicenseKey");
        }

        public static string Settings_ThisComputer {
            get => Get("Settings_ThisComputer");
        }

        public static string Settings_Activate {
            get => Get("Settings_Activate");
        }

        public static string Settings_ActivateDifferent {
            get => Get("Settings_ActivateDifferent");
        }

        public static string Settings_Deactivate {
            get => Get("Settings_Deactivate");
        }

        public static string Settings_GetPro {
            get => Get("Settings_GetPro");
        }

        public static string Settings_LicenseButton {
            get => Get("Settings_LicenseButton");
        }

        public static string Settings_EditionTitle_Free {
            get => Get("Settings_EditionTitle_Free");
        }

        public static string Settings_EditionTitle_Trial {
            get => Get("Settings_EditionTitle_Trial");
        }

        public static string Settings_EditionTitle_Pro {
            get => Get("Settings_EditionTitle_Pro");
        }

        public static string Settings_EditionTitle_Business {
            get => Get("Settings_EditionTitle_Business");
        }

        public static string Settings_ContactSales {
            get => Get("Settings_ContactSales");
        }

        public static string Settings_ContactSalesSuffix {
            get => Get("Settings_ContactSalesSuffix");
        }

        public static string About_AppName {
            get => Get("About_AppName");
        }

        public static string About_Description1 {
            get => Get("About_Description1");
        }

        public static string About_Description2 {
            get => Get("About_Description2");
        }

        public static string About_Copyright {
            get => Get("About_Copyright");
        }

        public static string About_WebsiteLink {
            get => Get("About_WebsiteLink");
        }

        public static string About_OpenHelp {
            get => Get("About_OpenHelp");
        }

        public static string Settings_OpenHelp {
            get => Get("Settings_OpenHelp");
        }

        public static string Tray_Help {
            get => Get("Tray_Help");
        }

        public static string Help_WindowTitle {
            get => Get("Help_WindowTitle");
        }

        public static string Help_SidebarTitle {
            get => Get("Help_SidebarTitle");
        }

        public static string Help_SidebarSubtitle {
            get => Get("Help_SidebarSubtitle");
        }

        public static string Help_SearchPlaceholder {
            get => Get("Help_SearchPlaceholder");
        }

        public static string Help_Clear {
            get => Get("Help_Clear");
        }

        public static string Help_Close {
            get => Get("Help_Close");
        }

        public static string InfoBar_KeepOnTopAlways {
            get => Get("InfoBar_KeepOnTopAlways");
        }

        public static string InfoBar_KeepOnTopWhenPinned {
            get => Get("InfoBar_KeepOnTopWhenPinned");
        }

        public static string InfoBar_FreeOneOutput {
            get => Get("InfoBar_FreeOneOutput");
        }

        public static string Created_JustNow {
            get => Get("Created_JustNow");
        }

        public static string Created_MinutesAgo {
            get => Get("Created_MinutesAgo");
        }

        public static string Created_HoursAgo {
            get => Get("Created_HoursAgo");
        }

        public static string Created_DaysAgo {
            get => Get("Created_DaysAgo");
        }

        public static string Edition_SettingsFormat {
            get => Get("Edition_SettingsFormat");
        }

        public static string Picker_ClickWindows {
            get => Get("Picker_ClickWindows");
        }

        public static string Picker_WindowsPickedFormat {
            get => Get("Picker_WindowsPickedFormat");
        }

        public static string Picker_HintNone {
            get => Get("Picker_HintNone");
        }

        public static string Picker_HintSome {
            get => Get("Picker_HintSome");
        }

        public static string Picker_Done {
            get => Get("Picker_Done");
        }

        public static string Picker_DoneEnter {
            get => Get("Picker_DoneEnter");
        }

        public static string Region_DragHint {
            get => Get("Region_DragHint");
        }

        public static string Region_EscHint {
            get => Get("Region_EscHint");
        }

        private static readonly System.Resources.ResourceManager ResourceManager =
            new System.Resources.ResourceManager("WindowThis.Properties.Strings", typeof(Strings).Assembly);
    }
}
