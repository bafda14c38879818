/*
 * Reads identifying metadata from an assembly and returns it as strings. Most getters read one
 * custom attribute and return an empty string when it is absent. File name and path come from
 * FileVersionInfo instead, which is resolved from the assembly location or, when that is empty,
 * from the process path; with neither known, both return "".
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DaldaTia.Infrastructure.Extensions;

public static class AssemblyExtension
{
    /// <summary>
    /// The null-conditional on the assembly makes a null assembly yield "" here.
    /// </summary>
    public static string GetAssemblyVersion(this Assembly assembly) => assembly?.GetName().Version?.ToString() ?? string.Empty;

    public static string GetAssemblyInformationalVersion(this Assembly assembly) =>
        assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? string.Empty;

    public static string GetCompany(this Assembly assembly) => assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;

    public static string GetCopyright(this Assembly assembly) => assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty;

    public static string GetDescription(this Assembly assembly) =>
        assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description ?? string.Empty;

    /// <summary>
    /// OriginalFilename is read from the file's version resource, not taken from the path. On the
    /// process-path fallback it describes the executable, not the assembly.
    /// </summary>
    public static string GetFileName(this Assembly assembly) => GetFileVersionInfo(assembly)?.OriginalFilename ?? string.Empty;

    public static string GetFilePath(this Assembly assembly) => GetFileVersionInfo(assembly)?.FileName ?? string.Empty;

    /// <summary>
    /// This reads the attribute's text, not the version resource that FileVersionInfo exposes.
    /// </summary>
    public static string GetFileVersion(this Assembly assembly) =>
        assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? string.Empty;

    /// <summary>
    /// A missing attribute yields Guid.Empty as text, not "", so an IsNullOrEmpty check cannot
    /// detect its absence.
    /// </summary>
    public static string GetGuid(this Assembly assembly) => assembly.GetCustomAttribute<GuidAttribute>()?.Value ?? Guid.Empty.ToString();

    public static string GetProduct(this Assembly assembly) => assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? string.Empty;

    public static string GetTitle(this Assembly assembly) => assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? string.Empty;

    public static string GetTrademark(this Assembly assembly) =>
        assembly.GetCustomAttribute<AssemblyTrademarkAttribute>()?.Trademark ?? string.Empty;

    /// <summary>
    /// Resolves the file-version info of an assembly from its location, falling back to the process path.
    /// Returns null when neither path is known.
    /// </summary>
    private static FileVersionInfo? GetFileVersionInfo(Assembly assembly)
    {
        // A single-file bundle has an empty Location, which FileVersionInfo.GetVersionInfo("") throws on.
        // Fall back to the process path, then null.
        var location = GetLocationOrEmpty(assembly);
        if (string.IsNullOrEmpty(location)) location = Environment.ProcessPath;
        return string.IsNullOrEmpty(location) ? null : FileVersionInfo.GetVersionInfo(location);
    }

    /// <summary>
    /// Keeping the Location access in its own method limits the single-file warning suppression to
    /// this one read.
    /// </summary>
    [UnconditionalSuppressMessage("SingleFile", "IL3000", Justification = "An empty Location is handled by falling back to Environment.ProcessPath.")]
    private static string GetLocationOrEmpty(Assembly assembly) => assembly.Location;
}
