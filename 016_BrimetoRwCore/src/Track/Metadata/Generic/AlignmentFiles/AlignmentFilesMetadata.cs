/*
 * Bundles the design alignment files of one track, each entry holding a type, a file name, a
 * chainage flag and raw bytes. The constructor checks that Axis, Gradient and Cant each occur
 * exactly once and that no other type repeats. The serialised size is computed from the entries
 * before the base constructor runs. WriteCustomData writes the track type, the count and the
 * entries in stored order, and Read rebuilds an instance through the same validating constructor.
 * The chainage queries count an entry's own flag only when a Chainage entry is also present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Track.Factory;

namespace Brimeto.Rw.Core.Track.Metadata.Generic.AlignmentFiles
{
  public sealed class AlignmentFilesMetadata : GenericMetadata
  {
    public enum FileType
    {
      Axis,
      Gradient,
      Cant,
      Chainage,
      GaugeExtension,
      Precamber,
      CantOffsets
    }

    private const int Version = 1;

    /// <summary>
    /// Array copy of the caller's list, taken once in the constructor; its order drives both Equals
    /// and the byte layout written by WriteCustomData.
    /// </summary>
    private readonly AlignmentFilesMetadataEntry[] _files;

    public AlignmentFilesMetadata(
      DesignTrackType trackType,
      IList<AlignmentFilesMetadataEntry> files)
      : base(GetSizeInBytes(files), GenericMetadataType.AlignmentFilesMetadata, 1)
    {
      this.TrackType = trackType;
      this._files = files.ToArray<AlignmentFilesMetadataEntry>();
      // Required types are checked first; SingleOrDefault throws InvalidOperationException when a
      // type occurs twice, so a duplicate Axis, Gradient or Cant fails here rather than with the
      // ArgumentException below.
      this.EnsureSingleEntry(AlignmentFilesMetadata.FileType.Axis);
      this.EnsureSingleEntry(AlignmentFilesMetadata.FileType.Gradient);
      this.EnsureSingleEntry(AlignmentFilesMetadata.FileType.Cant);
      // Catches repeats among the optional types: for example, two GaugeExtension entries give
      // "multiple: GaugeExtension". Optional types may also be absent entirely.
      IGrouping<AlignmentFilesMetadata.FileType, AlignmentFilesMetadataEntry> grouping = this._files.GroupBy<AlignmentFilesMetadataEntry, AlignmentFilesMetadata.FileType>(g => g.Type).FirstOrDefault<IGrouping<AlignmentFilesMetadata.FileType, AlignmentFilesMetadataEntry>>(w => w.Count<AlignmentFilesMetadataEntry>() > 1);
      if (grouping != null)
        throw new ArgumentException("multiple: " + grouping.Key.ToString());
    }

    public DesignTrackType TrackType { get; }

    public bool HasChainageLine => Enumerable.Any<AlignmentFilesMetadataEntry>(this._files, a => a.Type == AlignmentFilesMetadata.FileType.Chainage);

    /// <summary>
    /// Single always finds one match because the constructor requires exactly one Gradient entry;
    /// the entry's flag is ignored while no Chainage entry exists.
    /// </summary>
    public bool GradientRefersToChainage => this.HasChainageLine && this._files.Single<AlignmentFilesMetadataEntry>(s => s.Type == AlignmentFilesMetadata.FileType.Gradient).RefersToChainage;

    public bool CantRefersToChainage => this.HasChainageLine && this._files.Single<AlignmentFilesMetadataEntry>(s => s.Type == AlignmentFilesMetadata.FileType.Cant).RefersToChainage;

    public bool GaugeExtensionRefersToChainage
    {
      get
      {
        // GaugeExtension is optional, so a missing entry yields false instead of an exception.
        AlignmentFilesMetadataEntry filesMetadataEntry = this._files.FirstOrDefault<AlignmentFilesMetadataEntry>(s => s.Type == AlignmentFilesMetadata.FileType.GaugeExtension);
        return this.HasChainageLine && filesMetadataEntry != null && filesMetadataEntry.RefersToChainage;
      }
    }

    public IEnumerable<AlignmentFilesMetadata.FileType> AvailableFiles => Enumerable.Select<AlignmentFilesMetadataEntry, AlignmentFilesMetadata.FileType>(this._files, s => s.Type);

    public bool TryGetFile(
      AlignmentFilesMetadata.FileType type,
      out string fileName,
      out byte[] content)
    {
      bool refersToChainage;
      return this.TryGetFile(type, out fileName, out content, out refersToChainage);
    }

    public bool TryGetFile(
      AlignmentFilesMetadata.FileType type,
      out string fileName,
      out byte[] content,
      out bool refersToChainage)
    {
      AlignmentFilesMetadataEntry filesMetadataEntry = this._files.FirstOrDefault<AlignmentFilesMetadataEntry>(f => f.Type == type);
      if (filesMetadataEntry == null)
      {
        fileName = null;
        content = null;
        refersToChainage = false;
        return false;
      }
      fileName = filesMetadataEntry.FileName;
      content = filesMetadataEntry.Content;
      // Same rule as the properties: the entry's flag is reported only when a Chainage entry is
      // present, so a Cant entry flagged true reads as false without one.
      refersToChainage = this.HasChainageLine && filesMetadataEntry.RefersToChainage;
      return true;
    }

    public override bool Equals(GenericMetadata other)
    {
      AlignmentFilesMetadata filesMetadata = other as AlignmentFilesMetadata;
      // Equality depends on order: the same entries in another order compare unequal, and each
      // pair is compared by type, name, flag and content bytes.
      if (filesMetadata == null || filesMetadata.TrackType != this.TrackType || filesMetadata._files.Length != this._files.Length)
        return false;
      for (int index = 0; index < this._files.Length; ++index)
      {
        AlignmentFilesMetadataEntry file = this._files[index];
        AlignmentFilesMetadataEntry filesMetadataEntry = filesMetadata._files[index];
        if (!file.Equals(filesMetadataEntry))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Builds through the validating constructor, which copies the array but not the entries, so
    /// the result shares entry objects and their byte arrays with this instance.
    /// </summary>
    public AlignmentFilesMetadata CloneWithNewTrackType(DesignTrackType newType) => new AlignmentFilesMetadata(newType, this._files);

    internal override bool SupportsLocalChainageTransform => false;

    /// <summary>
    /// Always throws; SupportsLocalChainageTransform returns false so callers can check before
    /// calling.
    /// </summary>
    internal override void ModifyLocalChainage(Func<double, double> localChainageTransform) => throw new NotSupportedException();

    /// <summary>
    /// Unlike CloneWithNewTrackType, this clones each entry, so the content bytes are copied.
    /// </summary>
    internal override GenericMetadata Clone() => new AlignmentFilesMetadata(this.TrackType, this._files.Select<AlignmentFilesMetadataEntry, AlignmentFilesMetadataEntry>(s => s.Clone()).ToArray<AlignmentFilesMetadataEntry>());

    protected override int WriteCustomData(byte[] buffer, int offset)
    {
      // Layout: the track type as an int, the entry count as an int, then each entry through its
      // own Write; returns the offset after the last entry.
      int fileCount = this._files.Length;
      offset = ByteConverter.Write(buffer, offset, (int) this.TrackType);
      offset = ByteConverter.Write(buffer, offset, fileCount);
      foreach (AlignmentFilesMetadataEntry file in this._files)
        offset = file.Write(buffer, offset);
      return offset;
    }

    internal static int Read(int typeVersion, byte[] buffer, int offset, out GenericMetadata item)
    {
      if (typeVersion > 1)
        throw new NotSupportedException(typeVersion.ToString());
      int trackType;
      offset = ByteConverter.Read(buffer, offset, out trackType);
      int fileCount;
      offset = ByteConverter.Read(buffer, offset, out fileCount);
      // Each entry needs at least the 9 fixed bytes counted by its GetSizeInBytes, so the count
      // cannot exceed the remaining bytes divided by 9; for example, 40 remaining bytes allow at
      // most 4 entries.
      if (fileCount < 0 || fileCount > (buffer.Length - offset) / 9)
        throw new ArgumentException("file count: " + fileCount.ToString());
      AlignmentFilesMetadataEntry[] files = new AlignmentFilesMetadataEntry[fileCount];
      for (int index = 0; index < fileCount; ++index)
        offset = AlignmentFilesMetadataEntry.Read(buffer, offset, out files[index]);
      // The constructor validates again, so a buffer that lacks an Axis entry or repeats a type
      // fails here after all entries have been read.
      item = new AlignmentFilesMetadata((DesignTrackType) trackType, files);
      return offset;
    }

    private void EnsureSingleEntry(AlignmentFilesMetadata.FileType type)
    {
      // Passes only when exactly one entry has the type; no match throws ArgumentException
      // "missing: ...", and more than one makes SingleOrDefault throw.
      if (this._files.SingleOrDefault<AlignmentFilesMetadataEntry>(s => s.Type == type) != null)
        return;
      throw new ArgumentException("missing: " + type.ToString());
    }

    /// <summary>
    /// A fixed 20 bytes plus each entry's own size; this total is handed to the base constructor.
    /// </summary>
    private static int GetSizeInBytes(IEnumerable<AlignmentFilesMetadataEntry> files) => 20 + files.Sum<AlignmentFilesMetadataEntry>(s => s.GetSizeInBytes());
  }
}
