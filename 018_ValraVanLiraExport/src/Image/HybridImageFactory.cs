/*
 * Entry points that turn scan points and a clearance profile into a bitmap with fixed black, white
 * and red colours. The shorter overloads fill in the default box x[-4.5, 4.5] y[-2, 7], a 512 by
 * 512 size, a progress action that does nothing and a cancellation check that never cancels. All
 * overloads end in the full overload, which checks its input, draws, and returns the drawn bitmap
 * to the caller.
 */
using System;
using System.Collections.Generic;
using ZalvaVia;
using SiGraphic;
using System.Drawing;

namespace ValraVan.LiraExport.Image
{
    #region

    public static class HybridImageFactory
    {
        /// <summary>
        /// These shared delegates let callers omit callbacks while Draw calls them without null
        /// checks.
        /// </summary>
        private static readonly Action<int> NoOp = i => { };
        private static readonly Func<bool> NoCancellation = () => false;

        public static readonly Bounds DefaultBounds = new Bounds(-4.5, -2.0, 4.5, 7.0);
        public static readonly Color BackgroundColor = Color.Black;
        public static readonly Color PointColor = Color.White;
        public static readonly Color CollisionColor = Color.Red;

        public const int DefaultImageWidth = 512;
        public const int DefaultImageHeight = 512;

        public static Bitmap Create(List<PointXYZC> points, List<SiGeoPolyline> clearanceProfile)
        {
            return Create(points, clearanceProfile, NoOp, NoCancellation);
        }

        public static Bitmap Create(List<PointXYZC> points, List<SiGeoPolyline> clearanceProfile,
            Action<int> progressCallback, Func<bool> cancellationCallback)
        {
            return Create(points, clearanceProfile, DefaultBounds, DefaultImageWidth, DefaultImageHeight, progressCallback, cancellationCallback);
        }

        public static Bitmap Create(List<PointXYZC> points, List<SiGeoPolyline> clearanceProfile, Bounds relevantBounds, int width, int height)
        {
            return Create(points, clearanceProfile, relevantBounds, width, height, NoOp, NoCancellation);
        }

        /// <param name="points">all points in local coordinate system</param>
        public static Bitmap Create(List<PointXYZC> points, List<SiGeoPolyline> clearanceProfile, Bounds relevantBounds, int width, int height,
            Action<int> progressCallback, Func<bool> cancellationCallback)
        {
            if (points == null)
                throw new ArgumentNullException("points");

            // Only points and image size are checked here; widths or heights below 10 are
            // rejected.
            if (width < 10 || height < 10)
                throw new ArgumentException("image size too small: " + width + "x" + height + " (at least 11x11)");

            // The colours come from this class's static fields and are assigned after the
            // constructor runs.
            var img = new HybridImage(width, height)
            {
                BackgroundColor = BackgroundColor,
                CollisionColor = CollisionColor,
                PointColor = PointColor,
            };

            // If cancelled, the returned bitmap holds only the points drawn so far and no
            // outlines.
            img.Draw(points, clearanceProfile, relevantBounds, progressCallback, cancellationCallback);
            return img.Image;
        }
    }

    #endregion
}
