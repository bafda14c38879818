/*
 * Supplies the tooltip for the folder tree header. It states that a checked folder counts as
 * selected, and that checking one clears the check on its ancestors and its subfolders, so
 * selected folders never nest.
 */
using System.Collections.ObjectModel;
using DaldaTia.Infrastructure.Constants;
using DaldaTia.Infrastructure.WPF;

namespace DaldaTia.Utilities.WinUtils;

public sealed class TreeViewExplorerHeaderToolTipLines : DaldaTiaToolTipLinesMarkupExtensionBase
{
    #region Overrides

    /// <summary>
    /// Both deselection rules sit as indented lines under one bullet, with the second closing that
    /// group with SINGLE_LINE.
    /// </summary>
    protected override ObservableCollection<string> Lines => new ObservableCollection<string>
    {
        $"{DaldaTiaConstants.BULLET_POINT}A checked folder is considered as a selected folder.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}When a folder is checked:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}All parent and ancestor folders are automatically deselected.",
        $"{DaldaTiaConstants.TRIPLE_SPACE}All subfolders under the selected folder are also deselected.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}You can select multiple folders.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}You can select multiple folders, even from different drives.{DaldaTiaConstants.SINGLE_LINE}"
    };

    #endregion Overrides
}
