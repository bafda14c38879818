/*
 * Plain data row holding a path, name, directory, type text and timestamp. Its strings start empty
 * instead of null.
 */
using System;

namespace DaldaTia.Utilities.WinUtils;

public class TouchResultItem
{
    public string FullPath { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string DirectoryPath { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public DateTime TouchDateTime { get; set; }
}
