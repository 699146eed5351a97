using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Plugins.Models;
using Brimeto.Rw.Scanning.PointStreamProtocol;
using Brimeto.Rw.Scanning.PointStreamProtocol.Encoder;
using Xunit;

namespace Brimeto.Rw.Plugins.GScannerReaderPlugin.Tests
{
    public class GScannerSessionMetadataTests
    {
        [Fact]
        public void A_device_file_written_after_a_load_without_it_is_read_on_the_next()
        {
            // One snappy-encoded scan line of device 0 in "gsd00001.gsd".
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gscanner-" + Guid.NewGuid().ToString("N"), "session1")).FullName;
            var points = Enumerable.Range(0, 10).Select(i => new RawStreamPoint(3f, 8000, 0.05f * i, 0.2f, 0)).ToArray();
            var header = new PointStreamScanLineHeader(SimpleTornadoEncoder.ToBytes(points, 7, 107, 100, 1e-4));
            File.WriteAllBytes(Path.Combine(dir, "gsd00001.gsd"), SnappyCumulativeEncoder.Encode(header, points, truncate: true).ToArray());
            File.WriteAllLines(Path.Combine(dir, "session.txt"), new[] { "start0 12.5", "file=gsd00001.gsd 0 0#1" });
            var deviceFile = Path.Combine(dir, "device0.txt");
            File.WriteAllLines(deviceFile, new[] { "SCANNER_SN=S-99" });

            var reader = new GScannerReader();
            var scan = reader.EnumerateScans(Path.GetDirectoryName(dir)).Single();
            File.Delete(deviceFile);
            using (reader.LoadScan(scan))
            {
                Assert.False(reader.TryGetSerialNo(out _));
            }

            File.WriteAllLines(deviceFile, new[] { "SCANNER_SN=S-99" });
            using (reader.LoadScan(scan))
            {
                Assert.True(reader.TryGetSerialNo(out var serial));
                Assert.Equal("S-99", serial);
            }
        }
    }
}
