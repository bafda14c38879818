/*
 * Supplies the tooltip for the folder list header. It covers entering one folder per line, using
 * entries as typed without wildcard expansion, exclude patterns still applying, and how the list
 * is kept between sessions.
 */
using System.Collections.ObjectModel;
using DaldaTia.Infrastructure.Constants;
using DaldaTia.Infrastructure.WPF;

namespace DaldaTia.Utilities.WinUtils;

public sealed class FolderListHeaderToolTipLines : DaldaTiaToolTipLinesMarkupExtensionBase
{
    #region Overrides

    /// <summary>
    /// Lines without SINGLE_LINE are sub-lines of the bullet above them, such as the two indented
    /// notes on using folders as entered. The text describes how folder entries are handled, so it
    /// has to follow any change to that handling.
    /// </summary>
    protected override ObservableCollection<string> Lines => new ObservableCollection<string>
    {
        $"{DaldaTiaConstants.BULLET_POINT}Enter one folder per line, for example D:\\Projects.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}Folders are used exactly as entered:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}Wildcards are not expanded.",
        $"{DaldaTiaConstants.TRIPLE_SPACE}A folder that does not exist is reported before the operation starts.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}Include/Exclude Folder(s) With Pattern(s) still apply:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}A folder whose own name matches an exclude pattern is skipped.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}You can enter multiple folders, even from different drives.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}Entering a folder and its sub-folder scans the outer folder only once.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}The list is saved between sessions, sorted with duplicates removed.{DaldaTiaConstants.SINGLE_LINE}"
    };

    #endregion Overrides
}
