/*
 * Holds the Windows touch options: whether only files are touched, which of four file dates to
 * set, and the time to set them to. ValidateSettings makes sure at least one date stays selected.
 */
using DaldaTia.Infrastructure.Settings;

namespace DaldaTia.Utilities.WinUtils.ApplicationData;

public sealed class SettingsWindowsTouch : DaldaTiaSettingsBase<SettingsWindowsTouch>, IDaldaTiaSettings
{
    public bool OnlyTouchFiles { get; set; } = true;
    public bool TouchDateAccessed { get; set; } = true;
    public bool TouchDateModified { get; set; } = true;
    public bool TouchDateCreated { get; set; } = true;
    public bool TouchDateLastWritten { get; set; } = true;
    /// <summary>
    /// Defaults to the local time at construction, with milliseconds dropped.
    /// </summary>
    public DateTime TouchDateTime { get; set; } = new(
        DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
        DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

    public void InitializeDefaultSettings()
    {
    }

    public void ValidateSettings()
    {
        if (!TouchDateAccessed && !TouchDateModified && !TouchDateCreated && !TouchDateLastWritten)
        {
            TouchDateAccessed = true;
            TouchDateModified = true;
            TouchDateCreated = true;
            TouchDateLastWritten = true;
        }
    }
}
