/*
 * Exposes the application's settings store as a typed singleton. Current casts the base class's
 * shared Instance to Preferences, and the four static section accessors read through
 * Instance.MySettings on every call rather than caching a section. DeepClone lets callers work
 * from a separate copy instead of the live settings.
 */
using DaldaTia.Infrastructure.Settings;

namespace DaldaTia.Utilities.WinUtils.ApplicationData;

public sealed class Preferences : DaldaTiaApplicationSettings<Settings>
{
    public static Preferences Current => (Preferences)Instance;
    public static SettingsGlobalSearch GlobalSearchSettings => Instance.MySettings.GlobalSearchSettings;
    public static SettingsFileFolderSearch FileFolderSearchSettings => Instance.MySettings.FileFolderSearchSettings;
    public static SettingsDuplicateFileSearch DuplicateFileSearchSettings => Instance.MySettings.DuplicateFileSearchSettings;
    public static SettingsWindowsTouch WindowsTouchSettings => Instance.MySettings.WindowsTouchSettings;
    
    public Preferences(string companyName, string appName, DaldaTiaSettingsLocationOptions location) : base(companyName, appName, location) { }

    /// <summary>
    /// Creates a snapshot copy of the current preferences.
    /// </summary>
    /// <returns>A new Settings instance containing all current preference values.</returns>
    public Settings DeepClone() => MySettings.DeepClone();
}
