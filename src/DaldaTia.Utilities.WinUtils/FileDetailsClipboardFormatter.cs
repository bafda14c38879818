/*
 * Renders file items as a Markdown table for the clipboard. Format wraps a single table for a
 * standalone copy, and AppendTable writes into a shared builder so that the duplicate formatter
 * can place one table under each group header.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DaldaTia.Infrastructure.Classes;
using DaldaTia.Infrastructure.Extensions;

namespace DaldaTia.Utilities.WinUtils
{
    public static class FileDetailsClipboardFormatter
    {
        public static string Format(IEnumerable<FileItem> items, string nameColumnHeader, bool includeSizeColumn = true)
        {
            List<FileItem> itemList = items?.ToList() ?? new List<FileItem>();

            if (itemList.Count == 0)
                return string.Empty;

            StringBuilder builder = new StringBuilder();
            AppendTable(builder, itemList, nameColumnHeader, includeSizeColumn);

            return builder.ToString();
        }

        public static void AppendTable(StringBuilder builder, IEnumerable<FileItem> items, string nameColumnHeader, bool includeSizeColumn = true)
        {
            builder
                .Append("| ").Append(DaldaTiaMarkdownFormatter.EscapeTableCell(nameColumnHeader)).Append(" | Path | ")
                .AppendLine(includeSizeColumn ? "File Size | Created | Modified |" : "Created | Modified |");

            // Header, separator and row cells must agree in count: five columns with size and four
            // without. The ---: marker right-aligns the size column.
            builder.AppendLine(includeSizeColumn ? "| --- | --- | ---: | --- | --- |" : "| --- | --- | --- | --- |");

            foreach (FileItem item in items)
            {
                // Names and folders go through InlineCode, while only the caller's header and the
                // size text go through EscapeTableCell. Dates are written with ToReadableOrEmpty.
                builder
                    .Append("| ").Append(DaldaTiaMarkdownFormatter.InlineCode(item.FileName))
                    .Append(" | ").Append(DaldaTiaMarkdownFormatter.InlineCode(item.DirectoryPath));

                if (includeSizeColumn)
                    builder.Append(" | ").Append(DaldaTiaMarkdownFormatter.EscapeTableCell(item.FormattedSize));

                builder
                    .Append(" | ").Append(item.CreatedDateTime.ToReadableOrEmpty())
                    .Append(" | ").Append(item.ModifiedDateTime.ToReadableOrEmpty())
                    .AppendLine(" |");
            }
        }
    }
}
