/*
 * Collects the GNSS data of a survey run, either from database measurement lines through TryCreate
 * or from a JSON file through LoadMetaData, and writes it back via the GnssJsonData shape. A run
 * holds intermediate GNSS measurements, named stationary fix points with satellite count and PDOP,
 * and the first antenna found with its trolley offset. The constructor is private, so instances
 * come only from these two factories. The lists are stored as passed in, not copied.
 */
using Brimeto.Rw.Core.Devices.GNSS;
using Brimeto.Rw.Core.Devices.IMU.Processing.WithGnss;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.GedoOffice.DbAdapter;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent.GNSS
{
    /// <summary>
    /// Immutable fix point that pairs a GNSS position with its satellite count, PDOP and the name
    /// of the point it was read for.
    /// </summary>
    public readonly struct GNSSStationaryPoint
    {
        public GNSSStationaryPoint(GpsPoint measurement, int satelliteCount, double pdop, string name)
        {
            Measurement = measurement;
            SatelliteCount = satelliteCount;
            Pdop = pdop;
            Name = name;

        }

        public GpsPoint Measurement { get; }

        public int SatelliteCount { get; }

        public double Pdop { get; }

        public string Name { get; }

        public override string ToString()
        {
            return $"'{Name}' ({Measurement})";
        }
    }
    public sealed class GnssMetaData
    {
        /// <summary>
        /// Returns false with metaData null when the measurement is null or yields fewer than two
        /// fix points. For example, a run with one fix point is rejected however many intermediate
        /// measurements it has.
        /// </summary>
        public static bool TryCreate(OfficeImuDbContext context, DbMeasurement measurement, out GnssMetaData metaData)
        {
            var gnssFixPoints = new List<GNSSStationaryPoint>();

            metaData = null;
            if (measurement == null)
            {
                return false;
            }

            GNSSAntenna antenna = null;
            CoordinateOffset3D trolleyOffset = default;

            var gnssIntermediatePoints = new List<GpsPoint>();

            foreach (var measurementLine in measurement.Lines)
            {
                // Process GNSS
                if (context.TryReadGnssMeasurements(measurementLine, out var linePoints, out var lineAntenna, out var offset))
                {
                    // Intermediate points are gathered from every line, including lines whose
                    // IsValid is false.
                    gnssIntermediatePoints.AddRange(linePoints);
                }

                // The first line that reports an antenna decides both the antenna and the trolley
                // offset for the whole run.
                if (antenna == null && lineAntenna != null)
                {
                    antenna = lineAntenna;
                    trolleyOffset = offset;
                }

                foreach (var measurementPoint in measurementLine.Points)
                {
                    // This condition is the same for every point of a line, so an invalid line
                    // contributes no fix points.
                    if (!measurementLine.IsValid)
                    {
                        break;
                    }

                    // Process GNSS
                    if (context.TryReadGnssMeasurement(measurementPoint, out var odometerOffset, out var gpsData) && context.TryReadGnssPointInfo(measurementPoint, out var numberOfSatellites, out var pdop))
                    {
                        // A point counts only when both its measurement and its satellite/PDOP
                        // info can be read. Its name is the IMU point number.
                        gnssFixPoints.Add(new GNSSStationaryPoint(gpsData, numberOfSatellites, pdop, measurementPoint.ImuPoint.PointNo));
                    }
                }
            }

            if (gnssFixPoints.Count < 2)
            {
                return false;
            }

            metaData = new GnssMetaData(gnssIntermediatePoints, gnssFixPoints, antenna, trolleyOffset);
            return true;
        }

        private static readonly ILog Logger = LogManager.GetLogger("GnssMetaData");

        public static GnssMetaData LoadMetaData(string filename)
        {
            // Reads JSON written by WriteMetaData, and returns null rather than throwing when the
            // file is missing.
            if (!File.Exists(filename))
            {
                return null;
            }

            Logger.InfoFormat("Reading gnss data from json file {0}", filename);

            using (var sr = new StreamReader(filename))
            using (JsonReader reader = new JsonTextReader(sr))
            {
                var serializer = new JsonSerializer();
                var data = serializer.Deserialize<GnssJsonData>(reader);

                Logger.Info("Finished deserializing GNSS meta data");

                // Values absent from the JSON arrive as null lists or antenna, or a default
                // offset.
                return new GnssMetaData(data.GnssMeasurements, data.GnssFixPoints, data.Antenna, data.TrolleyOffset);
            }
        }

        private static void WriteMetaData(GnssMetaData data, string filename)
        {
            Logger.InfoFormat("Writing gnss data to json file {0}", filename);

            // Creates or overwrites the file and writes the four properties as indented JSON.
            using (var sw = new StreamWriter(filename))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                writer.Formatting = Formatting.Indented;
                var serializer = new JsonSerializer();
                serializer.Serialize(writer, new GnssJsonData
                {
                    Antenna = data.Antenna,
                    GnssMeasurements = data.GnssMeasurements,
                    GnssFixPoints = data.GnssFixPoints,
                    TrolleyOffset = data.TrolleyOffset
                });
            }

            Logger.Info("Finished serializing GNSS meta data");
        }

        private GnssMetaData(List<GpsPoint> intermediatePoints, List<GNSSStationaryPoint> gnssFixPoints, GNSSAntenna antenna, CoordinateOffset3D trolleyOffset)
        {
            Antenna = antenna;
            GnssMeasurements = intermediatePoints;
            GnssFixPoints = gnssFixPoints;
            TrolleyOffset = trolleyOffset;
        }

        public List<GpsPoint> GnssMeasurements { get; }

        public List<GNSSStationaryPoint> GnssFixPoints { get; }

        public GNSSAntenna Antenna { get; }

        public CoordinateOffset3D TrolleyOffset { get; }

        public void WriteMetaData(string filename)
        {
            WriteMetaData(this, filename);
        }
    }
}
