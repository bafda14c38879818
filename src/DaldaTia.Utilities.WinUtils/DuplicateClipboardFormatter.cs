/*
 * Turns duplicate-file results into clipboard text, either as Markdown sections with one table per
 * hash group or as plain grouped path lists. Both outputs regroup the given items by CheckSum.
 * Each header takes its count from the full duplicate groups when the key is found there, so it
 * reports the whole group even when only some of its files were passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DaldaTia.Infrastructure.Classes;

namespace DaldaTia.Utilities.WinUtils
{
    public static class DuplicateClipboardFormatter
    {
        /// <summary>
        /// Of n matching files, n - 1 are duplicates of one; for example, 3 gives "2 duplicate(s)
        /// among 3 file(s)".
        /// </summary>
        public static string BuildGroupHeader(int itemCount) => $"{itemCount - 1} duplicate(s) among {itemCount} file(s)";

        public static string FormatDetails(IEnumerable<FileItem> items, IEnumerable<IGrouping<string, FileItem>> duplicateGroups)
        {
            List<FileItem> itemList = items?.ToList() ?? new List<FileItem>();

            if (itemList.Count == 0)
                return string.Empty;

            Dictionary<string, int> groupSizes = BuildGroupSizes(duplicateGroups);
            StringBuilder builder = new StringBuilder();

            // Items with a null CheckSum share the empty key and end up in one group.
            foreach (var group in itemList.GroupBy(item => item.CheckSum ?? string.Empty))
            {
                FileItem representative = group.First();

                if (!groupSizes.TryGetValue(group.Key, out int count))
                    count = group.Count();

                builder.Append("### ").AppendLine(BuildGroupHeader(count));
                builder.AppendLine();

                builder.Append("- **File Size:** ").AppendLine(representative.FormattedSize);

                // The hash line is written only when InlineCode yields non-empty text for the
                // stripped key.
                string hash = DaldaTiaMarkdownFormatter.InlineCode(CheckSumFormat.StripFileSize(group.Key));

                if (hash.Length > 0)
                    builder.Append("- **Hash:** ").AppendLine(hash);

                builder.AppendLine();

                FileDetailsClipboardFormatter.AppendTable(builder, group, "File Name", includeSizeColumn: false);
                builder.AppendLine();
            }

            return builder.ToString();
        }

        /// <summary>
        /// The caller picks which path string lists each file, and deduplicate is passed on to the
        /// text list formatter. Null items give an empty string; null duplicateGroups only makes
        /// every header fall back to the local group count.
        /// </summary>
        public static string Format(IEnumerable<FileItem> items, IEnumerable<IGrouping<string, FileItem>> duplicateGroups, Func<FileItem, string> pathSelector, bool deduplicate = false)
        {
            if (items == null)
                return string.Empty;

            Dictionary<string, int> groupSizes = BuildGroupSizes(duplicateGroups);

            return DaldaTiaTextListFormatter.FormatGroups(
                items.GroupBy(item => item.CheckSum ?? string.Empty)
                     .Select(group => (
                         Label: BuildGroupHeader(groupSizes.TryGetValue(group.Key, out int count) ? count : group.Count()),
                         Paths: group.Select(pathSelector))),
                deduplicate
            );
        }

        private static Dictionary<string, int> BuildGroupSizes(IEnumerable<IGrouping<string, FileItem>> duplicateGroups)
        {
            Dictionary<string, int> groupSizes = new Dictionary<string, int>();

            if (duplicateGroups != null)
            {
                foreach (IGrouping<string, FileItem> group in duplicateGroups)
                {
                    // Indexer assignment lets a repeated key overwrite the earlier size rather
                    // than throw.
                    groupSizes[group.Key] = group.Count();
                }
            }

            return groupSizes;
        }
    }
}
