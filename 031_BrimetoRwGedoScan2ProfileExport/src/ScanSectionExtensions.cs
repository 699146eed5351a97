/*
 * Finds the contact wire height and lateral offset for a scan section by reading the overhead line
 * files that its 3D analysis wrote. ReadAllOverheadLinesForAnalysis lazily reads every *.ol file
 * in the section's analysis folder under the current project's object directory. LoadOverheadLines
 * keeps only the lines whose projection onto the section's track lies within half the cant base of
 * the track centre. TryGetHeightAndStagger succeeds only when exactly one line remains. Because
 * both enumerations are lazy, no file is opened until TryGetHeightAndStagger materialises them
 * with ToArray.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.IO.Track.Lines;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Profile.Export;

using System.Collections.Generic;

/// <summary>
/// provides convenience methods for scan sections
/// </summary>
public static class ScanSectionExtensions
{
    private static readonly ILog Logger = LogManager.GetLogger(nameof(ScanSectionExtensions));

    /// <summary>
    /// projects overhead lines onto given track and extracts the height and the lateral position
    /// </summary>
    /// <param name="scanSection"></param>
    /// <param name="heightAndStagger"></param>
    /// <param name="error"></param>
    /// <returns></returns>
    public static bool TryGetHeightAndStagger(this ScanSection scanSection,
        out CoordinateOffset heightAndStagger, out string? error)
    {
        // get relevant track
        ITrackInfo? trackInfo = scanSection?.TrackInfo;

        // get overhead lines array
        var overheadLines = scanSection.LoadOverheadLines()
            .ToArray();

        // check if exactly one overhead line found
        error = Localizer.Get("OverheadLine/NoHeadlines");
        // The default error covers two cases: no candidate lines, and a single line that fails to
        // project. The null check comes before the cast, which expects the track info to be an
        // ILocalTrackInfo.
        if (overheadLines.Length == 1 && trackInfo is not null
            && overheadLines[0].TryGetHeightAndStagger((ILocalTrackInfo)trackInfo, out heightAndStagger))
        {
            // On success the error holds the literal text Success rather than null.
            error = "Success";
            return true;
        }
        else if (overheadLines.Length > 1)
        {
            // Two or more candidates are ambiguous, so no offset is returned and the error text is
            // switched to the multiple-lines message.
            error = Localizer.Get("OverheadLine/Multiple");
        }

        heightAndStagger = default;
        // Both failure reasons are logged at info level before the default offset is returned.
        Logger.Info(error);
        return false;
    }

    /// <summary>
    /// returns the overhead lines of the given scan section whose lateral position lies within half the cant base
    /// </summary>
    /// <param name="scanSection"></param>
    /// <returns></returns>
    private static IEnumerable<OverheadLine> LoadOverheadLines(this ScanSection scanSection)
    {
        // get relevant track
        ITrackInfo? trackInfo = scanSection?.TrackInfo;

        if (trackInfo is null)
            yield break;

        // Example: a cant base of 1.5 gives a limit of 0.75. A line at lateral −0.8 is dropped and
        // one at 0.7 is kept. The comparison is strict, so a line at exactly 0.75 is dropped as
        // well.
        var maxLateral = ((ILocalTrackInfo)trackInfo).CantBase / 2d;

        foreach (var overheadLine in ReadAllOverheadLinesForAnalysis(scanSection))
        {
            // Lines that cannot be projected onto the track are skipped. The caller projects the
            // surviving line a second time to get its offset.
            if (overheadLine.TryGetHeightAndStagger((ILocalTrackInfo)trackInfo, out var offset)
                && Math.Abs(offset.Lateral) < maxLateral)
            {
                yield return overheadLine;
            }
        }
    }

    /// <summary>
    /// reads overhead lines for analysing given scan section
    /// 3D analysis needs to be completed previously, result must be stored in Analysis folder
    /// </summary>
    /// <param name="scanSection"></param>
    /// <returns></returns>
    private static IEnumerable<OverheadLine> ReadAllOverheadLinesForAnalysis(ScanSection scanSection)
    {
        if (scanSection is null)
            yield break;

        // get relevant track and directory
        ITrackInfo? trackInfo = scanSection.TrackInfo;
        // Analysis3DName is a folder name relative to the project's object directory. It is
        // combined with the directory of GedoScan2Project.Current, so a current project must be
        // set.
        var dir = scanSection.Analysis3DName;

        if (trackInfo is null)
            yield break;

        if (string.IsNullOrWhiteSpace(dir))
            yield break;

        var directory = new DirectoryInfo(Path.Combine(GedoScan2Project.Current.ObjectDirectory, dir));

        if (!directory.Exists)
            yield break;

        // Files come in file-system enumeration order. Each one is read completely and its reader
        // disposed before the line is yielded, so no file stays open while the caller works.
        foreach (var file in directory.EnumerateFiles("*.ol"))
        {
            OverheadLine overheadLine;
            using (var reader = new OverheadLineFileReader(file.FullName))
            {
                overheadLine = reader.ReadOverheadLine();
            }
            yield return overheadLine;
        }
    }
}
