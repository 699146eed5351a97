/*
 * Turns a scanned point cloud along a track into one or more top-down greyscale TIFF images.
 * ExportFile cuts the station range into short oriented boxes (GenerateBoxes) and groups
 * consecutive boxes so that each group's top-down pixel area stays under _maxImageResolution
 * (CreateAllImageBytes). It then rasterises the points inside each group
 * (ProjectPointCloudToImage) and writes each raster with tie points, pixel scale and template tags
 * (CreateTiffFile). Template tags are registered by TagExtender, which the constructor sets. They
 * are written from the same _geoTiffTags array at numbers counting up from CustomTagsStartIndex,
 * so both loops must keep the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Sde;
using BitMiracle.LibTiff.Classic;


namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.GeoTiffTool
{

    public class GeoTiffExportHelper
    {
        private readonly string _directory;
        private readonly BSplineTrack _track;
        /// <summary>
        /// Spacing handed to DoubleRange.Uniform when the station range is sampled; each pair of
        /// neighbouring samples becomes one box.
        /// </summary>
        private const int StationBoxResolution = 1;
        /// <summary>
        /// First number for template tags: the n-th entry of _geoTiffTags gets this value plus n,
        /// both in TagExtender and in WriteCustomTags.
        /// </summary>
        private const uint CustomTagsStartIndex = 45000;
        private const TiffTag ModelPixelScaleTag = (TiffTag)33550;
        private const TiffTag ModelTiePointTag = (TiffTag)33922;
        private const TiffTag GeoKeyDirectoryTag = (TiffTag)34735;
        private readonly GeoTiffTag[] _geoTiffTags;
        /// <summary>
        /// Ground size of one pixel, used both for rasterising and as the pixel scale written to
        /// the file; e.g. a box 1 long along Axis1 yields 500 columns.
        /// </summary>
        private readonly double _imageResolution = 0.002;   // 2 mm
        /// <summary>
        /// Upper limit on the top-down pixel area of one image; CreateImageBytes adds boxes to a
        /// group only while the group stays below it.
        /// </summary>
        private readonly int _maxImageResolution = 600000000;
        public GeoTiffExportHelper(string directory, BSplineTrack track, GeoTiffTag[] tags)
        {
            _directory = directory;
            _track = track;
            _geoTiffTags = tags;
            // SetTagExtender is called on the Tiff type itself, so it applies to every file opened
            // afterwards, and TagExtender reads this instance's _geoTiffTags.
            BitMiracle.LibTiff.Classic.Tiff.SetTagExtender(TagExtender);
        }
        /// <summary>
        /// Returns false on any exception, including the NullReferenceException that follows when
        /// GenerateBoxes returns null for an invalid range or bounds; files written before a
        /// failure stay on disk.
        /// </summary>
        public bool ExportFile(IMergeablePointSet[] pointSets, StationRangeSelectionViewModel stationRange, Bounds2D bounds)
        {
            var successful = true;
            try
            {
                var stationRangeStartInfo = stationRange.StartInfo;
                var stationRangeEndInfo = stationRange.EndInfo;
                var allBoxes = GenerateBoxes(_track,
                    stationRangeStartInfo.InternalStation,
                    stationRangeEndInfo.InternalStation,
                    bounds);

                var result = CreateAllImageBytes(pointSets, allBoxes);
                // The file name base is the formatted start and end global stations joined by an
                // underscore, both in the current distance display style.
                var globalStart = stationRangeStartInfo.GlobalStation.Format(
                        WpfCoreSettings.Default.GlobalStationFormat,
                        UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Distance), false)
                    + "_"
                    + stationRangeEndInfo.GlobalStation.Format(
                        WpfCoreSettings.Default.GlobalStationFormat,
                        UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Distance), false);
                var counter = 1;

                foreach (var (superBox, bytes) in result)
                {
                    var adjustedGlobalStart = globalStart;
                    // With more than one image, each name gets a running suffix _1, _2 and so on,
                    // in the order the dictionary yields them; a single image keeps the bare name.
                    if (result.Count() > 1)
                    {
                        adjustedGlobalStart += $"_{counter++}";
                    }

                    CreateTiffFile(Path.Combine(_directory, $"{adjustedGlobalStart}.tif"), bytes, superBox);
                }
            }
            catch (Exception)
            {
                successful = false;
            }

            return successful;
        }

        /// <summary>
        /// Each CreateImageBytes call reports the index after its group through length, which
        /// becomes the next start, until every box belongs to a group; keys are the groups' super
        /// boxes.
        /// </summary>
        private Dictionary<OrientedBoundingBox3D, byte[][]> CreateAllImageBytes(IMergeablePointSet[] pointSets, OrientedBoundingBox3D[] boxes)
        {
            var result = new Dictionary<OrientedBoundingBox3D, byte[][]>();
            var startIndex = 0;
            while (startIndex < boxes.Length)
            {
                var imageData = CreateImageBytes(pointSets, boxes, startIndex, out var length, out var superBox);
                startIndex = length;
                result.Add(superBox, imageData);
            }

            return result;
        }

        private byte[][] CreateImageBytes(IMergeablePointSet[] pointSets, OrientedBoundingBox3D[] boxes, int startIndex, out int length, out OrientedBoundingBox3D superBox)
        {
            // Grows the group one box at a time while its pixel area is below the limit and the
            // group still fits in the array, so the loop always ends one step past the last
            // accepted size.
            length = 2;
            while (CalculateNumberOfPixels(boxes, _imageResolution, startIndex, length) < _maxImageResolution
                   && startIndex + length <= boxes.Length)
            {
                length += 1;
            }

            // The prefix decrement undoes that extra step. With 10 small boxes from start 0,
            // length ends at 11 and 10 are taken; if the first two boxes already exceed the limit,
            // only one is taken.
            var usedBoxes = boxes.Skip(startIndex).Take(--length).ToArray();
            // Built from all eight corners of every box in the group, with the x axis passed in as
            // direction; its Axis1 and Axis2 span the image.
            superBox = new OrientedBoundingBox3D(Vector3D.XAxis, GenerateAllBoxPoints(usedBoxes));
            // length now holds the absolute index after the group, which CreateAllImageBytes uses
            // as the next start.
            length += startIndex;

            return ProjectPointCloudToImage(pointSets, usedBoxes, superBox, _imageResolution);
        }

        private void CreateTiffFile(string fileName, byte[][] pixels, OrientedBoundingBox3D superBox)
        {
            // Width comes from the first row, so pixels must hold at least one row; every row has
            // the same length as built in ProjectPointCloudToImage.
            var width = pixels.First().Length;
            var height = pixels.Length;

            using var image = BitMiracle.LibTiff.Classic.Tiff.Open(fileName, "w");
            image.SetField(TiffTag.IMAGELENGTH, height);
            image.SetField(TiffTag.IMAGEWIDTH, width);
            image.SetField(TiffTag.BITSPERSAMPLE, 8);
            image.SetField(TiffTag.COMPRESSION, Compression.LZW);
            var directory = new[] { (short)1, (short)1, (short)2, (short)2, (short)1024, (short)0, (short)1, (short)1, (short)1025, (short)0, (short)1, (short)1 };
            image.SetField(GeoKeyDirectoryTag, directory);

            double[] sc = { _imageResolution, _imageResolution, 0 };
            image.SetField(ModelPixelScaleTag, 3, sc);
            // Three tie points pair image corners with super box corners: top-left with Origin +
            // Axis2, bottom-left with Origin, bottom-right with Origin + Axis1. This matches
            // ProjectPointCloudToImage, where row 0 lies at the far end of Axis2.
            var p0 = new Point2D(0.0, 0.0);
            var p1 = new Point2D(0.0, height - 1);
            var p2 = new Point2D(width - 1, height - 1);
            var origin = superBox.Origin + superBox.Axis2;
            var pBase = superBox.Origin;
            var p3 = superBox.Origin + superBox.Axis1;
            double[] tp = { p0.X, p0.Y, 0,           // position in image
                    origin.X, origin.Y, 0,      // position in geographic space
                    p1.X, p1.Y, 0,
                    pBase.X, pBase.Y, 0,
                    p2.X, p2.Y, 0,
                    p3.X, p3.Y, 0
            };

            // 0x12 is 18 values, six per tie point, matching the count registered in TagExtender.
            image.SetField(ModelTiePointTag, 0x12, tp);
            var i = 0;
            foreach (var rows in pixels)
            {
                image.WriteScanline(rows, i++);
            }

            // Template tags are added after the pixel data, before the using declaration disposes
            // the image at the end of the method.
            WriteCustomTags(image);
        }

        /// <summary>
        /// Rasterises into ceil(lengthV / resolution) rows by ceil(lengthU / resolution) columns,
        /// starting all white (255). Points are queried per small box, not per super box, so only
        /// points inside the corridor boxes are drawn.
        /// </summary>
        private byte[][] ProjectPointCloudToImage(IMergeablePointSet[] pointSets, OrientedBoundingBox3D[] boxes, OrientedBoundingBox3D superBox, double resolution)
        {
            var dirU = superBox.Axis1;
            var dirV = superBox.Axis2;
            var uNormal = dirU.Normalize();
            var vNormal = dirV.Normalize();
            var origin = superBox.Origin;
            var lengthU = dirU.Length();
            var lengthV = dirV.Length();
            var rows = (int)Math.Ceiling(lengthV / resolution);
            var columns = (int)Math.Ceiling(lengthU / resolution);
            var result = new byte[rows][];
            for (var row = 0; row < rows; row++)
            {
                result[row] = new byte[columns];
                Array.Fill(result[row], byte.MaxValue);
            }

            using var sdeCloud = new Cloud(pointSets);
            foreach (var box in boxes)
            {
                using var filter = SdeFactory.CreateFilterByBox(box);
                using var pointIterator = new FilterByBoxIterator<CustomFilterPoint>(filter, sdeCloud, cfp => cfp);
                foreach (var chunk in pointIterator.EnumerateChunks())
                {
                    foreach (var point in chunk)
                    {
                        // u is the distance along Axis1 from the super box origin; rows count down
                        // from the far end of Axis2, so a larger v gives a smaller row.
                        var positionVec = new Vector3D(point.X - origin.X,
                            point.Y - origin.Y,
                            point.Z - origin.Z);
                        var u = Vector3D.DotProduct(positionVec, uNormal);
                        var row = (int)Math.Floor((lengthV - Vector3D.DotProduct(positionVec, vNormal)) / resolution);
                        var column = (int)Math.Floor(u / resolution);
                        // Brighter points give darker pixels, and Math.Min keeps the darkest value
                        // when several points share a pixel; e.g. a converted 200 stores 55, and a
                        // later point converting to 100 (155) leaves 55.
                        var luminance = ConvertLuminance(point.Luminance, AppSettings.Default.RenderingContrast, AppSettings.Default.RenderingBrightness);
                        result[row][column] = Math.Min(result[row][column], (byte)(byte.MaxValue - luminance));
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Returns to the first directory and sets each template value at its numbered tag, then
        /// checkpoints the directory so the tags are written with it.
        /// </summary>
        private void WriteCustomTags(Tiff image)
        {
            image.SetDirectory(0);
            var currentTag = CustomTagsStartIndex;
            foreach (var tag in _geoTiffTags)
            {
                image.SetField((TiffTag)currentTag++, tag.TagValue);
            }

            image.CheckpointDirectory();
        }

        /// <summary>
        /// Registers template tags as variable-length ASCII fields named after TagName, plus the
        /// three geo tags with fixed counts of 18, 3 and 12 values.
        /// </summary>
        private void TagExtender(Tiff tif)
        {
            var tagInfo = new List<TiffFieldInfo>();
            var currentTag = CustomTagsStartIndex;
            foreach (var tag in _geoTiffTags)
            {
                tagInfo.Add(new TiffFieldInfo((TiffTag)(currentTag++), -1, -1, TiffType.ASCII, FieldBit.Custom, true, false, tag.TagName));
            }

            tagInfo.Add(new TiffFieldInfo(ModelTiePointTag, 18, 18, TiffType.DOUBLE, FieldBit.Custom, false, true, "MODELTILEPOINTTAG"));
            tagInfo.Add(new TiffFieldInfo(ModelPixelScaleTag, 3, 3, TiffType.DOUBLE, FieldBit.Custom, false, true, "MODELPIXELSCALETAG"));
            tagInfo.Add(new TiffFieldInfo(GeoKeyDirectoryTag, 12, 12, TiffType.SHORT, FieldBit.Custom, true, false, "GEOKEYDIRECTORYTAG"));
            tif.MergeFieldInfo(tagInfo.ToArray(), tagInfo.Count);
        }

        /// <summary>
        /// Scales reflection to 0..1, applies contrast around 0.5 with contrast and brightness both
        /// halved, and clamps. E.g. contrast 3 and brightness 0 give a factor of 2, so reflection
        /// 51 (0.2) becomes (0.2 - 0.5) * 2 + 0.5 = -0.1 and returns 0.
        /// </summary>
        private byte ConvertLuminance(byte reflection, double contrast, double brightness)
        {
            var c = reflection / 255.0;
            contrast = 0.5 * (contrast - 1.0) + 1.0;
            brightness = 0.5 * brightness;
            var intensityFloat = (c - 0.5) * contrast + 0.5 + brightness;
            if (intensityFloat < 0)
            {
                return 0;
            }

            if (intensityFloat > 1.0)
            {
                return byte.MaxValue;
            }

            // Truncates rather than rounds: 0.999 gives 254.
            return (byte)(intensityFloat * 255.0);
        }

        #region Bounding Box Generator
        /// <summary>
        /// Returns null when the track is missing, the range leaves the track, the range is empty
        /// or reversed, or the bounds have a non-positive Volume. Otherwise N sampled stations give
        /// N - 1 boxes, and each end sample is reused as the next start.
        /// </summary>
        private OrientedBoundingBox3D[] GenerateBoxes(BSplineTrack track, double internal0, double internal1, Bounds2D bounds)
        {
            if (track == null || internal0 < track.InternalBeginStation || internal1 > track.InternalEndStation)
                return null;

            if (internal1 - internal0 <= 0 || bounds.Volume <= 0) return null;

            var stationRange = DoubleRange.Uniform(internal0, internal1, StationBoxResolution).ToArray();
            var result = new OrientedBoundingBox3D[stationRange.Length - 1];
            var start = track.EvaluateAtInternalStation(stationRange[0]);
            for (var i = 1; i < stationRange.Length; i++)
            {
                var end = track.EvaluateAtInternalStation(stationRange[i]);
                result[i - 1] = GenerateBox(start, end, bounds);
                start = end;
            }

            return result;
        }

        private OrientedBoundingBox3D GenerateBox(ILocalTrackInfo ti0, ILocalTrackInfo ti1, Bounds2D bounds)
        {
            // fw is the chord between the two track centres; the averaged right direction is made
            // perpendicular to it through two cross products before the side and up axes are
            // scaled to the bounds width and height.
            var fw = new Vector3D(ti0.TrackCenter, ti1.TrackCenter);
            var toRight = .5 * ti0.DirectionRight + .5 * ti1.DirectionRight;
            var up = Vector3D.CrossProduct(toRight, fw);
            toRight = Vector3D.CrossProduct(fw, up);
            toRight = toRight.ScaleToLength(bounds.Width);
            up = up.ScaleToLength(bounds.Height);

            var point = ti0.TrackCenter;
            var right = ti0.DirectionRight;
            var forward = ti0.DirectionUpwards;
            // The origin starts at the MinX, MinY corner of the first cross-section; the other
            // seven cross-section corners then extend the box along fw so that none projects
            // outside it.
            var origin = point + bounds.MinX * right + bounds.MinY * forward;
            EnsureBoxContains(ref origin, ref fw, point + bounds.MaxX * right + bounds.MinY * forward);
            EnsureBoxContains(ref origin, ref fw, point + bounds.MinX * right + bounds.MaxY * forward);
            EnsureBoxContains(ref origin, ref fw, point + bounds.MaxX * right + bounds.MaxY * forward);

            point = ti1.TrackCenter;
            right = ti1.DirectionRight;
            forward = ti1.DirectionUpwards;
            EnsureBoxContains(ref origin, ref fw, point + bounds.MinX * right + bounds.MinY * forward);
            EnsureBoxContains(ref origin, ref fw, point + bounds.MaxX * right + bounds.MinY * forward);
            EnsureBoxContains(ref origin, ref fw, point + bounds.MinX * right + bounds.MaxY * forward);
            EnsureBoxContains(ref origin, ref fw, point + bounds.MaxX * right + bounds.MaxY * forward);
            return new OrientedBoundingBox3D(origin, toRight, fw, up);
        }

        /// <summary>
        /// Projects p onto fw as t, where 0 is the origin and 1 is the end of fw. t below 0 moves
        /// the origin back by t times fw; t above 1 stretches fw by t, e.g. a point 1.5 lengths
        /// ahead makes fw 1.5 times as long.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void EnsureBoxContains(ref Point3D origin, ref Vector3D fw, Point3D p)
        {
            var relative = new Vector3D(origin, p);
            var t = Vector3D.DotProduct(fw, relative) / (fw.SquaredLength());
            if (t < 0)
            {
                origin = origin + t * fw;
            }

            if (t > 1)
            {
                fw = fw * t;
            }
        }
        #endregion

        /// <summary>
        /// Counts pixels in the axis-aligned x/y rectangle around the base faces of the selected
        /// boxes, after dividing coordinates by the resolution; e.g. a 2 by 3 footprint at 0.002
        /// gives 1000 × 1500 = 1,500,000.
        /// </summary>
        private static int CalculateNumberOfPixels(OrientedBoundingBox3D[] allBoxes, double imageResolution, int startIndex, int length)
        {
            var allPoints = GenerateBirdsPerspectivePoints(allBoxes.
                Skip(startIndex)
                .Take(length));
            var bbox2 = new Bounds2D(allPoints.Select(p => new Point2D(p.X / imageResolution, p.Y / imageResolution)));
            return (int)Math.Round(bbox2.Volume);
        }

        /// <summary>
        /// Yields the four corners of the face spanned by Axis1 and Axis2, which is the area the
        /// top-down image covers.
        /// </summary>
        private static IEnumerable<Point3D> GenerateBirdsPerspectivePoints(IEnumerable<OrientedBoundingBox3D> boxes)
        {
            foreach (var box in boxes)
            {
                yield return box.Origin;
                yield return box.Origin + box.Axis1;
                yield return box.Origin + box.Axis1 + box.Axis2;
                yield return box.Origin + box.Axis2;
            }
        }

        /// <summary>
        /// Yields all eight corners, so the super box also encloses each box's height along Axis3.
        /// </summary>
        private static IEnumerable<Point3D> GenerateAllBoxPoints(IEnumerable<OrientedBoundingBox3D> boxes)
        {
            foreach (var box in boxes)
            {
                yield return box.Origin;
                yield return box.Origin + box.Axis1;
                yield return box.Origin + box.Axis2;
                yield return box.Origin + box.Axis1 + box.Axis2;
                yield return box.Origin + box.Axis3;
                yield return box.Origin + box.Axis3 + box.Axis1;
                yield return box.Origin + box.Axis3 + box.Axis2;
                yield return box.Origin + box.Axis3 + box.Axis1 + box.Axis2;
            }
        }
    }
}
