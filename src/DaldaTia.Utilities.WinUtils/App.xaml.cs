using System.Windows;
using DaldaTia.Infrastructure.Settings;
using DaldaTia.Utilities.WinUtils.ApplicationData;

namespace DaldaTia.Utilities.WinUtils;

/// <summary>
/// The start: the preferences exist before any window reads Preferences.Current.
/// </summary>
public partial class App : Application
{
    #region Overrides

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // The constructor makes this the shared instance; the main window loads it when shown.
        _ = new Preferences("DaldaTia", "WinUtils", DaldaTiaSettingsLocationOptions.LocalApplicationData);

        new DaldaTiaMainWindow().Show();
    }

    #endregion Overrides
}
