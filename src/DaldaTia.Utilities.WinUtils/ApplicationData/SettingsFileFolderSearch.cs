/*
 * Holds file/folder search options: a single flag, OnlyFindFolders, off by default, whose
 * initialize and validate hooks do nothing.
 */
using DaldaTia.Infrastructure.Settings;

namespace DaldaTia.Utilities.WinUtils.ApplicationData;

public sealed class SettingsFileFolderSearch : DaldaTiaSettingsBase<SettingsFileFolderSearch>, IDaldaTiaSettings
{
    public bool OnlyFindFolders { get; set; }

    public void InitializeDefaultSettings()
    {
    }

    public void ValidateSettings()
    {
    }
}
