using System;
using System.IO;
using System.Text;

namespace DaldaTia.Infrastructure.Classes;

// Writes text files through a temporary file in the destination directory.
public static class DaldaTiaAtomicFileWriter
{
    public static void WriteAllText(string path, string text, Encoding encoding)
    {
        string directory = Path.GetDirectoryName(Path.GetFullPath(path))!;
        string tempPath = Path.Combine(string.IsNullOrEmpty(directory) ? "." : directory,
            $".{Path.GetFileName(path)}.{Guid.NewGuid():N}.tmp");

        try
        {
            // The temp file sits in the destination directory, so the move stays on one volume and
            // replaces the target in one step. A failed write leaves any existing file at path
            // untouched.
            File.WriteAllText(tempPath, text, encoding);
            File.Move(tempPath, path, overwrite: true);
        }
        catch
        {
            // Clean up the partial temp file, then rethrow so the caller sees the write or move
            // failure, not a cleanup failure.
            try { if (File.Exists(tempPath)) { File.Delete(tempPath); } }
            catch { /* The original error is the useful diagnosis. */ }

            throw;
        }
    }
}
