/*
 * Supplies a tooltip's text as a fixed list of strings, returned through the Lines override of the
 * tooltip markup extension base. The text is for the intelligent hash matching checkbox. It says
 * which 1MB parts of a file are hashed at each file-size tier, and that the whole file is hashed
 * when the option is off.
 */
using System.Collections.ObjectModel;
using DaldaTia.Infrastructure.Constants;
using DaldaTia.Infrastructure.WPF;

namespace DaldaTia.Utilities.WinUtils;

public sealed class CheckboxIntelligentHashMatchingToolTipLines : DaldaTiaToolTipLinesMarkupExtensionBase
{
    #region Overrides

    /// <summary>
    /// Each read builds a new collection. Every tier is a bullet line followed by an indented
    /// detail line that ends with SINGLE_LINE, which keeps the tiers apart. The thresholds and
    /// sample sizes are literal text, so they must be edited by hand to stay in step with any
    /// change in how files are sampled.
    /// </summary>
    protected override ObservableCollection<string> Lines => new ObservableCollection<string>
    {
        $"{DaldaTiaConstants.BULLET_POINT}For files smaller than 5MB:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}The hash of the entire file is calculated.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}For files 5MB or larger:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}Hash of the first 1MB and the last 1MB is calculated.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}For files 10MB or larger:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}Hash of the first 1MB, middle 1MB, and last 1MB is calculated.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}For files 20MB or larger:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}Hash of the first 1MB, quarter 1MB, middle 1MB, three-quarter 1MB, and last 1MB is calculated.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}For files 100MB or larger:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}In addition to the above, evenly spaced 1MB samples are hashed at regular intervals across the file.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}When this option is unchecked:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}The hash of the entire file is calculated.{DaldaTiaConstants.SINGLE_LINE}"
    };

    #endregion Overrides
}
