/*
 * Supplies the tooltip for the touch files and folders radio button: files found by the global
 * search, together with their parent folders, get the selected attributes set to the chosen date
 * and time.
 */
using System.Collections.ObjectModel;
using DaldaTia.Infrastructure.Constants;
using DaldaTia.Infrastructure.WPF;

namespace DaldaTia.Utilities.WinUtils;

public sealed class RadioButtonTouchFilesAndFoldersToolTipLines : DaldaTiaToolTipLinesMarkupExtensionBase
{
    #region Overrides

    /// <summary>
    /// This list differs from the files-only tooltip only in its second line, which adds the parent
    /// folders.
    /// </summary>
    protected override ObservableCollection<string> Lines => new ObservableCollection<string>
    {
        $"{DaldaTiaConstants.BULLET_POINT}The [Global Search] criteria are applied to locate matching file(s).{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}For all located file(s) and their parent folder(s),",
        $"{DaldaTiaConstants.TRIPLE_SPACE}The selected [Touch Attributes] will be updated with the specified [Touch Date & Time].{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}NOTE: [Date Last Written To] applies only to folder(s).{DaldaTiaConstants.SINGLE_LINE}"
    };

    #endregion Overrides
}
