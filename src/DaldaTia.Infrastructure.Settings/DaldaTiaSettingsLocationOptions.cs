namespace DaldaTia.Infrastructure.Settings;

/// <summary>
/// The user folder that holds the settings file, below companyName\appName.
/// </summary>
public enum DaldaTiaSettingsLocationOptions
{
    /// <summary>The user's local application data, kept on this machine.</summary>
    LocalApplicationData,

    /// <summary>The user's roaming application data, which follows the user between machines.</summary>
    RoamingApplicationData
}
