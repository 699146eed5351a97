/*
 * Finds and reads the overhead-line files recorded for a scan section and keeps only the lines
 * within the main track's cant base. LoadOverheadLines is the public entry point. It takes its
 * lines from a private iterator that locates the folder near the section file and reads each *.ol
 * file in turn. Both methods are iterators, so no file is touched until the result is enumerated,
 * and each file is read only when the enumerator reaches it.
 */
using System.Collections.Generic;
using System.IO;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.IO.Track.Lines;
using ValraVan;
using System;

namespace ValraVan
{
    public static class ClassSectionExtensions
    {
        private static IEnumerable<OverheadLine> ReadAllOverheadLinesForAnalysis(ClassSection sect)
        {
            if (sect == null)
            {
                yield break;
            }

            FileInfo scFileInfo = new FileInfo(sect.FileName);
            if (!scFileInfo.Exists)
            {
                yield break;
            }

            if (scFileInfo.DirectoryName == null)
            {
                yield break;
            }

            ITrackInfo mainTrackInfo = sect.MainTrackInfo;

            string baseName = sect.ScanBaseName;
            if (mainTrackInfo != null)
            {
                if (string.IsNullOrWhiteSpace(baseName))
                {
                    yield break;
                }

                // The folder is the section file's parent folder, then 9_Objects (or
                // 7_OverheadLines if that is absent), then the scan base name.
                DirectoryInfo scDirInfoNew = new DirectoryInfo(Path.Combine(scFileInfo.DirectoryName, "..", "9_Objects", baseName));
                if (!scDirInfoNew.Exists)
                {
                    scDirInfoNew = new DirectoryInfo(Path.Combine(scFileInfo.DirectoryName, "..", "7_OverheadLines", baseName));
                }

                if (!scDirInfoNew.Exists)
                {
                    yield break;
                }

                var fileInfos = scDirInfoNew.EnumerateFiles("*.ol");

                foreach (FileInfo fileInfo in fileInfos)
                {
                    OverheadLine ol;

                    // The reader is disposed before the line is yielded, so no file stays open
                    // while the caller works.
                    using (OverheadLineFileReader fileReader = new OverheadLineFileReader(fileInfo.FullName))
                    {
                        ol = fileReader.ReadOverheadLine();
                    }

                    yield return ol;
                }
            }
        }

        public static IEnumerable<OverheadLine> LoadOverheadLines(this ClassSection sect)
        {
            ITrackInfo mainTrackInfo = sect.MainTrackInfo;
            if (mainTrackInfo == null)
            {
                yield break;
            }

            // A line is kept only when its lateral offset is strictly under half the cant base.
            // With CantBase 1.5 the limit is 0.75, so 0.6 passes while 0.75 or 0.8 is dropped. The
            // negated test also drops a NaN offset.
            double halfCantBase = ((ILocalTrackInfo)mainTrackInfo).CantBase / 2;

            foreach (OverheadLine line in ReadAllOverheadLinesForAnalysis(sect))
            {
                CoordinateOffset hsCoordsinCant;
                if (!line.TryGetHeightAndStagger((ILocalTrackInfo)mainTrackInfo, out hsCoordsinCant))
                {
                    continue;
                }

                if (!(Math.Abs(hsCoordsinCant.Lateral) < halfCantBase))
                {
                    continue;
                }

                yield return line;
            }
        }
    }
}
