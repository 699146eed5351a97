/*
 * Serializes scan data to tagged, versioned binary streams and reads it back, on top of generic
 * element reader and writer bases that take a tag and a version. Section files put a fixed header
 * (timestamp, station, half thickness, side track count, UTF-8 name) and then length-prefixed
 * track blobs ahead of the point records. The reader therefore consumes the header in its
 * constructor and the tracks before it enumerates points, and the writer emits them in the same
 * order. Preprocessed point files pack a bit-reversed three-bit device number into the top of each
 * scan line value, and their reader picks a point parser from the file version. The remaining
 * enums and interfaces are shared types for job files, CSV export, wagon compositions, INI
 * sections, track factories and trolley items.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
namespace Brimeto.Rw.IO.BinaryStreams.Sections
{
    /// <summary>
    /// The constructor parses the header fields right after the base constructor has run.
    /// ReadScanSection then reads the main track, the side tracks and the points, in that order.
    /// </summary>
    public class ScanSectionReader : StreamReaderBase<ScanSectionPoint>
    {
        public const string FileExtension = ".sect";

        /// <summary>
        /// Built once in the constructor, where Count is captured from the base, so the header also
        /// carries the point count.
        /// </summary>
        private readonly ScanSectionHeader _header;

        /// <summary>
        /// Only the constructor runs, so tracks and points are never read; the returned header is
        /// the object built there.
        /// </summary>
        public static ScanSectionHeader ReadHeaderOnly(Stream stream)
        {
            using (var reader = new ScanSectionReader(stream))
            {
                return reader._header;
            }
        }

        /// <summary>
        /// Returns null when ct is cancelled during point reading, just as ReadScanSection does.
        /// </summary>
        public static ScanSection Read(Stream stream, IProgress<int> progressCallback,
            CancellationToken ct)
        {
            using var reader = new ScanSectionReader(stream);
            return reader.ReadScanSection(progressCallback, ct);
        }

        public ScanSectionReader(Stream stream)
            : base(stream, ScanSectionWriter.SerializerTag)
        {
            // Field order must mirror the ScanSectionWriter constructor exactly: ticks, chainage,
            // half thickness, side track count, then the name. The tracks follow and are read
            // later.
            var timestamp = ReadDateTimeOffset();
            var localStation = ReadDouble();
            var halfSectionThickness = ReadDouble();
            var numSideTracks = ReadInt();
            var designModelName = ReadString();
            _header = new ScanSectionHeader(
                designModelName, timestamp, localStation, halfSectionThickness, numSideTracks, Count);
        }

        /// <summary>
        /// Progress first counts one step per track, main plus side tracks, then switches to a
        /// percentage of points read. A percentage is only reported once it exceeds that step
        /// count, so with 3 side tracks nothing is reported until 5 %.
        /// </summary>
        public ScanSection ReadScanSection(IProgress<int> progressCallback, CancellationToken ct)
        {
            if (progressCallback == null)
            {
                // A Progress<int> with no handler lets the rest of the method report without null
                // checks.
                progressCallback = new Progress<int>();
            }

            int progress = 0;
            progressCallback.Report(progress);

            int numSideTracks = _header.NumSideTracks;
            // Each side track starts with a 4-byte length, so a seekable stream must still hold at
            // least 4 bytes per side track. A negative count from a corrupt header also fails
            // here, before the array is allocated.
            EnsureAvailable((long) numSideTracks * sizeof(int));

            var track = ReadTrack();
            progressCallback.Report(++progress);

            var sideTracks = new BSplineTrack[numSideTracks];
            for (int i = 0; i < numSideTracks; i++)
            {
                sideTracks[i] = ReadTrack();
                progressCallback.Report(++progress);
            }

            // Throws if any point was consumed before this call, because the array is sized to the
            // whole Count and filled from index zero.
            if(Position != 0L)
            {
                throw new InvalidOperationException($"reader position is already {Position}");
            }

            // A negative Count yields an empty array instead of an exception.
            var points = new ScanSectionPoint[Count >= 0 ? Count : 0];
            int j = 0;
            foreach (var p in ReadAll())
            {
                if (ct.IsCancellationRequested)
                {
                    // Cancellation discards the points already read and returns null, not a
                    // partial section.
                    return null;
                }

                points[j++] = p;
                // Example: Count 200 and Position 50 give 25. The check below means each higher
                // percentage is reported only once.
                int newProgress = (int) (100.0 * (Position) / Count);
                if (newProgress > progress)
                {
                    progress = newProgress;
                    progressCallback.Report(progress);
                }
            }

            return new ScanSection(_header.Analysis3DName, _header.Timestamp, track, _header.LocalStation, _header.HalfSectionThickness, sideTracks, points);
        }

        /// <summary>
        /// Only the writer's current version is accepted; any other version byte aborts
        /// construction with NotSupportedException.
        /// </summary>
        protected override void InitializeReader(byte version)
        {
            if (version != ScanSectionWriter.Version)
            {
                throw new NotSupportedException($"File version {version}");
            }
        }

        private DateTimeOffset ReadDateTimeOffset()
        {
            byte[] data = new byte[8];
            Stream.ReadFully(data, 0, 8);
            long ticks;
            ByteConverter.Read(data, 0, out ticks);
            // Ticks are stored as UTC. The result keeps the same instant but carries the reading
            // machine's local offset, not the offset the writer had.
            return new DateTimeOffset(ticks, TimeSpan.Zero).ToLocalTime();
        }

        private int ReadInt()
        {
            byte[] data = new byte[4];
            Stream.ReadFully(data, 0, 4);
            int res;
            ByteConverter.Read(data, 0, out res);
            return res;
        }

        private double ReadDouble()
        {
            byte[] data = new byte[8];
            Stream.ReadFully(data, 0, 8);
            double res;
            ByteConverter.Read(data, 0, out res);
            return res;
        }

        /// <summary>
        /// Negative lengths always fail; the check against the remaining length applies only to
        /// seekable streams.
        /// </summary>
        private void EnsureAvailable(long count)
        {
            if (count < 0 || (Stream.CanSeek && count > Stream.Length - Stream.Position))
            {
                throw new InvalidDataException($"invalid length {count}");
            }
        }

        /// <summary>
        /// The length prefix is the UTF-8 byte count written by WriteString, not the character
        /// count.
        /// </summary>
        private string ReadString()
        {
            var length = ReadInt();
            EnsureAvailable(length);
            byte[] data = new byte[length];
            Stream.ReadFully(data, 0, length);
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Each track is a 4-byte length followed by that many bytes, which are handed whole to
        /// BSplineTrack.FromBytes.
        /// </summary>
        private BSplineTrack ReadTrack()
        {
            var trackLength = ReadInt();
            EnsureAvailable(trackLength);
            var trackData = new byte[trackLength];
            Stream.ReadFully(trackData, 0, trackLength);
            BSplineTrack.FromBytes(trackData, 0, out BSplineTrack track);
            return track;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override ScanSectionPoint DoRead(Stream stream)
        {
            return ScanSectionPoint.Read(stream);
        }
    }
}
namespace Brimeto.Rw.IO.BinaryStreams.Sections
{
    /// <summary>
    /// The constructor writes the whole header and all tracks at once, so point records written
    /// afterwards land after them, in the order ScanSectionReader expects.
    /// </summary>
    public sealed class ScanSectionWriter : StreamWriterBase<ScanSectionPoint>
    {
        public const string FileExtension = ".sect";

        /// <summary>
        /// ScanSectionReader accepts only this exact version, so a layout change has to change both
        /// sides.
        /// </summary>
        internal const byte Version = (byte) 1;

        internal const string SerializerTag = "ScanSection";

        public ScanSectionWriter(Stream stream, ScanSection section) :
            base(stream, SerializerTag, Version)
        {
            if (section == null)
            {
                throw new ArgumentNullException();
            }

            // Only UtcTicks is written, so the section's original offset is not kept; see
            // ReadDateTimeOffset.
            this.BinaryWriter.Write(section.Timestamp.UtcTicks);
            this.BinaryWriter.Write(section.LocalChainage);
            this.BinaryWriter.Write(section.HalfSectionThickness);
            // Written before the tracks so the reader knows how many track blobs follow the main
            // track.
            this.BinaryWriter.Write(section.SideTracks.Length);
            WriteString(section.Analysis3DName);
            WriteTrack(section.Track);
            foreach (var track in section.SideTracks)
            {
                WriteTrack(track);
            }
        }

        /// <summary>
        /// The prefix is the encoded byte length. For example, "Ä" gives 2, not 1.
        /// </summary>
        private void WriteString(string str)
        {
            var data = Encoding.UTF8.GetBytes(str);
            this.BinaryWriter.Write(data.Length);
            this.BinaryWriter.Write(data);
        }

        private void WriteTrack(BSplineTrack track)
        {
            var trackBytes = BSplineTrack.ToBytes(track);
            this.BinaryWriter.Write(trackBytes.Length);
            this.BinaryWriter.Write(trackBytes);
        }

        protected override void DoWrite(BinaryWriter writer, ScanSectionPoint element)
        {
            element.Write(writer);
        }
    }
}
namespace Brimeto.Rw.IO.BinaryStreams.Scans
{
    /// <summary>
    /// ScanPointReader reads this as a four-byte integer in its constructor, so the explicit
    /// numbers are what a file holds.
    /// </summary>
    public enum SynchronizationMode : Int32
    {
        Local = 0,
        DesignData = 1,
        AbsoluteMeasurement = 2,
        IMUMeasurement = 3,
        PseudoAbsoluteMeasurement = 4,
        SynchronizeLocal = Local,
        SynchronizeWithDesignData = DesignData,
        Absolute = AbsoluteMeasurement,
        SynchronizeAbsolute = AbsoluteMeasurement,
        UsingIMU = IMUMeasurement,
        SynchronizeIMU = IMUMeasurement,
        PseudoAbsolute = PseudoAbsoluteMeasurement,
        // the synchronization dialog's names: local odometer track, absolute (.gtd) track, design data
        FromScannerMovement = Local,
        MTP = AbsoluteMeasurement,
        BTO = DesignData,
        SynchronizeAbsoluteByCentroid = 5,
        None = 6,
        TrolleyData = 7,
        TrackBasedSynchronizationTrack = 8,
        TrackBasedSynchronizationGeomDataAndTrolley = 9,
        LocalStations = 10,
        AbsoluteStations = 11,
        Odometers = 12,
        ChainageFromTrackML = 14,
        Hard = 17,
        Device = 18,
        Gnss = 19,
        ImuAlreadyIntegrated = 20,
        IncludeOriginalCoordinates = 21,
        SynchronizationLogic = 22,
        RecalcOnly = 23,
        TrackRecalcRegenerate = 24,
    }
}
namespace Brimeto.Rw.IO.BinaryStreams.Scans
{
    public class ScanPointReader : StreamReaderBase<ScanPoint3D>
    {
        internal const string SerializerTag = "scn";
        internal const byte Version = (byte)1;
        public ScanPointReader(Stream stream)
            : base(stream, SerializerTag)
        {
            byte[] data = new byte[4];
            Stream.ReadFully(data, 0, 4);
            Int32 mode;
            ByteConverter.Read(data, 0, out mode);
            // The value is cast without a range check, so numbers outside the named members are
            // kept as they are.
            SynchronizationMode = (SynchronizationMode)mode;
        }
        public SynchronizationMode SynchronizationMode { get; private set; }
        protected override void InitializeReader(byte version)
        {
            if (version != Version)
            {
                throw new NotSupportedException(string.Format("invalid file version {0} is not supported. Expected version {1}.", version, Version));
            }
        }
        protected override ScanPoint3D DoRead(Stream stream)
        {
            // Each record is 25 bytes: three 8-byte doubles and one intensity byte. That byte
            // becomes the high byte of the 16-bit intensity, e.g. 0x80 gives 32768, so the low
            // byte is always zero.
            byte[] data = new byte[25];
            stream.ReadFully(data, 0, 25);
            int offset = 0;
            double x, y, z;
            offset = ByteConverter.Read(data, offset, out x);
            offset = ByteConverter.Read(data, offset, out y);
            offset = ByteConverter.Read(data, offset, out z);
            UInt16 intensity = (UInt16)(data[offset++] << 8);
            return new ScanPoint3D(x, y, z, intensity);
        }
    }
}
namespace Brimeto.Rw.IO.BinaryStreams.PreparedScans
{
    /// <summary>
    /// Preprocessed scan point
    /// </summary>
    public readonly struct PreprocessedScanPoint
    {
        public readonly long Timestamp;
        /// <summary>
        /// The top 3 bits hold a bit-reversed device number and the low 29 bits the scan line. Use
        /// GetOriginalScanLine and DecodeDeviceId to split it.
        /// </summary>
        public readonly int ScanLine;
        public readonly float X;
        public readonly float Y;
        public readonly float Z;
        /// <summary>
        /// Full 16-bit reflection; V1 files only fill its high byte.
        /// </summary>
        public readonly UInt16 Reflection;

        /// <summary>
        /// V1 is 8 timestamp bytes, 4 scan line bytes, 3×4 coordinate bytes and 1 intensity byte,
        /// which makes 25. V2 stores the intensity as two bytes, giving 26, which is the layout
        /// Write emits.
        /// </summary>
        internal const int SizeInBytesV1 = 25;
        internal const int SizeInBytesV2 = 26;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int EncodeDeviceId(int scanLine, int deviceId)
        {
            return scanLine | GetDeviceIdBitMask(deviceId);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int DecodeDeviceId(int scanLine)
        {
            // The unsigned shift keeps the sign bit from spreading, so the value is always 0 to 7
            // before it is reversed back. For example, 0x80000005 gives 4, then 1.
            int deviceId = scanLine >>> 29;
            return ReverseThreeBits(deviceId);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetOriginalScanLine(int scanLine)
        {
            // Clears the device bits, e.g. 0x80000005 becomes 5.
            return scanLine & 0x1FFFFFFF;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetDeviceIdBitMask(int deviceId)
        {
            return ReverseThreeBits(deviceId) << 29;
        }

        /// <summary>
        /// Mirrors the three bits (b2 b1 b0 becomes b0 b1 b2), so applying it twice restores the
        /// input. Device numbers outside 0 to 7 throw NotSupportedException. Device 0 maps to no
        /// bits, so a scan line without encoded bits decodes as device 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int ReverseThreeBits(int id)
        {
            switch (id)
            {
                case 0: return 0;
                case 1: return 4;
                case 2: return 2;
                case 3: return 6;
                case 4: return 1;
                case 5: return 5;
                case 6: return 3;
                case 7: return 7;
                default: throw new NotSupportedException(id.ToString());
            }
        }

        /// <summary>
        /// Create an PreprocessedScanPoint
        /// </summary>
        /// <param name="scanLine">3 most significant bits are reserved for deviceId, 29 least significant bits are scanline.</param>
        public PreprocessedScanPoint(long timestamp, int scanLine, float x, float y, float z, UInt16 reflection)
        {
            this.Timestamp = timestamp;
            this.ScanLine = scanLine;
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.Reflection = reflection;
        }

        public Point3D Point => new Point3D(X, Y, Z);
        /// <summary>
        /// Scales Reflection to the range 0 to 1; ToString prints it as a whole percent.
        /// </summary>
        public float Intensity => Reflection / (float)UInt16.MaxValue;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "t={0}µs p={1} r={2:F0}% line={3}", Timestamp, new Point3D(X, Y, Z), Intensity * 100, ScanLine);
        }

        internal static PreprocessedScanPoint ReadFromV1(Stream stream)
        {
            byte[] data = new byte[SizeInBytesV1];
            stream.ReadFully(data, 0, SizeInBytesV1);
            long timestamp;
            int scanline;
            float x, y, z;
            UInt16 intensity;

            int offset = 0;
            offset = ByteConverter.Read(data, offset, out timestamp);
            offset = ByteConverter.Read(data, offset, out scanline);
            offset = ByteConverter.Read(data, offset, out x);
            offset = ByteConverter.Read(data, offset, out y);
            offset = ByteConverter.Read(data, offset, out z);
            // V1 has only one intensity byte; it is shifted into the high byte, as in
            // ScanPointReader.
            intensity = (UInt16)(data[offset++] << 8);
            return new PreprocessedScanPoint(timestamp, scanline, x, y, z, intensity);
        }

        internal static PreprocessedScanPoint ReadFromV2(Stream stream)
        {
            byte[] data = new byte[SizeInBytesV2];
            stream.ReadFully(data, 0, SizeInBytesV2);
            long timestamp;
            int scanline;
            float x, y, z;
            ushort intensity;

            int offset = 0;
            offset = ByteConverter.Read(data, offset, out timestamp);
            offset = ByteConverter.Read(data, offset, out scanline);
            offset = ByteConverter.Read(data, offset, out x);
            offset = ByteConverter.Read(data, offset, out y);
            offset = ByteConverter.Read(data, offset, out z);
            offset = ByteConverter.Read(data, offset, out intensity);
            return new PreprocessedScanPoint(timestamp, scanline, x, y, z, intensity);
        }

        /// <summary>
        /// Always writes the 26-byte V2 layout, matching PreprocessedScanPointWriter's version 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void Write(BinaryWriter writer)
        {
            writer.Write(this.Timestamp);
            writer.Write(this.ScanLine);
            writer.Write(this.X);
            writer.Write(this.Y);
            writer.Write(this.Z);
            writer.Write(this.Reflection);
        }
    }

    public class PreprocessedScanPointReader : StreamReaderBase<PreprocessedScanPoint>
    {
        public const string FileExtension = ".scp";

        internal const string SerializerTag = "scp";

        /// <summary>
        /// Chosen by InitializeReader from the file version; DoRead calls it for every point, so it
        /// must be set before the first point is read.
        /// </summary>
        private Func<Stream, PreprocessedScanPoint> _parserFunc = null;

        public PreprocessedScanPointReader(Stream stream)
            : base(stream, SerializerTag)
        {
            // The device number is taken from the first point only, so the whole file is treated
            // as one device. When no first point can be peeked, construction throws
            // InvalidOperationException.
            if(!TryPeek(out var firstElement))
            {
                throw new InvalidOperationException();
            }
            DeviceId = PreprocessedScanPoint.DecodeDeviceId(firstElement.ScanLine);
        }

        public int DeviceId { get; private set; }

        protected override void InitializeReader(byte version)
        {
            switch (version)
            {
                case 1:
                    _parserFunc = PreprocessedScanPoint.ReadFromV1;
                    break;
                case 2:
                    _parserFunc = PreprocessedScanPoint.ReadFromV2;
                    break;
                default:
                    throw new NotSupportedException(string.Format("invalid file version {0} is not supported.", version));
            }
        }

        protected override PreprocessedScanPoint DoRead(Stream stream)
        {
            return _parserFunc(stream);
        }
    }

    public class PreprocessedScanPointWriter : StreamWriterBase<PreprocessedScanPoint>
    {
        public const string FileExtension = ".scp";
        const byte Version = (byte)2;

        /// <summary>
        /// The literal tag equals PreprocessedScanPointReader.SerializerTag, so files written here
        /// open with that reader, which also accepts version 1.
        /// </summary>
        public PreprocessedScanPointWriter(Stream stream)
            : base(stream, "scp", Version)
        { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void DoWrite(BinaryWriter writer, PreprocessedScanPoint element)
        {
            element.Write(writer);
        }
    }
}
namespace Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles
{
    public enum TotalStationResectionType : int
    {
        Helmert = 0,
        Standard = 1,
        StationSetupPlus = 2,
        FromScFile = 3,
        Local = 4,
        Unknown = 5
    }
    public enum TotalStationScaleType : int
    {
        Free = 0,
        Fixed = 1,
        Ppm = 2
    }
    public enum PrismAdapter : int
    {
        Left = 0,
        Center = 1,
        Right = 2
    }
}
namespace Brimeto.Rw.IO.CsvFiles.Generic
{
    public enum DoubleExportColumnSpecialNumberFormatting : int
    {
        Default = 0,
        OmitNanAndInfinity = 1,
        Signed = 2,
    }
    /// <summary>
    /// Header gives the column title, and Value turns one item into that column's text.
    /// </summary>
    public interface ICsvExportColumn<T>
    {
        string Header { get; }
        string Value(T item);
    }
}
namespace Brimeto.Rw.IO.ClearanceProfiles.Dynamic.Composition
{
    /// <summary>
    /// Works on TextReader and TextWriter, so opening files and choosing the encoding stay with the
    /// caller.
    /// </summary>
    internal interface IWagonCompositionSerializer
    {
        int Version { get; }

        Core.ClearanceProfiles.Dynamic.Composition.Model.Wagon[] ReadWagons(TextReader r);

        void WriteWagons(Core.ClearanceProfiles.Dynamic.Composition.Model.Wagon[] wagons, TextWriter w);
    }
}
namespace Brimeto.Rw.IO.IniFiles.Scanners
{
    internal static class ScanGeometrySections
    {
        #region Constants
        internal const string General = "General";
        internal const string Scanner = "Scanner";
        internal const string Tower = "Tower";
        internal const string ScannerCalibration = "ScannerCalibration";
        internal const string Trolley = "Trolley";
        internal const string ScanSession = "ScanSession";
        internal const string Configuration = "Configuration";
        #endregion
    }
}
namespace Brimeto.Rw.IO.Track.Factory
{
    internal interface IBSplineTrackFactory
    {
        BSplineTrack CreateTrack(Func<int, bool> progressCallback);

        [Obsolete("use CreateTrack(Func<int, bool> progressCallback) instead")]
        BSplineTrack CreateTrack(ref bool cancellationRequested);

        [Obsolete("use CreateTrack(Func<int, bool> progressCallback) instead")]
        event EventHandler<ProgressChangedEventArgs> ProgressChanged;
    }
}
namespace Brimeto.Rw.IO.Trolley
{
    /// <summary>
    /// Values are explicit and 5 is not assigned, so a 5 cast to this type matches no named member.
    /// </summary>
    public enum TrolleyDataItemType : System.Int32
    {
        Measurement = 0,
        SynchronizationPoint = 1,
        ScannerStartTrigger = 2,
        ScannerStopTrigger = 3,
        ChainageInfo = 4,
        RegionOfInterestBegin = 6,
        RegionOfInterestEnd = 7,
        EvacPauseBegin = 8,
        EvacPauseEnd = 9,
        GoTrigger = ScannerStartTrigger,
        StopTrigger = ScannerStopTrigger,
        PauseStart = EvacPauseBegin,
        PauseEnd = EvacPauseEnd,
        TrolleyEvacPauseStartTrigger = EvacPauseBegin
    }
    public interface ITrolleyItem : IEquatable<ITrolleyItem>
    {
        TrolleyDataItemType Type { get; }
        long TimeStamp { get; set; }
        ITrolleyItem Clone();
    }
    public interface ITrolleyOdometerItem : ITrolleyItem, IEquatable<ITrolleyItem>
    {
        double Odometer { get; }
        double ComputeVelocity(ITrolleyOdometerItem other);
    }
    public interface ITrolleySynchronizationItem : ITrolleyOdometerItem, ITrolleyItem, IEquatable<ITrolleyItem>
    {
        bool IsDuplicate { get; }
    }
}
namespace Brimeto.Rw.IO.Trolley
{
    
    public enum ScanningMode : Int32
    {
        Absolute = 0,
        RelativeWithPointNumbersOnly = 1,
        RelativeWithChainageValuesOnly = 2,
        RelativeMixed = 3,
        Local = 4,
        // the synchronization dialogs' names (their offered modes: Absolute gtd track first, mixed
        // design data first, relative design data only, local only "without sync points"), and the
        // calibration import's and IMU preprocessing's name of a measurement with sync points
        SixtyFiveDeg = Absolute,
        HorizontalPlane = RelativeWithPointNumbersOnly,
        FivtyNineDeg = RelativeWithChainageValuesOnly,
        FourtyFiveDegContaining90Degrees = RelativeMixed,
        FourtyFiveDeg = Local,
        Track = Absolute,
        Sr2 = Absolute
    }
}
