/*
 * Writes prepared scan points into a numbered series of files in one directory, starting a new
 * file once the current one holds ChunkSize points. Only one file is open at a time. The first
 * Write opens file 0, and later writes reuse it until it is full. The write after that closes it
 * and opens the next index. Dispose closes the last file and logs how many chunks were written.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.Core.Logging;
using Brimeto.Rw.IO.BinaryStreams.PreparedScans;

namespace Brimeto.Rw.GedoScan2.Core.Preprocessing;

/// <summary>
/// An implementation of <see cref="IPreprocessingOutputWriter"/> that creates files with up to <see cref="ChunkSize"/> points each.
/// </summary>
public class PreprocessingChunkOutputWriter : IPreprocessingOutputWriter
{
    private readonly IFileLogger _logger;

    /// <summary>
    /// Index of the file currently open, or of the next one to open when none is; it only grows.
    /// </summary>
    private int _currentIndex;
    /// <summary>
    /// Stays null until the first Write, which is how Dispose tells that nothing was written.
    /// </summary>
    private PreprocessedScanPointWriter? _currentWriter;

    /// <summary>
    /// Creates the writer.
    /// </summary>
    /// <param name="baseName"><i>baseName</i> part of the filenames <i>&lt;baseName&gt;-&lt;serialnr&gt;.scp</i>.</param>
    /// <exception cref="DirectoryNotFoundException"></exception>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public PreprocessingChunkOutputWriter(DirectoryInfo targetDirectory, string baseName, IFileLogger logger,
        long chunkSize, int deviceId)
    {
        _logger = logger;

        // Checks run in order: missing directory, invalid base name, then a chunk size that is not
        // positive (zero included).
        if (targetDirectory is null or { Exists: false })
        {
            throw new DirectoryNotFoundException(targetDirectory?.FullName);
        }

        if (string.IsNullOrEmpty(baseName) || !FileUtils.IsValidFilename(baseName))
        {
            throw new ArgumentException("'" + baseName + "' is not a valid file name.");
        }

        if (chunkSize <= 0)
        {
            throw new ArgumentOutOfRangeException("negative chunk size " + chunkSize + " is out of range.");
        }

        TargetDirectory = targetDirectory;
        BaseName = baseName;
        Extension = ".scp";
        ChunkSize = chunkSize;
        DeviceId = deviceId;
    }

    /// <summary>
    /// The output directory to write into.
    /// </summary>
    public DirectoryInfo TargetDirectory { get; }

    /// <summary>
    /// Base name of the output filenames <i>&lt;BaseName&gt;-&lt;serialnr&gt;</i>.
    /// </summary>
    public string BaseName { get; }

    /// <summary>
    /// The extension of the filenames <i>&lt;BaseName&gt;-&lt;serialnr&gt;</i> minus the <i>&lt;BaseName&gt;-&lt;serialnr&gt;</i> part.
    /// </summary>
    public string Extension { get; }

    /// <summary>
    /// Maximum number of scan points saved to one file. See <see cref="PreprocessingChunkOutputWriter"/>
    /// </summary>
    public long ChunkSize { get; }

    /// <summary>
    /// The device this writer produces outputs for.
    /// </summary>
    public int DeviceId { get; }

    /// <summary>
    /// Will encode the device ID (using <i>#</i> notation) for all following outputs when enabled.
    /// </summary>
    public bool EncodeDeviceIdInFilenames { get; set; }

    /// <inheritdoc />
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public void Write(PreprocessedScanPoint scanPoint)
    {
        PreprocessedScanPointWriter writer = GetOrCreateWriter();
        writer.Write(scanPoint);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private PreprocessedScanPointWriter GetOrCreateWriter()
    {
        PreprocessedScanPointWriter? existing = _currentWriter;
        // The first file opens lazily, so a writer that never receives a point creates no file.
        if (existing is null)
        {
            string filename = GetFileName(_currentIndex);
            _logger.Info($"Writing to '{filename}' (up to {ChunkSize} scan points)...");

            return _currentWriter = new PreprocessedScanPointWriter(File.Create(filename));
        }

        // Position is compared with ChunkSize as the count of points in the current file. A full
        // file is switched only when the next point arrives, so no empty trailing file appears
        // when the total is an exact multiple.
        if (existing.Position < ChunkSize)
        {
            return existing;
        }

        existing.Dispose();
        // File.Create overwrites any existing file of the same name.
        ++_currentIndex;

        string nextFilename = GetFileName(_currentIndex);
        _logger.Info($"Writing to '{nextFilename}' (up to {ChunkSize} scan points)...");
        return _currentWriter = new PreprocessedScanPointWriter(File.Create(nextFilename));
    }

    internal string GetFileName(int index)
    {
        if (index < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(index), "negative index");
        }

        // Example: base name "scan", index 7 and device 2 with encoding on give "scan-007#2.scp",
        // and indexes beyond 999 simply get more digits. The encoding flag is read whenever a file
        // is opened, so changing it affects only later files.
        StringBuilder fileNameBuilder = new(BaseName);
        fileNameBuilder.Append('-');
        fileNameBuilder.Append(index.ToString().PadLeft(3, '0'));
        if (EncodeDeviceIdInFilenames)
        {
            fileNameBuilder.Append('#');
            fileNameBuilder.Append(DeviceId);
        }

        fileNameBuilder.Append(Extension);

        string filenamePart = fileNameBuilder.ToString();
        return Path.Combine(TargetDirectory.FullName, filenamePart);
    }

    /// <summary>
    ///     Finishes writing and releases all resources.
    /// </summary>
    public void Dispose()
    {
        PreprocessedScanPointWriter? last = _currentWriter;
        if (last is not null)
        {
            // Fractional count of chunks, e.g. 250 points in file index 2 with a chunk size of
            // 1000 gives 2.25, printed with invariant culture as "2.25".
            double completed = (double)last.Position / ChunkSize + _currentIndex;

            string completedText = completed.ToString("F", CultureInfo.InvariantCulture);
            _logger.Info($"Writing done ({completedText} chunks, {ChunkSize} scan points each)");

            last.Dispose();
        }
        else
        {
            _logger.Info("Writing cancelled (no scan points written at all)");
        }
    }
}
