/*
 * Represents one ortho photo and the track position it was taken at. It also finds the photos in a
 * folder whose metadata lies within a window of stations along a track. The public SearchClosest
 * clamps that window to the track and evaluates the track at both ends. The private iterator then
 * pairs each ".meta" file with its ".jpg", peeks at the metadata, checks it against the window,
 * and only then loads the full record. A finished OrthoPhoto is immutable and can produce a ZalvaVia
 * image placed at its ground bounds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ZalvaVia;
using SiReferences;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace ValraVan.Core.Images
{
    /// <summary>
    /// Represents an ortho photo image and its georeferences
    /// </summary>
    public sealed class OrthoPhoto
    {
        /// <summary>
        /// Builds the window center ± halfSectionThickness and clamps it to the track's station
        /// range. For example, center 100, half 5 and a track from 0 to 102 give the window 95 to
        /// 102.
        /// </summary>
        public static IEnumerable<OrthoPhoto> SearchClosest(DirectoryInfo dir, BSplineTrack track, ILocalTrackInfo center, double halfSectionThickness)
        {
            // A directory that is null or does not exist is reported as ArgumentNullException. A
            // null track or a null center is reported the same way.
            if (dir == null || !dir.Exists)
                throw new ArgumentNullException("dir");
            if (track == null || center == null)
                throw new ArgumentNullException("track");

            // The half width must be positive and finite; zero, NaN and infinity are rejected.
            if (halfSectionThickness <= 0.0 || double.IsNaN(halfSectionThickness) || double.IsInfinity(halfSectionThickness))
                throw new ArgumentException(halfSectionThickness.ToString(NumberFormatInfo.InvariantInfo));

            double beginStation = Math.Max(center.LocalStation - halfSectionThickness, track.LocalBeginStation);
            double endStation = Math.Min(center.LocalStation + halfSectionThickness, track.LocalEndStation);

            ILocalTrackInfo min = track.EvaluateAtLocalStation(beginStation);
            ILocalTrackInfo max = track.EvaluateAtLocalStation(endStation);

            // This method is not an iterator, so its checks throw at once. The checks in the
            // private overload run only when enumeration starts.
            return SearchClosest(dir, track, min, max);
        }

        /// <summary>
        /// Enumerate the given directory for all ortho photo meta data files.
        /// </summary>
        static IEnumerable<OrthoPhoto> SearchClosest(DirectoryInfo dir, BSplineTrack track, ILocalTrackInfo min, ILocalTrackInfo max)
        {
            if (track == null || min == null || max == null)
                throw new ArgumentNullException("track");

            const double angleEps = 0.001; // rad
            const double dotEps = 0.9998476952; // == cos(1 degree)

            foreach ((FileInfo imageFile, FileInfo metaFile) in EnumerateAll(dir))
            {
                // Metadata is only peeked here. Files that cannot be read are skipped silently,
                // and the image data is loaded only after the trajectory test passes.
                if (!OrthoPhotoPeekPreview.TryPeekMeta(metaFile, out OrthoPhotoPeekPreview preview))
                    continue;

                // The preview is disposed after each file, including when it is skipped by
                // continue or when the caller stops enumerating early.
                using (preview)
                {
                    if (!preview.MatchesTrajectory(track, min, max, angleEps, dotEps))
                        continue;

                    if (!preview.TryLoadRemainingData(imageFile, out OrthoPhoto orthoPhoto))
                        continue;

                    yield return orthoPhoto;
                }
            }
        }

        public static IEnumerable<(FileInfo imageFile, FileInfo metaFile)> EnumerateAll(DirectoryInfo dir)
        {
            foreach (FileInfo metaFile in dir.EnumerateFiles("*.meta"))
            {
                // The image is expected beside its metadata file, with the last ".meta" replaced
                // by ".jpg", so "photo_12.meta" pairs with "photo_12.jpg". Metadata files without
                // a matching image are skipped.
                string imageFileName = metaFile.FullName.ReplaceLastOccurrence(".meta", ".jpg", StringComparison.Ordinal);
                var imageFile = new FileInfo(imageFileName);
                if (!imageFile.Exists)
                    continue;

                yield return (imageFile, metaFile);
            }
        }

        /// <summary>
        /// Internal, so instances come only from code in this assembly, such as
        /// TryLoadRemainingData.
        /// </summary>
        internal OrthoPhoto(string trackName, double internalStation,
            Point3D trackCenter, Vector3D trackDirX, Vector3D trackDirY, Vector3D trackDirZ,
            string orthoPhotoFileName, Bounds2D orthoDimensions, double orthoPixelSize,
            int imageWidthPx, int imageHeightPx, 
            string originalFile, Point3D cameraPosition)
        {
            TrackName = trackName;
            InternalStation = internalStation;
            TrackCenter = trackCenter;
            TrackDirectionX = trackDirX;
            TrackDirectionY = trackDirY;
            TrackDirectionZ = trackDirZ;
            OrthoPhotoFileName = orthoPhotoFileName;
            OrthoDimensions = orthoDimensions;
            OrthoPixelSize = orthoPixelSize;
            ImageWidthPx = imageWidthPx;
            ImageHeightPx = imageHeightPx;
            OriginalFile = originalFile;
            CameraPosition = cameraPosition;
        }

        public string TrackName { get; }
        public double InternalStation { get; }

        public Point3D TrackCenter { get; }
        public Vector3D TrackDirectionX { get; }
        public Vector3D TrackDirectionY { get; }
        public Vector3D TrackDirectionZ { get; }

        public string OrthoPhotoFileName { get; }
        public Bounds2D OrthoDimensions { get; }
        public double OrthoPixelSize { get; }

        public int ImageWidthPx { get; }
        public int ImageHeightPx { get; }

        public string OriginalFile { get; }

        public Point3D CameraPosition { get; }

        /// <summary>
        /// Sizes the image to the bounds' width and height, and anchors its bottom-left corner at
        /// the bounds' minimum X and Y.
        /// </summary>
        public SiGeoImage CreateSiGeoImage()
        {
            Bounds2D box = OrthoDimensions;

            var image = new SiGeoImage(OrthoPhotoFileName) { Alignment = SiGeoImage.AlignmentType.Bottom_Left };
            image.Width = box.Width;
            image.Height = box.Height;
            image.InsertionPoint = new SiPoint(box.MinX, box.MinY);
            return image;

        }

        /// <summary>
        /// Shows the photo by its file name without folder or extension.
        /// </summary>
        public override string ToString()
        {
            return Path.GetFileNameWithoutExtension(OrthoPhotoFileName);
        }
    }
}
