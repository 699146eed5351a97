/*
 * Packs and unpacks a 32-byte big-endian header part holding three version numbers and a build
 * timestamp. The hardware revision sits at offset 0, the embedded version at 8, UTC ticks at 16
 * and the web-service version at 24, and each version takes four 16-bit fields.
 */
using System;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.Core.IMU.BinaryHeaders
{
    public class ImuBinaryVersionInfosHeader : ImuBinaryHeaderBase
    {
        public const int Size = 32;

        public ImuBinaryVersionInfosHeader(byte[] buf) : base(Size, ImuBinaryHeaderPartId.VersionInfos, buf, false)
        {
            HardwareRevision = ReadVersion(buf, 0);
            EmbeddedVersion = ReadVersion(buf, 8);
            var utc = BigEndian.Int64(buf, 16);
            // The build time stays at offset zero, whereas the metadata header converts its time
            // to local.
            LinuxBuildDate = new DateTimeOffset(utc, TimeSpan.Zero);
            WebServiceVersion = ReadVersion(buf, 24);
        }

        public ImuBinaryVersionInfosHeader(Version hardwareRevision, Version embeddedVersion, DateTimeOffset linuxBuildDate, Version webServiceVersion) : base(Size, ImuBinaryHeaderPartId.VersionInfos, new byte[Size], false)
        {
            WriteVersion(Buffer, 0, hardwareRevision);
            WriteVersion(Buffer, 8, embeddedVersion);

            BigEndian.WriteInt64(this.Buffer, 16, linuxBuildDate.UtcTicks);
            WriteVersion(Buffer, 24, webServiceVersion);

            HardwareRevision = hardwareRevision;
            EmbeddedVersion = embeddedVersion;
            LinuxBuildDate = linuxBuildDate;
            WebServiceVersion = webServiceVersion;
        }

        public Version HardwareRevision { get; }

        public Version EmbeddedVersion { get; }

        public DateTimeOffset LinuxBuildDate { get; }

        public Version WebServiceVersion { get; }

        private static void WriteVersion(byte[] buf, int i, Version ver)
        {
            // A null version leaves its eight bytes zero, which reads back as 0.0.0.0.
            if (ver == null) return;

            // An unset Build or Revision is -1 in Version and becomes 0xFFFF after the cast, so
            // Version 1.2 is written as 1, 2, 0xFFFF, 0xFFFF. Components above 65535 lose their
            // upper bits.
            BigEndian.WriteUInt16(buf, i, (ushort)ver.Major);
            BigEndian.WriteUInt16(buf, i + 2, (ushort)ver.Minor);
            BigEndian.WriteUInt16(buf, i + 4, (ushort)ver.Build);
            BigEndian.WriteUInt16(buf, i + 6, (ushort)ver.Revision);
        }

        private static Version ReadVersion(byte[] buf, int i)
        {
            var major = BigEndian.UInt16(buf, i);
            var minor = BigEndian.UInt16(buf, i + 2);
            var build = BigEndian.UInt16(buf, i + 4);
            var revision = BigEndian.UInt16(buf, i + 6);

            // 0xFFFF marks a missing component, so 1, 2, 0xFFFF, 0xFFFF reads back as 1.2 and 1,
            // 2, 3, 0xFFFF reads back as 1.2.3.
            if (build == 0xFFFF) return new Version(major, minor);
            if (revision == 0xFFFF) return new Version(major, minor, build);
            return new Version(major, minor, build, revision);
        }
    }
}
