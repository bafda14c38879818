/*
 * Supplies the two-line tooltip text for the only-find-folders checkbox through the Lines
 * override.
 */
using System.Collections.ObjectModel;
using DaldaTia.Infrastructure.Constants;
using DaldaTia.Infrastructure.WPF;

namespace DaldaTia.Utilities.WinUtils;

public sealed class CheckboxOnlyFindFoldersToolTipLines : DaldaTiaToolTipLinesMarkupExtensionBase
{
    #region Overrides

    /// <summary>
    /// A new collection is built on each read. As in the other tooltip lists, the detail line ends
    /// with SINGLE_LINE.
    /// </summary>
    protected override ObservableCollection<string> Lines => new ObservableCollection<string>
    {
        $"{DaldaTiaConstants.BULLET_POINT}When this option is checked:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}Search will be limited to displaying the folders only.{DaldaTiaConstants.SINGLE_LINE}"
    };

    #endregion Overrides
}
