/*
 * Reads an ortho photo's ".meta" file (INI style, written beside the image by the ortho photo
 * tool: sections Track, OrthoPhoto, RawImage; vectors as "x;y;z" in invariant format) in two
 * steps. TryPeekMeta reads only the leading Track section and leaves the file open, so a photo
 * taken elsewhere along the track is rejected without reading more; TryLoadRemainingData reads
 * the rest and builds the OrthoPhoto. Disposing closes the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.IO.IniFiles;

namespace ValraVan.Core.Images
{
    internal sealed class OrthoPhotoPeekPreview : IDisposable
    {
        private readonly IniStreamReader _reader;
        private readonly IEnumerator<IniEntry> _entries;
        private readonly Dictionary<string, string> _track;
        private bool _hasMore;

        private OrthoPhotoPeekPreview(IniStreamReader reader, IEnumerator<IniEntry> entries, Dictionary<string, string> track, bool hasMore)
        {
            _reader = reader;
            _entries = entries;
            _track = track;
            _hasMore = hasMore;
            TrackName = Value(track, "TrackName");
            InternalStation = Number(Value(track, "InternalStation"));
            TrackCenter = Point(Value(track, "TrackCenter"));
            TrackDirectionX = Vector(Value(track, "TrackDirectionX"));
            TrackDirectionY = Vector(Value(track, "TrackDirectionY"));
            TrackDirectionZ = Vector(Value(track, "TrackDirectionZ"));
        }

        public string TrackName { get; }
        public double InternalStation { get; }
        public Point3D TrackCenter { get; }
        public Vector3D TrackDirectionX { get; }
        public Vector3D TrackDirectionY { get; }
        public Vector3D TrackDirectionZ { get; }

        /// <summary>
        /// False for a file that cannot be opened or whose first section is not a complete Track
        /// section.
        /// </summary>
        public static bool TryPeekMeta(FileInfo metaFile, out OrthoPhotoPeekPreview preview)
        {
            preview = null;
            IniStreamReader reader = null;
            try
            {
                reader = new IniStreamReader(metaFile.FullName);
                IEnumerator<IniEntry> entries = reader.ReadEntries().GetEnumerator();
                var track = new Dictionary<string, string>();
                bool hasMore;
                while ((hasMore = entries.MoveNext()) && entries.Current.Section == "Track")
                    track[entries.Current.Key] = entries.Current.Value;
                preview = new OrthoPhotoPeekPreview(reader, entries, track, hasMore);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is FormatException || ex is KeyNotFoundException)
            {
                reader?.Dispose();
                return false;
            }
        }

        /// <summary>
        /// True when the photo's station lies between min and max, its forward direction is within
        /// dotEps (a cosine) of the track's there, and its right direction within angleEps radians.
        /// </summary>
        public bool MatchesTrajectory(BSplineTrack track, ILocalTrackInfo min, ILocalTrackInfo max, double angleEps, double dotEps)
        {
            if (!track.TryEvaluateAtInternalStation(InternalStation, out ITrackInfo info))
                return false;
            if (info.LocalStation < min.LocalStation || info.LocalStation > max.LocalStation)
                return false;
            if (Dot(info.DirectionForward, TrackDirectionY) < dotEps)
                return false;
            return Math.Acos(Math.Min(1.0, Dot(info.DirectionRight, TrackDirectionX))) <= angleEps;
        }

        public bool TryLoadRemainingData(FileInfo imageFile, out OrthoPhoto orthoPhoto)
        {
            orthoPhoto = null;
            var values = new Dictionary<string, string>();
            try
            {
                for (bool more = _hasMore; more; more = _entries.MoveNext())
                    values[_entries.Current.Section + "." + _entries.Current.Key] = _entries.Current.Value;
                _hasMore = false;

                double[] lrbt = Numbers(Value(values, "OrthoPhoto.DimensionsLRBT"));
                orthoPhoto = new OrthoPhoto(TrackName, InternalStation, TrackCenter, TrackDirectionX, TrackDirectionY, TrackDirectionZ,
                    imageFile.FullName, new Bounds2D(lrbt[0], lrbt[2], lrbt[1], lrbt[3]),
                    Number(Value(values, "OrthoPhoto.PixelSize")),
                    int.Parse(Value(values, "OrthoPhoto.ImageWidthPx"), CultureInfo.InvariantCulture),
                    int.Parse(Value(values, "OrthoPhoto.ImageHeightPx"), CultureInfo.InvariantCulture),
                    Value(values, "RawImage.OriginalFile"), Point(Value(values, "RawImage.CamPos")));
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is FormatException || ex is KeyNotFoundException || ex is IndexOutOfRangeException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            _entries.Dispose();
            _reader.Dispose();
        }

        private static string Value(Dictionary<string, string> values, string key) =>
            values.TryGetValue(key, out string value) ? value : throw new KeyNotFoundException(key);

        private static double Number(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static double[] Numbers(string text) => text.Split(';').Select(Number).ToArray();

        private static Point3D Point(string text)
        {
            double[] v = Numbers(text);
            return new Point3D(v[0], v[1], v[2]);
        }

        private static Vector3D Vector(string text)
        {
            double[] v = Numbers(text);
            return new Vector3D(v[0], v[1], v[2]);
        }

        private static double Dot(Vector3D a, Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    }
}
