/*
 * Round-trips several file formats through in-memory or temporary streams: preprocessed binary
 * scan points, INI sections, scan geometry files, reference point CSV, shape tracing lines,
 * GedoRec job files and formatted double columns. Most tests write with the format's writer, read
 * back with its reader, and then feed malformed input to check that it is rejected.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.BinaryStreams.PreparedScans;
using Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles;
using Brimeto.Rw.IO.CsvFiles.Generic;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.IO.IniFiles;
using Brimeto.Rw.IO.IniFiles.Scanners;
using Brimeto.Rw.IO.Track.Lines;
using Brimeto.Rw.Core.Track.Lines;
using Xunit;

namespace Brimeto.Rw.IO.Tests
{
    public class FormatTests
    {
        [Fact]
        public void PreprocessedScanPointsReadBackWithDevice()
        {
            var point = new PreprocessedScanPoint(123456789L, PreprocessedScanPoint.EncodeDeviceId(42, 3), 1.5f, -2.25f, 3.0f, 40000);
            var ms = new MemoryStream();
            using (var writer = new PreprocessedScanPointWriter(ms))
            {
                writer.Write(point);
            }

            // The stream is read only after the writer is disposed, so anything it writes on
            // disposal is included.
            using (var reader = new PreprocessedScanPointReader(new MemoryStream(ms.ToArray())))
            {
                // The device id is available before any point is read.
                Assert.Equal(3, reader.DeviceId);
                var read = reader.ReadAll().Single();
                Assert.Equal(42, PreprocessedScanPoint.GetOriginalScanLine(read.ScanLine));
                Assert.Equal(point.Timestamp, read.Timestamp);
                Assert.Equal(point.Reflection, read.Reflection);
                Assert.Equal(point.Y, read.Y);
            }
        }

        [Fact]
        public void ScanPointFileWithOtherTagIsRejected()
        {
            var bytes = Encoding.ASCII.GetBytes("not a scan point file at all");
            // The constructor itself must throw, so an unrecognized file is refused before any
            // point is read.
            Assert.ThrowsAny<Exception>(() => new PreprocessedScanPointReader(new MemoryStream(bytes)));
        }

        [Fact]
        public void IniEntriesReadBackBySection()
        {
            var ms = new MemoryStream();
            using (var writer = new IniStreamWriter(ms))
            {
                writer.WriteSection(new IniSection("Scanner", new[] { new IniEntry("Name", "S1"), new IniEntry("Height", "1.25") }));
            }
            using (var reader = new IniStreamReader(new MemoryStream(ms.ToArray())))
            {
                var section = reader.ReadSections().Single();
                Assert.Equal("Scanner", section.Name);
                Assert.Equal("1.25", section["Height"]);
            }
            using (var reader = new IniStreamReader(new MemoryStream(Encoding.UTF8.GetBytes("[A]\nno pair here\n"))))
            {
                // A line in a section without a key=value pair is an error. ToList forces the
                // enumeration so that the error surfaces inside the assert.
                Assert.Throws<InvalidDataException>(() => reader.ReadEntries().ToList());
            }
        }

        [Fact]
        public void IniValueInSquareBracketsStaysAnEntry()
        {
            // A value containing brackets must not be taken for a new section header.
            var text = "[Scanner]\nName=S1 [left]\nHeight=1.25\n";
            using (var reader = new IniStreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text))))
            {
                var section = reader.ReadSections().Single();
                Assert.Equal("Scanner", section.Name);
                Assert.Equal("S1 [left]", section["Name"]);
            }
        }

        [Fact]
        public void ScanGeometryKeepsAnIntrinsicCalibrationAlone()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".geo");
            try
            {
                var geometry = new ScanGeometry(new ScanGeometryDevice()) { ScannerIntrinsicCalibrationZ = 0.002 };
                ScanGeometryWriter.Write(geometry, file);
                // Only the intrinsic Z calibration is set, and it must read back unchanged as
                // 0.002.
                Assert.Equal(0.002, ScanGeometryReader.Read(file).ScannerIntrinsicCalibrationZ);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ReferencePointsReadBack()
        {
            var ms = new MemoryStream();
            using (var writer = new ReferencePointWriter(ms) { FieldSeparator = ';' })
            {
                writer.WriteCsvItem(new ReferencePoint("P1", new Point3D(1000.5, 2000.25, 300.125)));
                writer.WriteCsvItem(new ReferencePoint("P2", new Point3D(1001.5, 2001.25, 301.125)));
            }
            // The reader takes no separator, yet it must read this semicolon output as well as the
            // semicolon sample below.
            var points = ReferencePointsReader.ReadReferencePoints(new MemoryStream(ms.ToArray()));
            Assert.Equal(new Point3D(1000.5, 2000.25, 300.125), points["P1"]);
            Assert.Equal(2, points.Count);

            // Using the same name twice is an error; the second row does not overwrite the first.
            var duplicate = Encoding.UTF8.GetBytes("P1;1;2;3\nP1;4;5;6\n");
            Assert.Throws<InvalidDataException>(() => ReferencePointsReader.ReadReferencePoints(new MemoryStream(duplicate)));
        }

        [Fact]
        public void ShapeTracingLineReadsBack()
        {
            var points = new[] { new Point3D(0, 0, 0), new Point3D(1, 0.5, 0.1), new Point3D(2, 1.5, 0.2), new Point3D(3, 3, 0.3) };
            var ms = new MemoryStream();
            ShapeTracingLineIo.Write(ms, new ShapeTracingLine(points, "Wall", "Track 1"));
            // Rewinds the stream, since Write leaves the position at the end.
            ms.Position = 0;
            var read = ShapeTracingLineIo.Read(ms);
            Assert.Equal(points, read.Coordinates);
            Assert.Equal("Wall", read.FreatureCode);
            Assert.Equal("Track 1", read.ReferenceTrackName);

            // Only the first 10 bytes remain, so the reader must report InvalidDataException
            // rather than return a partial line.
            var truncated = new MemoryStream(ms.ToArray().Take(10).ToArray());
            Assert.Throws<InvalidDataException>(() => ShapeTracingLineIo.Read(truncated));
        }

        [Fact]
        public void GedoRecJobFileRejectsPointsThatDoNotMatchTheirMeasurement()
        {
            // The first row sets up station ST1; the second gives R1 with coordinates that do not
            // match its measurement.
            var text = "0;ST1;;1000.0;2000.0;300.0;1.0;0.0;1.6;0;0;1\n"
                     + "2;R1;;1010.5;2020.25;301.0;22.8;50.0;100.0;0.0;0.0\n";
            var ex = Assert.Throws<InvalidDataException>(() => GedoRecJobFileReader.Load(new MemoryStream(Encoding.UTF8.GetBytes(text))));
            // The message names the point and the failed check.
            Assert.Contains("'R1' Invalid PrismCoordinate", ex.Message);
            // The station row alone loads and yields no reference points.
            var setupOnly = GedoRecJobFileReader.Load(new MemoryStream(Encoding.UTF8.GetBytes(text.Split('\n')[0] + "\n")));
            Assert.Empty(setupOnly.ReferencePoints);

            // An unparsable first field makes the load fail with InvalidDataException.
            var broken = Encoding.UTF8.GetBytes("x;R1;;1;2;3\n");
            Assert.Throws<InvalidDataException>(() => GedoRecJobFileReader.Load(new MemoryStream(broken)));
        }

        [Fact]
        public void DoubleColumnFormatsSpecialNumbers()
        {
            var style = new UnitDisplayStyle(Unit.Meter, 2);
            // Two decimals in metres and the identity selector for all three columns, so only the
            // special-number mode differs between them.
            var plain = new DoubleExportColumn<double>("V", style, CultureInfo.InvariantCulture, v => v);
            var omit = new DoubleExportColumn<double>("V", style, CultureInfo.InvariantCulture, v => v, DoubleExportColumnSpecialNumberFormatting.OmitNanAndInfinity);
            var signed = new DoubleExportColumn<double>("V", style, CultureInfo.InvariantCulture, v => v, DoubleExportColumnSpecialNumberFormatting.Signed);

            Assert.Equal("1.50", plain.Value(1.5));
            // With OmitNanAndInfinity, NaN becomes an empty field instead of text.
            Assert.Equal(string.Empty, omit.Value(double.NaN));
            // Signed mode puts a plus before positive values.
            Assert.Equal("+1.50", signed.Value(1.5));
            Assert.Equal("-1.50", signed.Value(-1.5));
        }
    }
}
