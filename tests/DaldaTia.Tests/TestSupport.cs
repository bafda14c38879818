using System.Globalization;
using DaldaTia.Infrastructure.Settings;
using DaldaTia.Utilities.WinUtils.ApplicationData;

namespace DaldaTia.Tests;

/// <summary>
/// A temporary folder per test; every test that touches the disk writes only below it.
/// </summary>
public sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("daldatia-").FullName;

    /// <summary>Creates a file (and its folders) below the temporary folder.</summary>
    public string File(string relativePath, string content = "x")
    {
        string path = System.IO.Path.Combine(Path, relativePath);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        System.IO.File.WriteAllText(path, content);
        return path;
    }

    public string Folder(string relativePath) => Directory.CreateDirectory(System.IO.Path.Combine(Path, relativePath)).FullName;

    public void Dispose()
    {
        try { Directory.Delete(Path, recursive: true); }
        catch (IOException) { }
    }
}

/// <summary>
/// Sets the current culture for culture-dependent output (N0, N2, "G") and puts the old one back.
/// </summary>
public sealed class CultureScope : IDisposable
{
    private readonly CultureInfo _previous = CultureInfo.CurrentCulture;

    public CultureScope(string name) => CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo(name);

    public void Dispose() => CultureInfo.CurrentCulture = _previous;
}

/// <summary>
/// Makes the program's Preferences with the user's local application data pointed at a temporary
/// folder (XDG_DATA_HOME, which .NET reads on Linux). Tests that use it share the "Preferences"
/// collection, since Preferences.Current is one per process.
/// </summary>
public static class TestPreferences
{
    public static Preferences Create(TempFolder temp)
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", temp.Path);
        // Refuses to run where the redirect does not hold, so the real user's settings stay untouched.
        if (!Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).StartsWith(temp.Path))
            throw new InvalidOperationException("The settings location cannot be pointed at a temporary folder here.");

        return new Preferences("DaldaTia", "WinUtils", DaldaTiaSettingsLocationOptions.LocalApplicationData);
    }
}
