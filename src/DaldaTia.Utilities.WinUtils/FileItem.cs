/*
 * Holds one found file's path parts, size, timestamps and optional checksum, which is the row data
 * that the clipboard formatters group and print.
 */
using System;
using System.Collections.Concurrent;
using DaldaTia.Infrastructure.Classes;
using DaldaTia.Infrastructure.Constants;
using DaldaTia.Infrastructure.Extensions;

namespace DaldaTia.Utilities.WinUtils;

public class FileItem
{
    public string FullPath { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public string DirectoryPath { get; set; } = string.Empty;
    public string Extension { get; set; } = string.Empty;
    public string FileType { get; set; } = string.Empty;
    public long Size { get; set; }
    /// <summary>
    /// Computed from Size on every read with two decimals, so it follows any later change to Size.
    /// </summary>
    public string FormattedSize => Size.ToReadableFileSize(2);
    public DateTime CreatedDateTime { get; set; }
    public DateTime ModifiedDateTime { get; set; }
    public DateTime AccessedDateTime { get; set; }
    /// <summary>
    /// Null when no hash is set; the duplicate formatters group such items under the empty key.
    /// </summary>
    public string? CheckSum { get; set; }
}
