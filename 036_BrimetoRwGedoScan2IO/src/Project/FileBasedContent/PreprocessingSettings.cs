/*
 * Holds the options that control scan preprocessing and saves or loads them as indented JSON with
 * Newtonsoft.Json. The options are distance limits, trolley and inclination filtering, points per
 * output file, minimum point spacing and a set of accepted point tags. Equality is by value:
 * Equals defers to ==, which compares every property and the tag array element by element, and
 * GetHashCode folds in the same members so equal instances hash alike. The tag array also feeds a
 * factory that builds a per-byte acceptance test.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent
{
    // ------------------------------------------------------------------------------
    // PreprocessingSettings class, to pass and store settings for scan preprocessing
    // ------------------------------------------------------------------------------

    public sealed class PreprocessingSettings : IEquatable<PreprocessingSettings>
    {
        /// <summary>
        /// LoadSettings needs this constructor to deserialize. It leaves every value at its
        /// default, so AcceptedPointFilterTags is null and the tag filter factory returns null.
        /// </summary>
        public PreprocessingSettings()
        {
        }

        public PreprocessingSettings(double maximumFilteringDistance, double minimumFilteringDistance,
            bool ignoreTrolleyComponents, bool filterInclinationValues, int scanPointsPerFile,
            bool filterMinInterPointDistance, double minInterPointDistance, byte[] acceptedPointFilterTags)
        {
            MaxScanPointDistance = maximumFilteringDistance;
            MinScanPointDistance = minimumFilteringDistance;
            IgnoreTrolleyComponents = ignoreTrolleyComponents;
            FilterInclination = filterInclinationValues;
            ScanPointsPerFile = scanPointsPerFile;

            FilterMinInterPointDistance = filterMinInterPointDistance;
            MinInterPointDistance = minInterPointDistance;

            // Keeps the caller's array reference, so later edits to its contents show up in
            // equality, hashing and the default-case filter.
            AcceptedPointFilterTags = acceptedPointFilterTags;
        }

        public double MaxScanPointDistance { get; set; }

        public double MinScanPointDistance { get; set; }

        public bool IgnoreTrolleyComponents { get; set; }

        public bool FilterInclination { get; set; }

        public int ScanPointsPerFile { get; set; }

        public bool FilterMinInterPointDistance { get; set; }

        public double MinInterPointDistance { get; set; }

        public byte[] AcceptedPointFilterTags { get; set; }

        /// <summary>
        /// Returns null when the tag array is null or empty, so the result must be null-checked
        /// before it is invoked. For one to three tags the bytes are copied into locals, e.g. tags
        /// {4, 7} give tag =&gt; tag == 4 || tag == 7. For four or more tags the lambda keeps the
        /// array and calls Contains.
        /// </summary>
        public Func<byte, bool> CreateOptimizedFilterExpressionForAcceptedPointFilterTags()
        {
            var accept = AcceptedPointFilterTags;
            if (accept == null || accept.Length == 0)
            {
                return null;
            }

            // for few comparisons, it speeds up necessary to direct access fields instead of accessing an array every time
            switch (accept.Length)
            {
                case 1:
                    byte a = accept[0];
                    return tag => tag == a;
                case 2:
                    byte a1 = accept[0], a2 = accept[1];
                    return tag => tag == a1 || tag == a2;
                case 3:
                    byte b1 = accept[0], b2 = accept[1], b3 = accept[2];
                    return tag => tag == b1 || tag == b2 || tag == b3;
                default:
                    // Unlike the cases above, this captures the array itself, so changing its
                    // elements after the call changes what the delegate accepts.
                    return tag => accept.Contains(tag);
            }
        }

        /// <summary>
        /// Creates or overwrites the file with all public properties. The nested usings dispose the
        /// JSON writer before the stream, so its output is flushed first.
        /// </summary>
        public void WriteSettings(string filename)
        {
            using (var sw = new StreamWriter(filename))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                writer.Formatting = Formatting.Indented;
                var serializer = new JsonSerializer();
                serializer.Serialize(writer, this);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the file is missing, while other I/O or JSON
        /// errors propagate. Properties absent from the JSON keep their defaults.
        /// </summary>
        public static PreprocessingSettings LoadSettings(string filename)
        {
            if (!File.Exists(filename))
            {
                return null;
            }

            using (var sr = new StreamReader(filename))
            using (JsonReader reader = new JsonTextReader(sr))
            {
                var serializer = new JsonSerializer();
                return serializer.Deserialize<PreprocessingSettings>(reader);
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PreprocessingSettings);
        }

        /// <summary>
        /// Goes through the == operator, which handles null and identity, so Equals(null) is false.
        /// </summary>
        public bool Equals(PreprocessingSettings other)
        {
            return this == other;
        }

        /// <summary>
        /// Combines the members that == compares by multiplying by 397 and XORing each one in, so
        /// equal settings give equal hashes. Tag bytes are folded in order, and a null array hashes
        /// like an empty one although == tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = MaxScanPointDistance.GetHashCode();
            hash = (hash * 397) ^ MinScanPointDistance.GetHashCode();
            hash = (hash * 397) ^ IgnoreTrolleyComponents.GetHashCode();
            hash = (hash * 397) ^ ScanPointsPerFile;
            hash = (hash * 397) ^ FilterInclination.GetHashCode();
            hash = (hash * 397) ^ FilterMinInterPointDistance.GetHashCode();
            hash = (hash * 397) ^ MinInterPointDistance.GetHashCode();
            if (AcceptedPointFilterTags != null)
            {
                foreach (var byteVal in AcceptedPointFilterTags)
                { 
                    hash = (hash * 397) ^ byteVal;
                }
            }

            return hash;
        }

        /// <summary>
        /// Handles nulls and identity first, then compares field by field. Doubles use Equals, so
        /// two NaN values count as equal, which matches their hash codes.
        /// </summary>
        public static bool operator ==(PreprocessingSettings s1, PreprocessingSettings s2)
        {
            if (ReferenceEquals(s1, null))
            {
                return ReferenceEquals(s2, null);
            }

            if (ReferenceEquals(s2, null))
            {
                return false;
            }

            if (ReferenceEquals(s1, s2))
            {
                return true;
            }

            if (!s1.MaxScanPointDistance.Equals(s2.MaxScanPointDistance) || !s1.MinScanPointDistance.Equals(s2.MinScanPointDistance))
            {
                return false;
            }

            if (s1.IgnoreTrolleyComponents != s2.IgnoreTrolleyComponents || s1.ScanPointsPerFile != s2.ScanPointsPerFile || s1.FilterInclination != s2.FilterInclination)
            {
                return false;
            }

            if (s1.FilterMinInterPointDistance != s2.FilterMinInterPointDistance || !s1.MinInterPointDistance.Equals(s2.MinInterPointDistance))
            {
                return false;
            }

            return ByteArraysAreEqual(s1.AcceptedPointFilterTags, s2.AcceptedPointFilterTags);
        }

        /// <summary>
        /// Null equals only null. Otherwise lengths and order must match, so {1,2} and {2,1}
        /// differ.
        /// </summary>
        private static bool ByteArraysAreEqual(IReadOnlyList<byte> a1, IReadOnlyList<byte> a2)
        {
            if (a1 == null)
            {
                return a2 == null;
            }

            return a2 != null && Enumerable.SequenceEqual(a1, a2);
        }

        public static bool operator !=(PreprocessingSettings s1, PreprocessingSettings s2)
        {
            return !(s1 == s2);
        }
    }
}
