/*
 * Splits a track's camera images into two arrays by direction, each sorted by estimated local
 * station. It then finds the image whose signed camera distance from a track point is nearest to a
 * wanted value. Create builds one instance from an image collection, and Merge combines several
 * built on the same track and re-sorts them. WasMergedFrom tells a caller whether an existing
 * merge still matches its sources. Each image array stays index-aligned with its station array,
 * and SortedImageCollectionIndex addresses one slot in one of the two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.OrthoPhoto;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree
{
    /// <summary>A pair of ordered lists of camera images.</summary>
    /// <remarks>Ascending list contains the images with positive direction, ordered by estimated local station, ie first image is closest to the start of the track.
    /// Descending list contains the remaining images, also ordered by estimated local station.</remarks>
    public class SortedImageCollection
    {
        /// <summary>Initialize a new instance for the given track &amp; images.</summary>
        /// <remarks>Orders the images based on importer's <see cref="ImageMetadata.EstimateLocalStation(BSplineTrack)"/></remarks>
        public static SortedImageCollection Create(IImageCollection data, BSplineTrack track)
        {
            // A null collection, null Images or null track all throw.
            if (data?.Images == null || track == null) throw new ArgumentNullException(nameof(track));

            var allImages = data.Images;
            int allCount = allImages.Length;

            // special case: no images..
            if (allCount == 0)
            {
                // Empty arrays rather than nulls keep the counts, GetImage and BinarySearch usable
                // without extra checks.
                return new SortedImageCollection(Array.Empty<ImageMetadata>(), Array.Empty<ImageMetadata>(), Array.Empty<double>(), Array.Empty<double>(), track);
            }

            // work arrays
            var images1 = new ImageMetadata[allCount];
            var images2 = new ImageMetadata[allCount];
            var station1 = new double[allCount];
            var station2 = new double[allCount];
            int cnt1 = 0;
            int cnt2 = 0;

            // foreach image: estimate station and add to directional lists
            foreach (var img in allImages)
            {
                var item = img.EstimateLocalStation(track);
                var sta = item.Item1;
                // A positive second value sends the image to the ascending arrays, while zero and
                // negative values go to the descending ones, so the two counts always add up to
                // allCount.
                if (item.Item2 > 0) // foreach image decide direction based on dot product
                {
                    images1[cnt1] = img;
                    station1[cnt1] = sta;
                    cnt1++;
                }
                else
                {
                    images2[cnt2] = img;
                    station2[cnt2] = sta;
                    cnt2++;
                }
            }

            // The work arrays were sized for the worst case of every image going one way. Resize
            // trims them so each length equals its real count.
            Array.Resize(ref images1, cnt1);
            Array.Resize(ref images2, cnt2);
            Array.Resize(ref station1, cnt1);
            Array.Resize(ref station2, cnt2);

            // Array.Sort with a key array reorders the images together with their stations,
            // keeping index i of both arrays paired. For example, stations 5, 2 with images A, B
            // become 2, 5 with B, A.
            Array.Sort(station1, images1);
            Array.Sort(station2, images2);

            return new SortedImageCollection(images1, images2, station1, station2, track);
        }

        /// <summary>Combine multiple sorted camera image collections and sort the resulting arrays.</summary>
        /// <remarks><paramref name="sorted"/> should be non-empty, and contain at least one image.</remarks>
        /// <exception cref="ArgumentException"><paramref name="sorted"/> contains multiple referenced tracks.</exception>
        public static SortedImageCollection Merge(IList<SortedImageCollection> sorted)
        {
            if (sorted == null || sorted.Count == 0) return null;
            // A single collection is returned as is, the same instance rather than a copy.
            if (sorted.Count == 1) return sorted[0];

            // total number of combined images
            int countAsc = sorted.Sum(s => s.ImagesAscending.Length);
            int countDsc = sorted.Sum(s => s.ImagesDescending.Length);

            // create merge arrays
            var images1 = new ImageMetadata[countAsc];
            var images2 = new ImageMetadata[countDsc];
            var station1 = new double[countAsc];
            var station2 = new double[countDsc];

            // check that all images have a reference to the same track instance
            // and merge sorted arrays
            countAsc = 0;
            countDsc = 0;
            // Every input is compared with != against the first input's track, and a mismatch
            // throws before any result is built.
            var track = sorted[0].Track;
            foreach (var item in sorted)
            {
                if (track != item.Track)
                {
                    throw new ArgumentException("cannot merge mixed track references");
                }

                int nimg1 = item.ImagesAscending.Length;
                int nimg2 = item.ImagesDescending.Length;

                // Each input's arrays are copied at running offsets, so after the loop the merge
                // arrays are full and the counters equal the sums computed above.
                Array.Copy(item.ImagesAscending, 0, images1, countAsc, nimg1);
                Array.Copy(item.ImagesDescending, 0, images2, countDsc, nimg2);
                Array.Copy(item.LocalStationsAscending, 0, station1, countAsc, nimg1);
                Array.Copy(item.LocalStationsDescending, 0, station2, countDsc, nimg2);

                countAsc += nimg1;
                countDsc += nimg2;
            }
            
            // sort merged arrays
            Array.Sort(station1, images1);
            Array.Sort(station2, images2);

            return new SortedImageCollection(images1, images2, station1, station2, track);
        }

        private SortedImageCollection(ImageMetadata[] imagesAscending, ImageMetadata[] imagesDescending, double[] localStationsAscending, double[] localStationsDescending, BSplineTrack track)
        {
            this.ImagesAscending = imagesAscending;
            this.ImagesDescending = imagesDescending;
            this.LocalStationsAscending = localStationsAscending;
            this.LocalStationsDescending = localStationsDescending;
            this.Track = track;
        }

        public BSplineTrack Track { get; }

        /// <summary>Number of images with positive dot products ie. <c>distance(SOT) ASC</c></summary>
        public int CountAscending => this.ImagesAscending.Length;

        /// <summary>Number of images with non-positive dot products</summary>
        public int CountDescending => this.ImagesDescending.Length;

        /// <summary>
        /// Get ascending list of images which have positive dot product (ie. distance(SOT) or estimated local station).
        /// Closest image has smallest distance, image near the end of the track is last.
        /// </summary>
        public ImageMetadata[] ImagesAscending { get; }

        /// <summary>Get list of images which have non-positive dot product, sorted by estimated local station.
        /// Similar to <see cref="ImagesAscending"/>.</summary>
        public ImageMetadata[] ImagesDescending { get; }

        /// <summary>Station values of <see cref="ImagesAscending"/>.</summary>
        public double[] LocalStationsAscending { get; }

        /// <summary>Station values of <see cref="ImagesDescending"/>.</summary>
        public double[] LocalStationsDescending { get; }

        /// <summary>Returns image from <see cref="ImagesAscending"/> or <see cref="ImagesDescending"/></summary>
        /// <returns>The image, or null if <paramref name="idx"/> was invalid.</returns>
        public ImageMetadata GetImage(SortedImageCollectionIndex idx)
        {
            var imgs = idx.Ascending ? this.ImagesAscending : this.ImagesDescending;
            // Out-of-range indexes give null rather than throwing. This covers the -1 of Invalid
            // and indexes moved past either end by Previous or Next.
            if (idx.Index < 0 || imgs.Length <= idx.Index) return null;
            return imgs[idx.Index];
        }

        /// <summary>Performs binary search on either <see cref="ImagesAscending"/> local station (<paramref name="ascending"/> = true)
        /// or <see cref="ImagesDescending"/> local station (<paramref name="ascending"/> = false).</summary>
        /// <seealso cref="SortedImageCollectionIndex.IsInvalid"/>
        public SortedImageCollectionIndex BinarySearch(ILocalTrackInfo ti, bool ascending, double desiredCameraDistance)
        {
            // A null track info or a NaN distance gives Invalid before any array is touched.
            if (ti == null || double.IsNaN(desiredCameraDistance)) return SortedImageCollectionIndex.Invalid;

            // pick the collection based on "ascending" value
            var arr = ascending ? this.ImagesAscending : this.ImagesDescending;

            // camera distances are measured from the track center
            var pt = ti.TrackCenter;

            // prepare local variables for binary search
            int leftIdx = 0;
            int rightIdx = arr.Length - 1;
            // An empty array yields index -1, which is invalid. A single element yields index 0
            // without measuring its distance.
            if (rightIdx <= 0)
            {
                // 0 or 1 elements: no need to binary search
                return new SortedImageCollectionIndex(ascending, rightIdx);
            }

            double left = double.NaN;
            double right = double.NaN;

            // keep cutting in half until only two elements are left
            while (rightIdx - leftIdx > 1)
            {
                // The loop keeps leftIdx below rightIdx and halves the gap until the two are
                // neighbours. Shifting the sum right by one halves it, so 0 and 7 give 3. The
                // branch test treats signed distance as falling with index in the ascending array
                // and rising in the descending one.
                int middleIdx = (rightIdx + leftIdx) >> 1;
                double middle = arr[middleIdx].SignedCameraDistance(pt);

                // decide if updating left or right pointer
                // conditions:
                //   ascending && middle is within desired -> continue right
                //   ascending && middle is not within desired -> continue left
                //   descending && middle is within desired -> continue left
                //   descending && middle is not within desired -> continue right

                if ((middle > desiredCameraDistance) == ascending)
                {
                    // The distance just measured is kept as left or right, so the final comparison
                    // need not measure it again.
                    leftIdx = middleIdx;
                    left = middle;
                }
                else
                {
                    rightIdx = middleIdx;
                    right = middle;
                }

                // do NOT short circuit if this happens to be our desired value, continue with binary search
                // because match could be between left/right pointers, while the mid-point pointer matches
                // the center photo of a stereo pair due to numerics
            }

            // determine the closes match of only two remaining entries
            if (double.IsNaN(left)) left = arr[leftIdx].SignedCameraDistance(pt);
            // A pointer that never moved during the loop still holds NaN and is measured here.
            if (double.IsNaN(right)) right = arr[rightIdx].SignedCameraDistance(pt);

            var cmp1 = Math.Abs(desiredCameraDistance - left);
            var cmp2 = Math.Abs(right - desiredCameraDistance);
            // The nearer of the two remaining neighbours wins, and a tie goes to the right index.
            // For example, left 3.0, right 1.0 and desired 2.0 give equal gaps of 1.0, so rightIdx
            // is returned. A desired value beyond either end still returns an end element, never
            // Invalid.
            if (cmp1 < cmp2)
            {
                return new SortedImageCollectionIndex(ascending, leftIdx);
            }
            else
            {
                return new SortedImageCollectionIndex(ascending, rightIdx);
            }
        }

        /// <summary>Test whether this instance was merged from the given collections.</summary>
        /// <returns>True iff all collections have a reference to the same track, and the combined number of images matches this instance</returns>
        public bool WasMergedFrom(IEnumerable<SortedImageCollection> collections)
        {
            // Only tracks and image counts are compared, not the images themselves. A null
            // argument gives false, and an empty sequence gives true only when this instance holds
            // no images.
            if (collections == null) return false;
            int countAsc = 0;
            int countDesc = 0;
            foreach (var collection in collections)
            {
                if (collection.Track != this.Track)
                {
                    return false;
                }

                countAsc += collection.CountAscending;
                countDesc += collection.CountDescending;
            }

            return (this.CountAscending == countAsc && this.CountDescending == countDesc);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // A direction with no images is left out, so an instance with no images at all gives
            // an empty string.
            if (this.CountAscending > 0)
            {
                sb.Append(this.CountAscending);
                sb.Append(" ascending");
            }

            if (this.CountDescending > 0)
            {
                if (sb.Length > 0) sb.Append(", ");
                sb.Append(this.CountDescending);
                sb.Append(" descending");
            }

            return sb.ToString();
        }
    }

    /// <summary>Index into <see cref="SortedImageCollection.ImagesAscending"/> or <see cref="SortedImageCollection.ImagesDescending"/></summary>
    /// <param name="Ascending">True iff <see cref="SortedImageCollection.ImagesAscending"/> should be used.</param>
    /// <param name="Index">Index to use.</param>
    public record struct SortedImageCollectionIndex(bool Ascending, int Index)
    {
        /// <summary>Invalid index points to <see cref="SortedImageCollection.ImagesAscending"/> and index is negative.</summary>
        public static SortedImageCollectionIndex Invalid => new(true, -1);

        /// <summary><see langword="true"/> iff <see cref="Index"/> is negative</summary>
        public bool IsInvalid => this.Index < 0;

        /// <summary>Move index to next smaller element in camera collection</summary>
        public SortedImageCollectionIndex Previous() => this with { Index = this.Index - 1 };

        /// <summary>Move index to next larger element in camera collection</summary>
        public SortedImageCollectionIndex Next() => this with { Index = this.Index + 1 };

        public override string ToString()
        {
            // Every negative index prints the same text, whichever array it points to.
            if (this.IsInvalid) return "INVALID";
            return (this.Ascending ? "ASC" : "DSC") + " " + this.Index;
        }
    }
}
