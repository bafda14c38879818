/*
 * Builds a single message string from the failed paths: a count line, a line of possible causes,
 * and a truncated list of the paths, separated by DOUBLE_LINE.
 */
using System.Collections.Generic;
using DaldaTia.Infrastructure.Classes;
using DaldaTia.Infrastructure.Constants;

namespace DaldaTia.Utilities.WinUtils;

// Builds the message reporting the items that could not be deleted.
public static class DeleteFailureMessage
{
    /// <summary>
    /// The count is formatted with N0, so 1234 shows as 1,234 in an en-US culture. The path list is
    /// cut at DEFAULT_MAX_LISTED entries, with "more" passed as the overflow label.
    /// </summary>
    public static string Build(IList<string> failedPaths, string itemLabel)
    {
        return
        $"{failedPaths.Count:N0} of the selected {itemLabel} could not be deleted." +
        DaldaTiaConstants.DOUBLE_LINE +
        "They may be in use, read-only, or you may not have permission to delete them." +
        DaldaTiaConstants.DOUBLE_LINE +
        DaldaTiaTruncatedListFormatter.Build(failedPaths, DaldaTiaTruncatedListFormatter.DEFAULT_MAX_LISTED, "more");
    }
}
