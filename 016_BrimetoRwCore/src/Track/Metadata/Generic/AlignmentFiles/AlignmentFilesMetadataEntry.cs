/*
 * Represents one alignment file as its type, bare file name, chainage flag and raw bytes. It is
 * created either from disk through TryCreate or directly, and it supports value equality and deep
 * cloning. Its byte layout is produced by Write and parsed by Read in the same field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.Core.Track.Metadata.Generic.AlignmentFiles
{
  public sealed class AlignmentFilesMetadataEntry : IEquatable<AlignmentFilesMetadataEntry>
  {
    public static bool TryCreate(
      AlignmentFilesMetadata.FileType type,
      string fileName,
      out AlignmentFilesMetadataEntry entry)
    {
      // Shorthand that records the file as not referring to chainage.
      return AlignmentFilesMetadataEntry.TryCreate(type, fileName, false, out entry);
    }

    public static bool TryCreate(
      AlignmentFilesMetadata.FileType type,
      string fileName,
      bool refersToChainage,
      out AlignmentFilesMetadataEntry entry)
    {
      // Returns false only for a missing file; read errors such as denied access still throw from
      // File.ReadAllBytes.
      if (!File.Exists(fileName))
      {
        entry = null;
        return false;
      }
      byte[] content = File.ReadAllBytes(fileName);
      // Only the name without its directory is kept, so a path ending in axis.dat stores axis.dat.
      string name = Path.GetFileName(fileName);
      entry = new AlignmentFilesMetadataEntry(type, name, refersToChainage, content);
      return true;
    }

    public AlignmentFilesMetadataEntry(
      AlignmentFilesMetadata.FileType type,
      string fileName,
      bool refersToChainage,
      byte[] content)
    {
      this.Type = type;
      this.FileName = fileName;
      this.RefersToChainage = refersToChainage;
      // The array is stored as passed, without copying.
      this.Content = content;
    }

    internal AlignmentFilesMetadata.FileType Type { get; }

    internal string FileName { get; }

    internal bool RefersToChainage { get; }

    internal byte[] Content { get; }

    internal AlignmentFilesMetadataEntry Clone()
    {
      // Deep copy of the bytes, so the clone's content does not change when this instance's array
      // does.
      byte[] destinationArray = new byte[this.Content.Length];
      Array.Copy(this.Content, destinationArray, this.Content.Length);
      return new AlignmentFilesMetadataEntry(this.Type, this.FileName, this.RefersToChainage, destinationArray);
    }

    public bool Equals(AlignmentFilesMetadataEntry other)
    {
      if (other == null)
        return false;
      if (this == other)
        return true;
      // Content is compared byte by byte with SequenceEqual, not by reference.
      return this.Type == other.Type && this.FileName == other.FileName && this.RefersToChainage == other.RefersToChainage && ((IEnumerable<byte>) this.Content).SequenceEqual<byte>((IEnumerable<byte>) other.Content);
    }

    /// <summary>
    /// The 9 fixed bytes plus the serialised name plus the raw content.
    /// </summary>
    internal int GetSizeInBytes() => 9 + ByteConverter.SizeOf(this.FileName) + this.Content.Length;

    internal int Write(byte[] buffer, int offset)
    {
      offset = ByteConverter.Write(buffer, offset, (int) this.Type);
      offset = ByteConverter.Write(buffer, offset, this.RefersToChainage);
      // The content length comes before the name so that Read knows how many raw bytes follow the
      // name.
      offset = ByteConverter.Write(buffer, offset, this.Content.Length);
      offset = ByteConverter.Write(buffer, offset, this.FileName);
      int length = this.Content.Length;
      Array.Copy(this.Content, 0, buffer, offset, length);
      return offset + length;
    }

    internal static int Read(byte[] buffer, int offset, out AlignmentFilesMetadataEntry entry)
    {
      int type;
      offset = ByteConverter.Read(buffer, offset, out type);
      bool refersToChainage;
      offset = ByteConverter.Read(buffer, offset, out refersToChainage);
      int contentLength;
      offset = ByteConverter.Read(buffer, offset, out contentLength);
      string fileName;
      offset = ByteConverter.Read(buffer, offset, out fileName);
      // The length is checked only after the name is read; a negative length, or one that runs
      // past the end of the buffer, throws ArgumentException before any copy.
      if (contentLength < 0 || offset < 0 || offset > buffer.Length || contentLength > buffer.Length - offset)
        throw new ArgumentException("content length: " + contentLength.ToString());
      byte[] content = new byte[contentLength];
      Array.Copy(buffer, offset, content, 0, contentLength);
      int endOffset = offset + contentLength;
      entry = new AlignmentFilesMetadataEntry((AlignmentFilesMetadata.FileType) type, fileName, refersToChainage, content);
      // Returns the offset just past the content, where the next entry starts.
      return endOffset;
    }
  }
}
