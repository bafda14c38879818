/*
 * Supplies the tooltip for the include and exclude extension boxes, asking for one extension per
 * line, each with a leading dot.
 */
using System.Collections.ObjectModel;
using DaldaTia.Infrastructure.Constants;
using DaldaTia.Infrastructure.WPF;

namespace DaldaTia.Utilities.WinUtils;

public sealed class TextBoxIncludeExcludeFilesWithExtToolTipLines : DaldaTiaToolTipLinesMarkupExtensionBase
{
    #region Overrides

    /// <summary>
    /// The five sample extensions are indented sub-lines of the second bullet, and only the last
    /// one carries SINGLE_LINE, which closes that group.
    /// </summary>
    protected override ObservableCollection<string> Lines => new ObservableCollection<string>
    {
        $"{DaldaTiaConstants.BULLET_POINT}List one file extension per line.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}Always include a dot at the beginning of each extension. For example:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}.jpg",
        $"{DaldaTiaConstants.TRIPLE_SPACE}.mp4",
        $"{DaldaTiaConstants.TRIPLE_SPACE}.iso",
        $"{DaldaTiaConstants.TRIPLE_SPACE}.exe",
        $"{DaldaTiaConstants.TRIPLE_SPACE}.dll{DaldaTiaConstants.SINGLE_LINE}"
    };

    #endregion Overrides
}
