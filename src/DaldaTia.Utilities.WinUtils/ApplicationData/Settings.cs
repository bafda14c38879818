/*
 * Roots the persisted settings in four sections, one per feature: global search, file/folder
 * search, duplicate file search and Windows touch. Each section starts as a new instance.
 * InitializeDefaultSettings and ValidateSettings pass the call on to every section in the same
 * fixed order, so one call covers the whole tree.
 */
using DaldaTia.Infrastructure.Settings;

namespace DaldaTia.Utilities.WinUtils.ApplicationData;

public sealed class Settings : DaldaTiaSettingsBase<Settings>, IDaldaTiaSettings
{
    public SettingsGlobalSearch GlobalSearchSettings { get; set; } = new();
    public SettingsFileFolderSearch FileFolderSearchSettings { get; set; } = new();
    public SettingsDuplicateFileSearch DuplicateFileSearchSettings { get; set; } = new();
    public SettingsWindowsTouch WindowsTouchSettings { get; set; } = new();   
    public void InitializeDefaultSettings()
    {
        GlobalSearchSettings.InitializeDefaultSettings();
        FileFolderSearchSettings.InitializeDefaultSettings();
        DuplicateFileSearchSettings.InitializeDefaultSettings();
        WindowsTouchSettings.InitializeDefaultSettings();
    }

    public void ValidateSettings()
    {
        GlobalSearchSettings.ValidateSettings();
        FileFolderSearchSettings.ValidateSettings();
        DuplicateFileSearchSettings.ValidateSettings();
        WindowsTouchSettings.ValidateSettings();
    }
}
