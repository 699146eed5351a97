/*
 * Stores overhead lines and shape-tracing lines as files under the current project's working
 * directory and exports sets of lines to a DXF drawing. GetBinaryPath builds every path from
 * GedoScan2Project.Current, so a project must be loaded before any file method is called. Writes
 * create the analysis folder when needed and overwrite a file of the same name. Removals delete
 * the file and then its folder once no files remain there. The DXF export evaluates each line's
 * spline at its data-point indices, puts each line on a layer named by its feature code and
 * centers the view on the mean position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using netDxf;
using netDxf.Collections;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;
using netDxf.Units;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.IO.Track.Lines;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D
{
    public static class LinesService
    {
        public const string OverheadLineDefaultfileEnding = ".ol";

        public const string ShapeTracingLineDefaultfileEnding = ".sl";

        private static readonly ILog Logger = LogManager.GetLogger("LinesService");

        /// <summary>
        /// Returns null and writes nothing when overheadLine is null. Otherwise it returns the full
        /// path written; for example, analysis "A1" and line "OL-1" give &lt;working
        /// dir&gt;\9_Objects\A1\OL-1.ol.
        /// </summary>
        public static string? WriteOverheadLine(
            OverheadLine? overheadLine,
            string analysis3DHeader,
            string lineHeader)
        {
            if (overheadLine == null)
            {
                return null;
            }

            var path = GetBinaryPath(analysis3DHeader, lineHeader, OverheadLineDefaultfileEnding);

            var directory = Path.GetDirectoryName(path);
            if (directory != null && Directory.Exists(directory) == false)
            {
                Directory.CreateDirectory(directory);
            }

            using var writer = new OverheadLineFileWriter(path);

            writer.WriteOverheadLine(overheadLine);

            return path;
        }

        /// <summary>
        /// Unlike WriteOverheadLine, this returns no path. FileMode.Create truncates an existing
        /// file before the line is written.
        /// </summary>
        public static void WriteShapeTracingLine(
            ShapeTracingLine? shapeTracingLine,
            string analysis3DHeader,
            string lineHeader)
        {
            if (shapeTracingLine == null)
            {
                return;
            }

            var path = GetBinaryPath(analysis3DHeader, lineHeader, ShapeTracingLineDefaultfileEnding);

            var directory = Path.GetDirectoryName(path);
            if (directory != null && Directory.Exists(directory) == false)
            {
                Directory.CreateDirectory(directory);
            }

            using FileStream stream = File.Open(path, FileMode.Create);
            ShapeTracingLineIo.Write(stream, shapeTracingLine);
        }

        public static void RemoveOverheadLine(string header, string analysis3DHeader)
        {
            Logger.Info("Removing overhead line " + header);

            RemoveLine(GetBinaryPath(analysis3DHeader, header, OverheadLineDefaultfileEnding));
        }

        public static void RemoveShapeTracingLine(string header, string analysis3DHeader)
        {
            Logger.Info("Removing shape tracing line " + header);

            RemoveLine(GetBinaryPath(analysis3DHeader, header, ShapeTracingLineDefaultfileEnding));
        }

        /// <summary>
        /// Each line and its feature code keep the same index in both arrays, and
        /// AddPolyLineToDxfFile relies on that to put each polyline on its layer.
        /// </summary>
        public static void WriteDxfFile(ILineObject[] lines, string fileName)
        {
            ArgumentNullException.ThrowIfNull(lines);

            // The inner sequences are lazy, so each spline is evaluated once when its polyline is
            // built and again when the view center is computed.
            var vertices =
                lines.Select(l => GetOriginalPoints(l.Line.Line)).ToArray();

            var featureCodes = lines.Select(f => f.FeatureCode).ToArray();
            AddPolyLineToDxfFile(vertices, featureCodes, fileName);
        }

        /// <summary>
        /// Moves files from the older 7_OverheadLines\&lt;analysis&gt; folder into
        /// 9_Objects\&lt;analysis&gt;. A file whose name already exists at the target is left where
        /// it is, and the old folder is deleted only when no files remain in it.
        /// </summary>
        public static void CopyLegacyObjects(string analysis3DHeader)
        {
            var workingDir = GedoScan2Project.Current.WorkingDirectory;
            var oldObjectsDir = "7_OverheadLines\\" + analysis3DHeader;
            var oldObjectsPath = Path.Combine(workingDir, oldObjectsDir);
            if (Directory.Exists(oldObjectsPath) == false)
            {
                return;
            }

            var objectsDir = Path.Combine(workingDir, $"9_Objects\\{analysis3DHeader}");
            if (Directory.Exists(objectsDir) == false)
            {
                Directory.CreateDirectory(objectsDir);
            }

            var files = Directory.EnumerateFiles(oldObjectsPath);
            foreach (string? file in files)
            {
                var newObjectsFile = Path.Combine(objectsDir, Path.GetFileName(file));
                if (File.Exists(newObjectsFile))
                {
                    continue;
                }

                File.Move(file, newObjectsFile);
            }

            if (!Directory.EnumerateFiles(oldObjectsPath).Any())
            {
                Directory.Delete(oldObjectsPath);
            }
        }

        private static void AddPolyLineToDxfFile(
            IEnumerable<Point3D>[] lines,
            string[] featureCodes,
            string fileName)
        {
            var dxf = new DxfDocument();

            Logger.Info($"Writing {lines.Length} lines to dxf");

            for (var i = 0; i < lines.Length; i++)
            {
                // One layer is made per distinct feature code: two lines with code "OL" share a
                // single layer, created for the first of them.
                if (dxf.Layers.Contains(featureCodes[i]) == false)
                {
                    var layer = new Layer(featureCodes[i]);

                    Logger.Info("Adding new layer " + featureCodes[i]);

                    layer.Lineweight = Lineweight.Default;
                    dxf.Layers.Add(layer);
                }

                var polyLine = ToLwPolyline(lines[i]);

                polyLine.Layer = dxf.Layers[featureCodes[i]];
                dxf.Entities.Add(polyLine);
            }

            dxf.Viewport.ViewCenter = GetViewPort(lines.SelectMany(p => p));
            dxf.DrawingVariables.AcadVer = DxfVersion.AutoCad2018;
            dxf.RasterVariables.Units = ImageUnits.Meters;

            // Drawing units are meters with three decimal places, so coordinates are written to
            // millimetre precision.
            dxf.DrawingVariables.InsUnits = DrawingUnits.Meters;
            dxf.DrawingVariables.LUnits = LinearUnitType.Decimal;
            dxf.DrawingVariables.LUprec = 3;

            dxf.Save(fileName);
        }

        /// <summary>
        /// Feeds each point's coordinates into running statistics and uses the first two means as
        /// the center; for example, points (0,0,5) and (10,4,7) give (5,2).
        /// </summary>
        private static Vector2 GetViewPort(IEnumerable<Point3D> points)
        {
            var stats = new OnlineStatistics();
            foreach (var p in points)
            {
                stats.AddData(p.ToArray());
            }

            return new Vector2(stats.Mean[0], stats.Mean[1]);
        }

        private static string GetBinaryPath(string analysis3DHeader, string lineHeader, string fileEnding)
        {
            var path = GedoScan2Project.Current.WorkingDirectory;
            var folder = $"9_Objects\\{analysis3DHeader}\\{lineHeader}" +
                         $"{fileEnding}";
            return Path.Combine(path, folder);
        }

        /// <summary>
        /// Yields one point per data point of the spline, evaluated at its index, so the export
        /// follows the spline's data points instead of a resampling.
        /// </summary>
        private static IEnumerable<Point3D> GetOriginalPoints(BSpline spline)
        {
            for (var i = 0; i < spline.NumDataPoints; i++)
            {
                yield return spline.EvaluateAtIndex(i);
            }
        }

        /// <summary>
        /// A null or missing path is ignored. After the delete, the folder is removed only when no
        /// files remain in it, so other lines of the same analysis keep their folder.
        /// </summary>
        private static void RemoveLine(string? path)
        {
            if (path == null || File.Exists(path) == false)
            {
                return;
            }

            File.Delete(path);

            var fileDir = Path.GetDirectoryName(path);

            if (fileDir == null)
            {
                return;
            }

            var files = Directory.EnumerateFiles(fileDir);

            if (files.Any())
            {
                return;
            }

            files = Directory.EnumerateFiles(fileDir);
            foreach (string? file in files)
            {
                File.Delete(file);
            }

            Directory.Delete(fileDir);
        }

        /// <summary>
        /// Builds a 3D polyline, so the Z value of every point is kept in the drawing.
        /// </summary>
        private static Polyline3D ToLwPolyline(IEnumerable<Point3D> points)
        {
            return new Polyline3D(points.Select(p => new Vector3(p.X, p.Y, p.Z)));
        }
    }
}
