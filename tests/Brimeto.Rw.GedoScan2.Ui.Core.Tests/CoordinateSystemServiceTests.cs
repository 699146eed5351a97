/*
 * With no project open, the service has no active coordinate system, and CreateTransformer returns
 * null rather than throwing.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Tests
{
    public class CoordinateSystemServiceTests
    {
        [Fact]
        public void Without_an_open_project_there_is_no_coordinate_system_and_no_transformer()
        {
            var service = new ScanOfficeGeodeticCoordinateSystemService(NullLogger<ScanOfficeGeodeticCoordinateSystemService>.Instance);

            Assert.Null(service.ActiveCoordinateSystem);
            Assert.Null(service.CreateTransformer());
        }
    }
}
