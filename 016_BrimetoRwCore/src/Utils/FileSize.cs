/*
 * A size of a file, disk or quota in bytes that prints itself in readable units.
 */
using System;

namespace Brimeto.Rw.Core.Utils
{
    /// <summary>
    /// Equality, hashing, ordering and all six comparison operators look only at Bytes, so two
    /// sizes built in different ways compare equal whenever their byte counts match.
    /// </summary>
    public readonly struct FileSize : IEquatable<FileSize>, IComparable<FileSize>
    {
        public FileSize(long bytes) { Bytes = bytes; }

        public long Bytes { get; }

        /// <summary>
        /// A megabyte counts as 1024 * 1024 bytes, and the product is rounded to the nearest whole
        /// byte, e.g. 1.5 gives 1572864 bytes.
        /// </summary>
        public static FileSize FromMegaBytes(double megaBytes) { return new FileSize((long)Math.Round(megaBytes * 1024 * 1024)); }

        public bool Equals(FileSize other) { return Bytes == other.Bytes; }
        public override bool Equals(object obj) { return obj is FileSize other && Equals(other); }
        public override int GetHashCode() { return Bytes.GetHashCode(); }
        public int CompareTo(FileSize other) { return Bytes.CompareTo(other.Bytes); }

        /// <summary>
        /// These operators repeat the Bytes comparisons of Equals and CompareTo, so both routes
        /// always agree.
        /// </summary>
        public static bool operator ==(FileSize a, FileSize b) { return a.Bytes == b.Bytes; }
        public static bool operator !=(FileSize a, FileSize b) { return a.Bytes != b.Bytes; }
        public static bool operator <(FileSize a, FileSize b) { return a.Bytes < b.Bytes; }
        public static bool operator >(FileSize a, FileSize b) { return a.Bytes > b.Bytes; }
        public static bool operator <=(FileSize a, FileSize b) { return a.Bytes <= b.Bytes; }
        public static bool operator >=(FileSize a, FileSize b) { return a.Bytes >= b.Bytes; }

        /// <summary>
        /// The readable text comes from FileUtils.SizeInBytesString.
        /// </summary>
        public override string ToString() { return FileUtils.SizeInBytesString(Bytes); }
    }
}
