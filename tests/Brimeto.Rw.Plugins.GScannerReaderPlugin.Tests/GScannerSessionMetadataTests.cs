/*
 * Checks that GScannerReader rereads device metadata on every load. The device file is deleted
 * after enumeration, so the next load reports no serial number. After the file is written again, a
 * second LoadScan of the same scan object finds the serial number.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Brimeto.Rw.Plugins.GScannerReaderPlugin.Tests
{
    public class GScannerSessionMetadataTests
    {
        [Fact]
        public void A_device_file_written_after_a_load_without_it_is_read_on_the_next()
        {
            var root = GScannerReaderTests.MakeSession(sum => sum.ToString("X"));
            var deviceFile = Path.Combine(root, "session1", "device0.txt");

            var reader = new GScannerReader();
            var scan = reader.EnumerateScans(root).Single();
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
