/*
 * Plain Newtonsoft.Json transfer shape for GNSS metadata files, with settable lists of raw
 * measurements and named fix points plus the antenna and trolley offset. It is copied to and from
 * GnssMetaData when reading and writing.
 */
using log4net;
using Newtonsoft.Json;
using System.Collections.Generic;
using Brimeto.Rw.Core.Devices.GNSS;
using Brimeto.Rw.Core.Devices.IMU;
using Brimeto.Rw.Core.Devices.IMU.Processing.WithGnss;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.GedoOffice.DbAdapter;

namespace Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent.GNSS
{
    class GnssJsonData
    {
        public List<GpsPoint> GnssMeasurements { get; set; }

        public List<GNSSStationaryPoint> GnssFixPoints { get; set; }

        public GNSSAntenna Antenna { get; set; }

        public CoordinateOffset3D TrolleyOffset { get; set; }
    }
}
