/*
 * Supplies, through its base markup extension, the lines of the tooltip that explains the include
 * and exclude folder pattern rules. It only overrides Lines; how the lines are joined and shown is
 * left to DaldaTiaToolTipLinesMarkupExtensionBase. The four matches each have a Not form, giving
 * eight rule names in all.
 */
using System.Collections.ObjectModel;
using DaldaTia.Infrastructure.Constants;
using DaldaTia.Infrastructure.WPF;

namespace DaldaTia.Utilities.WinUtils;

/// <summary>
/// Tooltip text for the folder pattern rules, in the form Rule:value. Include rules still traverse
/// every folder to reach matching sub-folders. Exclude rules prune a matching folder together with
/// everything below it.
/// </summary>
public sealed class TextBoxIncludeExcludeFoldersWithPatternToolTipLines : DaldaTiaToolTipLinesMarkupExtensionBase
{
    #region Overrides

    /// <summary>
    /// Being expression-bodied, the property builds a new collection on every read, so callers
    /// never share one list. Entries starting with BULLET_POINT open a point, and those starting
    /// with TRIPLE_SPACE continue the point before them. SINGLE_LINE is appended to the last entry
    /// of a point. The example column is padded by hand, so a renamed or added rule needs its
    /// spaces adjusted to keep the arrows aligned.
    /// </summary>
    protected override ObservableCollection<string> Lines => new ObservableCollection<string>
    {
        $"{DaldaTiaConstants.BULLET_POINT}List one rule per line. Supported rules are:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}[Not]Equals, [Not]StartsWith, [Not]EndsWith, [Not]Contains{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}For example:",
        $"{DaldaTiaConstants.TRIPLE_SPACE}Equals:bin        → Includes/Excludes folders named [bin].",
        $"{DaldaTiaConstants.TRIPLE_SPACE}NotEquals:bin     → Includes/Excludes folders NOT named [bin].",
        $"{DaldaTiaConstants.TRIPLE_SPACE}StartsWith:abc    → Includes/Excludes folders that begin with [abc].",
        $"{DaldaTiaConstants.TRIPLE_SPACE}NotStartsWith:abc → Includes/Excludes folders that DOES NOT begin with [abc].",
        $"{DaldaTiaConstants.TRIPLE_SPACE}EndsWith:xyz      → Includes/Excludes folders that end with [xyz].",
        $"{DaldaTiaConstants.TRIPLE_SPACE}NotEndsWith:xyz   → Includes/Excludes folders that DOES NOT end with [xyz].",
        $"{DaldaTiaConstants.TRIPLE_SPACE}Contains:lmn      → Includes/Excludes folders that contain [lmn].",
        $"{DaldaTiaConstants.TRIPLE_SPACE}NotContains:lmn   → Includes/Excludes folders that DOES NOT contain [lmn].{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}Include: Only folders matching at least one rule will be scanned for files.",
        $"{DaldaTiaConstants.TRIPLE_SPACE}All folders are still traversed to find matching sub-folders.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}Exclude: Folders matching any rule will be skipped entirely, including all their sub-folders.{DaldaTiaConstants.SINGLE_LINE}",
        $"{DaldaTiaConstants.BULLET_POINT}You may not get the expected result if there are conflicting rules.{DaldaTiaConstants.SINGLE_LINE}"
    };

    #endregion Overrides
}
