/*
 * Supplies the tooltip for the search filter box. It explains that a normal search uses * by
 * default, and that a regular expression search falls back to it when the filter is empty or
 * invalid.
 */
using System.Collections.ObjectModel;
using DaldaTia.Infrastructure.Constants;
using DaldaTia.Infrastructure.WPF;

namespace DaldaTia.Utilities.WinUtils;

public sealed class TextBoxSearchFilterToolTipLines : DaldaTiaToolTipLinesMarkupExtensionBase
{
    #region Overrides

    /// <summary>
    /// The two fallback cases are indented under the regular expression bullet, and only the last
    /// one carries SINGLE_LINE.
    /// </summary>
    protected override ObservableCollection<string> Lines => new ObservableCollection<string>
    {
        $"{DaldaTiaConstants.BULLET_POINT}For a normal search, the filter is set to * by default.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}For a regular expression search, you need to provide a filter.",
        $"{DaldaTiaConstants.TRIPLE_SPACE}If no filter is given, it will default to a normal search with the * filter.",
        $"{DaldaTiaConstants.TRIPLE_SPACE}If invalid regular expression is given, it will default to a normal search with the * filter.{DaldaTiaConstants.SINGLE_LINE}"
    };

    #endregion Overrides
}
