/*
 * Holds duplicate file search options: a single flag, IntelligentHashMatching, on by default,
 * whose initialize and validate hooks do nothing.
 */
using DaldaTia.Infrastructure.Settings;

namespace DaldaTia.Utilities.WinUtils.ApplicationData;

public sealed class SettingsDuplicateFileSearch : DaldaTiaSettingsBase<SettingsDuplicateFileSearch>, IDaldaTiaSettings
{
    public bool IntelligentHashMatching { get; set; } = true;
    public void InitializeDefaultSettings()
    {
    }

    public void ValidateSettings()
    {
    }
}
