/*
 * Orders data tree nodes first by a fixed rank per node type and then, within one rank, by header
 * with AlphanumericStringComparer. The ranks put background workers first, then parent
 * measurements, measurements and 3D analyses, followed by the analysis children from registered
 * points through shape tracing lines. Any object whose type has no rank makes the comparison throw
 * NotSupportedException, so every node type shown in a tree sorted with this converter must have a
 * rank in GetTypeOrder.
 */
using System;
using System.Collections;
using Brimeto.Rw.Core.Sorting;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.Clouds;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedScans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.OverheadLines;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.RegisteredLines;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.ShapeTracingLines;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Images;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;
using Brimeto.Rw.Wpf.Core.Converters;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Converters
{
    public class DataTreeSortConverter : TreeViewItemViewModelSortConverter
    {
        public DataTreeSortConverter()
        {
            Comparer = new DataTreeComparer();
        }

        /// <summary>
        /// custom comparator class to control the order in which the first level nodes appear
        /// </summary>
        private class DataTreeComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                // order by type first
                int typeResult = CompareTypeOrder(x, y);
                if (typeResult != 0)
                {
                    return typeResult;
                }

                // sort alphabetically if they have the same type
                if (x is ITreeViewItemViewModel extendedViewModelX && y is ITreeViewItemViewModel extendedViewModelY)
                {
                    return AlphanumericStringComparer.CompareStrings(extendedViewModelX.Header, extendedViewModelY.Header);
                }

                // Reached when ranks tie but either side is not an ITreeViewItemViewModel. This
                // includes two nulls: both rank 0, null fails the pattern, and the message reads
                // "null vs null".
                throw new NotSupportedException($"Unknown types to compare: {x?.GetType().ToString() ?? "null"} vs {y?.GetType().ToString() ?? "null"}");
            }

            private static int CompareTypeOrder(object x, object y)
            {
                int xValue = GetTypeOrder(x);
                int yValue = GetTypeOrder(y);

                // Plain subtraction cannot overflow because ranks lie between 0 and 28. For
                // example, a track (24) against a scan (25) gives -1, so tracks sort above scans.
                return xValue - yValue;
            }

            private static int GetTypeOrder(object obj)
            {
                // Null ranks 0, ahead of every node type.
                if (obj == null)
                {
                    return 0;
                }

                if (obj is BackgroundWorkerNodeViewModel)
                {
                    return 1;
                }

                // Tested before MeasurementNodeViewModel, so an object matching both checks gets
                // rank 2 rather than 10.
                if (obj is ParentMeasurementNodeViewModel)
                {
                    return 2;
                }

                if (obj is MeasurementNodeViewModel)
                {
                    return 10;
                }

                if (obj is Analysis3DNodeViewModel)
                {
                    return 11;
                }

                if (obj is RegisteredPointsNodeViewModel)
                {
                    return 20;
                }

                if (obj is RegisteredLinesNodeViewModel)
                {
                    return 21;
                }

                if (obj is OverheadLineNodeViewModel)
                {
                    return 22;
                }

                if (obj is ImageCollectionNodeViewModel)
                {
                    return 23;
                }

                // Tracks and linked tracks share rank 24, and scans and linked scans share 25, so
                // each pair is mixed together and ordered by header.
                if (obj is TrackNodeViewModel or LinkedTrackNodeViewModel)
                {
                    return 24;
                }

                if (obj is ScanNodeViewModel or LinkedScanNodeViewModel)
                {
                    return 25;
                }

                if (obj is CloudNodeViewModel)
                {
                    return 26;
                }

                if (obj is LinkedFixPointSelection)
                {
                    return 27;
                }

                if (obj is ShapeTracingLineNodeViewModel)
                {
                    return 28;
                }

                throw new NotSupportedException("Unknown type to compare: " + obj.GetType());

            }
        }
    }

}
