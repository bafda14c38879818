namespace DaldaTia.Infrastructure.Settings;

/// <summary>
/// A settings object or one of its sections: defaults are set up when no saved file can be read,
/// and every loaded value is checked before use.
/// </summary>
public interface IDaldaTiaSettings
{
    void InitializeDefaultSettings();

    void ValidateSettings();
}
