using System.Text.Json;
using DaldaTia.Infrastructure.Classes;
using DaldaTia.Infrastructure.Extensions;

namespace DaldaTia.Infrastructure.Settings;

/// <summary>
/// The application's one settings object and its file. The instance made last is the shared
/// <see cref="Instance"/>.
/// </summary>
public abstract class DaldaTiaApplicationSettings<T> where T : DaldaTiaSettingsBase<T>, IDaldaTiaSettings, new()
{
    private const string SETTINGS_FILE_NAME = "Settings.json";

    private static readonly JsonSerializerOptions FileOptions = new() { WriteIndented = true };

    private readonly string _settingsFilePath;

    public static DaldaTiaApplicationSettings<T> Instance { get; private set; } = null!;

    public T MySettings { get; private set; } = new();

    protected DaldaTiaApplicationSettings(string companyName, string appName, DaldaTiaSettingsLocationOptions location)
    {
        Environment.SpecialFolder folder = location == DaldaTiaSettingsLocationOptions.RoamingApplicationData
            ? Environment.SpecialFolder.ApplicationData
            : Environment.SpecialFolder.LocalApplicationData;
        _settingsFilePath = Path.Combine(Environment.GetFolderPath(folder), companyName, appName, SETTINGS_FILE_NAME);

        Instance = this;
    }

    /// <summary>
    /// Reads the settings file; a missing or unreadable file gives the defaults. Either way the
    /// values are validated before use.
    /// </summary>
    public void LoadSettings()
    {
        T? settings = null;

        try
        {
            if (File.Exists(_settingsFilePath))
                settings = JsonSerializer.Deserialize<T>(File.ReadAllText(_settingsFilePath));
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            // A damaged or locked file must not stop the program: the defaults are used instead.
        }

        if (settings == null)
        {
            settings = new T();
            settings.InitializeDefaultSettings();
        }

        settings.ValidateSettings();
        MySettings = settings;
    }

    public void SaveSettings()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_settingsFilePath)!);
        DaldaTiaAtomicFileWriter.WriteAllText(_settingsFilePath, JsonSerializer.Serialize(MySettings, FileOptions), FileEncodingStyle.Utf8NoBom);
    }

    /// <summary>
    /// Puts the defaults back and saves them, so a LoadSettings that follows reads the defaults
    /// from the file.
    /// </summary>
    public void ResetSettings()
    {
        MySettings = new T();
        MySettings.InitializeDefaultSettings();
        SaveSettings();
    }
}
