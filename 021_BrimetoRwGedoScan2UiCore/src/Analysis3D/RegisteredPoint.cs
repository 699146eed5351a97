/*
 * Holds one registered survey point: its number, code, 3D position, creation time and optional
 * track measurement. It is a view model whose number and code raise change notifications when
 * edited. Points compare equal by number and position and convert back to the RegisteredPointData
 * they are built from. Each point renders itself as a semicolon-separated clipboard line formatted
 * with the current unit settings.
 */
using System;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using static Brimeto.Rw.Core.Track.GlobalStationFormat;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D
{
    public sealed class RegisteredPoint : ViewModelBase, IEquatable<RegisteredPoint>
    {
        /// <summary>
        /// Copies every field from the data object; the shorter constructors below fill a missing
        /// code with an empty string and a missing measurement with null before delegating to the
        /// full one.
        /// </summary>
        public RegisteredPoint(RegisteredPointData rpData) : this(rpData.PointNumber, rpData.Point, rpData.Code, rpData.Measurement, rpData.CreationTime)
        { }

        public RegisteredPoint(string pointNumber, Point3D point, DateTime creationTime) : this(pointNumber, point, string.Empty, null, creationTime)
        { }

        public RegisteredPoint(string pointNumber, Point3D point, string code, DateTime creationTime) : this(pointNumber, point, code, null, creationTime)
        { }

        public RegisteredPoint(string pointNumber, Point3D point, RegisteredMeasurement measurement, DateTime creationTime) : this(pointNumber, point, string.Empty, measurement, creationTime)
        { }

        /// <summary>
        /// PointNumber goes through its setter, which raises PropertyChanged although nothing can
        /// be subscribed yet, while the code is written straight to the field.
        /// </summary>
        public RegisteredPoint(string pointNumber, Point3D point, string code, RegisteredMeasurement measurement, DateTime creationTime)
        {
            PointNumber = pointNumber;
            Point = point;
            _code = code;
            Measurement = measurement;
            CreationTime = creationTime;
        }

        private string _pointNumber;

        public string PointNumber
        {
            get
            {
                return _pointNumber;
            }

            set
            {
                // Notifies only on an actual change, so assigning the same number again raises no
                // event.
                if (_pointNumber != value)
                {
                    _pointNumber = value;
                    OnPropertyChanged(nameof(PointNumber));
                }
            }
        }

        private string _code;

        public string Code
        {
            get
            {
                // A null code reads as an empty string, so ToString and the clipboard export never
                // see null.
                return _code ?? string.Empty;
            }

            set
            {
                if (_code != value)
                {
                    _code = value;
                    OnPropertyChanged(nameof(Code));
                }
            }
        }

        public DateTime CreationTime { get; }

        public Point3D Point { get; }
        /// <summary>
        /// Flat accessors over Point; ToClipboardString formats these rather than Point itself.
        /// </summary>
        public double PointXCoordinate => Point.X;
        public double PointYCoordinate => Point.Y;
        public double PointZCoordinate => Point.Z;

        public RegisteredMeasurement Measurement { get; }

        #region IEquatable<RegisteredPoint> Implementation

        /// <summary>
        /// Equality ignores Code, Measurement and CreationTime: two points with the same number and
        /// position are equal even when their codes differ.
        /// </summary>
        public bool Equals(RegisteredPoint other)
        {
            return other != null && other.PointNumber == PointNumber && other.Point == Point;
        }
        #endregion

        #region Overrides of Object

        public override bool Equals(object obj)
        {
            return Equals(obj as RegisteredPoint);
        }

        /// <summary>
        /// Combines number and position, the fields that Equals compares, with the
        /// multiply-by-397-and-xor pattern; requires a non-null PointNumber.
        /// </summary>
        public override int GetHashCode()
        {
            int result = PointNumber.GetHashCode();
            result = (result * 397) ^ Point.GetHashCode();
            return result;
        }

        public override string ToString()
        {
            // Example: number 12 with code Rail prints no=12 (Rail) followed by the point; with a
            // blank code the part in brackets is left out.
            if (string.IsNullOrWhiteSpace(Code))
                return $"no={PointNumber}, {Point}";
            return $"no={PointNumber} ({Code}), {Point}";
        }
        #endregion

        #region Conversion

        public RegisteredPointData ToRegisteredPointData()
        {
            return new RegisteredPointData(PointNumber, Code, Point, Measurement, CreationTime);
        }
        #endregion

        /// <summary>
        /// Distances use the ASCII export style of the current distance unit system and the current
        /// UI culture's number format, so the text depends on user settings. Without a measurement
        /// the line has five fields ending with the code, which may be empty: point 7 without a
        /// code yields 7;X;Y;Z; with a trailing separator.
        /// </summary>
        public string ToClipboardString()
        {
            var ci = System.Globalization.CultureInfo.CurrentUICulture;
            var nf = ci.NumberFormat;
            var distanceUnitSystem = UnitsManager.DistanceUnitSystem;
            var distStyle = UnitsManager.GetAsciiExportStyle(distanceUnitSystem, UnitType.Distance);
            var angleStyle = UnitsManager.GetAsciiExportStyle(distanceUnitSystem, UnitType.Angle);

            // columns: 
            // [point number]; [X]; [Y]; [Z]; [Code]; 
            // [Trk Name]; [Station]; [Cant]; [Gauge]; [Reference]; 
            // [Left/Right]; [Up/Height]; [V.Left/Right]; [V.Up/Height]; [Rail Left/Right]; [Rail Up/Height]; 
            // [V.Rail Left/Right]; [V.Rail Up/Height]; [Height]; [HeightRef]; 

            // X,Y,Z, Left/Right, Up/Height, V.Left/Right, V.Up/Height -> Distance Format
            // Cant, -> Angle Format
            string result = string.Join(";",
                PointNumber,
                RegisteredPointsWriterBase.Format(PointXCoordinate, distStyle, nf),
                RegisteredPointsWriterBase.Format(PointYCoordinate, distStyle, nf),
                RegisteredPointsWriterBase.Format(PointZCoordinate, distStyle, nf),
                Code
            );

            // Joining the first result in as the leading element inserts the separator between the
            // two blocks, giving twenty fields in all. The last field uses the Format overload
            // without a unit style.
            if (Measurement != null)
            {
                result = string.Join(";",
                    result,
                    Measurement.TrackName,
                    Measurement.GlobalStation.Format(Full, distStyle, nf, false),
                    RegisteredPointsWriterBase.Format(Measurement.SignedCant, angleStyle, nf),
                    RegisteredPointsWriterBase.Format(Measurement.Gauge, distStyle, nf),
                    Measurement.ReferenceType.ToString(),
                    RegisteredPointsWriterBase.Format(Measurement.CenterlineOffsetPerpendicular.Lateral, distStyle, nf),
                    RegisteredPointsWriterBase.Format(Measurement.CenterlineOffsetPerpendicular.Height, distStyle, nf),
                    RegisteredPointsWriterBase.Format(Measurement.CenterlineOffsetVerticalUp.Lateral, distStyle, nf),
                    RegisteredPointsWriterBase.Format(Measurement.CenterlineOffsetVerticalUp.Height, distStyle, nf),
                    RegisteredPointsWriterBase.Format(Measurement.NearOffsetPerpendicular.Lateral, distStyle, nf),
                    RegisteredPointsWriterBase.Format(Measurement.NearOffsetPerpendicular.Height, distStyle, nf),
                    RegisteredPointsWriterBase.Format(Measurement.NearOffsetVerticalUp.Lateral, distStyle, nf),
                    RegisteredPointsWriterBase.Format(Measurement.NearOffsetVerticalUp.Height, distStyle, nf),
                    RegisteredPointsWriterBase.Format(Measurement.HeightOffsetToGradient, distStyle, nf),
                    RegisteredPointsWriterBase.Format(Measurement.HeightRefRail)
                );
            }

            return result;
        }
    }
}
