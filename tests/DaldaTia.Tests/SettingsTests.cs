/*
 * Covers loading preferences from storage in a temp folder and the rules inside the settings
 * sections. ValidateSettings clamps sizes, falls back on unknown units and turns off switches that
 * have nothing to act on. DeepClone gives an independent copy, and ToReadable lists a setting only
 * while its switch is on.
 */
using DaldaTia.Utilities.WinUtils.ApplicationData;

namespace DaldaTia.Tests;

[Collection("Preferences")]
public class PreferencesTests
{
    [Fact]
    public void CorruptOrMissingFile_LoadsValidatedDefaults()
    {
        using var temp = new TempFolder();
        Preferences preferences = TestPreferences.Create(temp);
        preferences.LoadSettings();
        // With no saved file yet, loading gives the defaults, where the lower size limit is 1.
        Assert.Equal(1, Preferences.GlobalSearchSettings.IgnoreFilesSmallerThanSize);

        Preferences.GlobalSearchSettings.IgnoreEmptyFiles = false;
        preferences.SaveSettings();
        // Saving writes exactly one JSON file somewhere under the temp folder; Single fails if
        // there are more.
        string file = Directory.GetFiles(temp.Path, "*.json", SearchOption.AllDirectories).Single();
        File.WriteAllText(file, "{ not json");
        preferences.LoadSettings();

        // An unreadable file is replaced by defaults, so the saved false does not survive and the
        // larger-than unit is GB.
        Assert.True(Preferences.GlobalSearchSettings.IgnoreEmptyFiles);
        Assert.Equal("GB", Preferences.GlobalSearchSettings.IgnoreFilesLargerThanUnit);
    }
}

public class SettingsRulesTests
{
    [Fact]
    public void GlobalSearchValidation_ClampsAndFallsBack()
    {
        var settings = new SettingsGlobalSearch
        {
            IgnoreFilesSmallerThanSize = 0,
            IgnoreFilesLargerThanSize = 2048,
            IgnoreFilesSmallerThanUnit = "parsec",
            IgnoreFilesLargerThanUnit = "mb",
            NormalSearch = false,
            SearchFilter = "",
            IncludeFilesWithExtensions = true,
            ExcludeFilesWithExtensions = true,
            ExcludeFoldersWithPatterns = true,
            ExcludedFolderPatterns = null!,
            FolderList = null!
        };

        settings.ValidateSettings();

        // A size of 0 rises to 1, and 2048 is lowered to 1023.
        Assert.Equal((1, 1023), (settings.IgnoreFilesSmallerThanSize, settings.IgnoreFilesLargerThanSize));
        // An unknown unit falls back to Byte, but a known one keeps the caller's case.
        Assert.Equal(("Byte", "mb"), (settings.IgnoreFilesSmallerThanUnit, settings.IgnoreFilesLargerThanUnit));
        // A regular-expression search with an empty filter falls back to a normal search for *.
        Assert.Equal((true, "*"), (settings.NormalSearch, settings.SearchFilter));
        // Including and excluding extensions at once switches both off.
        Assert.False(settings.IncludeFilesWithExtensions || settings.ExcludeFilesWithExtensions);
        Assert.False(settings.ExcludeFoldersWithPatterns);
        // A null pattern list turns its switch off and becomes empty, and a null folder list
        // becomes empty too.
        Assert.Empty(settings.ExcludedFolderPatterns);
        Assert.Empty(settings.FolderList);
    }

    [Fact]
    public void WindowsTouchValidation_TurnsEveryDateBackOnOnlyWhenAllAreOff()
    {
        var allOff = new SettingsWindowsTouch { TouchDateAccessed = false, TouchDateModified = false, TouchDateCreated = false, TouchDateLastWritten = false };
        var oneOn = new SettingsWindowsTouch { TouchDateAccessed = false, TouchDateModified = false, TouchDateCreated = false };

        allOff.ValidateSettings();
        oneOn.ValidateSettings();

        // When all four dates are off, validation turns all four back on.
        Assert.True(allOff.TouchDateAccessed && allOff.TouchDateModified && allOff.TouchDateCreated && allOff.TouchDateLastWritten);
        // oneOn leaves TouchDateLastWritten at its default, and the three flags it cleared stay
        // off.
        Assert.False(oneOn.TouchDateAccessed || oneOn.TouchDateModified || oneOn.TouchDateCreated);
    }

    [Fact]
    public void DeepClone_SharesNoListOrSection()
    {
        var original = new Settings();
        original.GlobalSearchSettings.FolderList.Add("/data");

        Settings clone = original.DeepClone();
        clone.GlobalSearchSettings.FolderList.Add("/media");
        clone.WindowsTouchSettings.OnlyTouchFiles = false;

        // The clone has its own folder list and its own touch section, so changing them leaves the
        // original alone, while plain values such as TouchDateTime are copied equal.
        Assert.Equal(["/data"], original.GlobalSearchSettings.FolderList);
        Assert.Equal(["/data", "/media"], clone.GlobalSearchSettings.FolderList);
        Assert.True(original.WindowsTouchSettings.OnlyTouchFiles);
        Assert.Equal(original.WindowsTouchSettings.TouchDateTime, clone.WindowsTouchSettings.TouchDateTime);
    }

    [Fact]
    public void ToReadable_ShowsASettingOnlyWhileItsSwitchIsOn()
    {
        var settings = new Settings();
        settings.GlobalSearchSettings.IgnoreFilesSmallerThanSize = 7;

        Assert.DoesNotContain("Ignore Files Smaller Than Size", settings.ToReadable());

        settings.GlobalSearchSettings.IgnoreFilesSmallerThan = true;
        string[] lines = settings.ToReadable().Split(Environment.NewLine);

        Assert.Equal("Global Search Settings", lines[0]);
        // The first line is the section title, and each setting sits under it indented by three
        // spaces as name, colon and value.
        Assert.Contains("   Ignore Files Smaller Than Size: 7", lines);
        Assert.Contains("Windows Touch Settings", lines);
    }
}
