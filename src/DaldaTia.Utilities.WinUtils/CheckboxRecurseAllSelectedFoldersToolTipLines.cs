/*
 * Supplies the tooltip text for the recurse-all-selected-folders checkbox, explaining the search
 * scope when it is checked and when it is unchecked.
 */
using System.Collections.ObjectModel;
using DaldaTia.Infrastructure.Constants;
using DaldaTia.Infrastructure.WPF;

namespace DaldaTia.Utilities.WinUtils;

public sealed class CheckboxRecurseAllSelectedFoldersToolTipLines : DaldaTiaToolTipLinesMarkupExtensionBase
{
    #region Overrides

    /// <summary>
    /// There is one bullet and detail pair per checkbox state, and each detail line ends with
    /// SINGLE_LINE. The collection is rebuilt on every read.
    /// </summary>
    protected override ObservableCollection<string> Lines => new ObservableCollection<string>
    {
        $"{DaldaTiaConstants.BULLET_POINT}When this option is checked:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}Search will include the selected folders and all their sub-folders.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}When this option is unchecked:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}Search will be limited to the selected folders only.{DaldaTiaConstants.SINGLE_LINE}"
    };

    #endregion Overrides
}
