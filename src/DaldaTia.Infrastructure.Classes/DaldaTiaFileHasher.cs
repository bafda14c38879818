using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DaldaTia.Infrastructure.Classes;

/// <summary>
/// Produces fingerprints for duplicate detection. Two files match only if both were hashed with the
/// same sampleLargeFiles setting, because sampled and full results have different shapes.
/// </summary>
public static class DaldaTiaFileHasher
{
    /// <summary>Separator between the segments of a chunked sample hash.</summary>
    public const char CHUNK_SEPARATOR = '.';

    private const long ONE_MB = 1 * 1024 * 1024;
    // Size tiers at which more sample points are added.
    private const long THRESHOLD_5MB = 5L * 1024 * 1024;
    private const long THRESHOLD_10MB = 10L * 1024 * 1024;
    private const long THRESHOLD_20MB = 20L * 1024 * 1024;
    private const long THRESHOLD_100MB = 100L * 1024 * 1024;
    private const long TEN_MB = 10L * 1024 * 1024;
    private const int MAX_SAMPLE_POINTS = 20;

    /// <summary>
    /// Returns a content fingerprint suited to duplicate detection.
    /// Files of 5 MB or more are sampled instead of fully hashed;
    /// more sample points are added at 10, 20 and 100 MB.
    /// Sampling trades a full-content guarantee for I/O speed on large files.
    /// </summary>
    public static string ComputeHash(string filePath, long fileSize, bool sampleLargeFiles) {
        // Below the sampled threshold (or sampling disabled), use the full hash.
        if (!sampleLargeFiles || fileSize < THRESHOLD_5MB)
            return ComputeFullHash(filePath);

        var result = new StringBuilder();
        using var fileStream = new FileStream(
            filePath, FileMode.Open, FileAccess.Read, FileShare.Read);

        // Every sample window is 1 MB. Sampled files are at least 5 MB, so the last window's
        // start, fileSize minus 1 MB, is never negative.
        int sampleSize = (int)ONE_MB;
        byte[] buffer = new byte[sampleSize];

        // Always sample the first and last MB.
        result.Append(HashAtPosition(fileStream, buffer, 0));
        result.Append(CHUNK_SEPARATOR);
        // At 5 MB the first and last windows do not overlap, so each byte in them is covered once.
        result.Append(HashAtPosition(fileStream, buffer, fileSize - sampleSize));

        // Sample the middle of the file.
        if (fileSize >= THRESHOLD_10MB) {
            result.Append(CHUNK_SEPARATOR);
            result.Append(HashAtPosition(fileStream, buffer, fileSize / 2));
        }

        // Size-tiered: larger files get progressively more sample points.
        if (fileSize >= THRESHOLD_20MB) {
            result.Append(CHUNK_SEPARATOR);
            result.Append(HashAtPosition(fileStream, buffer, fileSize / 4));
            result.Append(CHUNK_SEPARATOR);
            result.Append(HashAtPosition(fileStream, buffer, fileSize * 3L / 4));
        }

        // Equidistant sampling for very large files, spaced at least 10 MB apart.
        if (fileSize >= THRESHOLD_100MB) {
            // Worked example: at 200 MB the step is max(10 MB, 10 MB) = 10 MB. That adds points at
            // 10, 20 … 190 MB, 19 in all, since 200 MB would fall past the last window's start of
            // 199 MB. At 1 GB the step is about 51 MB, again 19 points. Above 100 MB the loop
            // therefore adds at most 19 points.
            long step = Math.Max(TEN_MB, fileSize / MAX_SAMPLE_POINTS);
            for (long pos = step; pos < fileSize - sampleSize; pos += step) {
                result.Append(CHUNK_SEPARATOR);
                result.Append(HashAtPosition(fileStream, buffer, pos));
            }
        }

        return result.ToString();
    }

    /// <summary>Computes the full SHA-256 hash of a file.</summary>
    public static string ComputeFullHash(string filePath) {
        using var stream = File.OpenRead(filePath);
        using var sha256 = SHA256.Create();
        return Convert.ToHexString(sha256.ComputeHash(stream));
    }

    /// <summary>
    /// Hashes one sample window starting at <paramref name="position"/>.
    /// Reads up to <c>buffer.Length</c> bytes from a shared stream, so it
    /// works on any readable, seekable stream. Hashing only the bytes
    /// read keeps a near-end position producing a valid, smaller hash.
    /// </summary>
    public static string HashAtPosition(Stream stream, byte[] buffer, long position)
    {
        // The clamp keeps a negative position from reaching Seek. With 1 MB windows over files of
        // 5 MB or more, this method is never given one.
        stream.Seek(Math.Max(0, position), SeekOrigin.Begin);
        // throwOnEndOfStream false returns a short count near the end instead of throwing, and
        // only that many bytes are hashed.
        int bytesRead = stream.ReadAtLeast(buffer, buffer.Length, throwOnEndOfStream: false);
        using var sha256 = SHA256.Create();
        return Convert.ToHexString(sha256.ComputeHash(buffer, 0, bytesRead));
    }
}
