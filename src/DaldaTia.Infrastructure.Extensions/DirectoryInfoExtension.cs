namespace DaldaTia.Infrastructure.Extensions;

/// <summary>
/// Name-only checks on DirectoryInfo. Neither method walks the path or touches the disk beyond
/// reading attributes.
/// </summary>
public static class DirectoryInfoExtension
{
    /// <summary>
    /// Check if the folder name is one of the special Windows system folders.
    /// </summary>
    /// <example>
    /// "$Recycle.Bin", "$WinREAgent", "$WINDOWS.~BT", "$WINDOWS.~WS", "$SysReset", "Config.Msi", "Recovery", "System Volume Information"
    /// </example>
    public static bool IsSpecialFolder(this DirectoryInfo di)
    {
        // Name is the last path segment, so a nested folder called "Recovery" anywhere in a tree
        // also counts as special.
        var dirName = di.Name;

        if (dirName.Equals("$Recycle.Bin", StringComparison.OrdinalIgnoreCase) ||
            dirName.Equals("$WinREAgent", StringComparison.OrdinalIgnoreCase) ||
            dirName.Equals("$WINDOWS.~BT", StringComparison.OrdinalIgnoreCase) ||
            dirName.Equals("$WINDOWS.~WS", StringComparison.OrdinalIgnoreCase) ||
            dirName.Equals("$SysReset", StringComparison.OrdinalIgnoreCase) ||
            dirName.Equals("Config.Msi", StringComparison.OrdinalIgnoreCase) ||
            dirName.Equals("Recovery", StringComparison.OrdinalIgnoreCase) ||
            dirName.Equals("System Volume Information", StringComparison.OrdinalIgnoreCase))
            return true;

        return false;
    }

    /// <summary>
    /// Any reparse point matches, so junctions and mount points report true too, not just symbolic
    /// links. Reading Attributes refreshes from disk and can throw for a missing folder.
    /// </summary>
    public static bool IsSymbolicLink(this DirectoryInfo di) => di.Attributes.HasFlag(FileAttributes.ReparsePoint);
}
