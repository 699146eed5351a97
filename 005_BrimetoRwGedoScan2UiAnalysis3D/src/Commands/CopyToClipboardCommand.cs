/*
 * Builds a tab-separated line from the Analysis3DTool's current measurement, picked point or
 * clearance measurement and places it on the clipboard. The CopyToClipboardMode passed as the
 * command parameter chooses which blocks are written; CanExecute requires the data that mode
 * needs, and ListenOn on the three tool properties lets availability be re-evaluated as they
 * change. Distances and heights use the ASCII export styles of the current unit system and the
 * current UI culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Commands
{
    /// <summary>
    ///     Copies the measurement and scan-point to clipboard.
    /// </summary>
    public class CopyToClipboardCommand : CommandBase
    {
        /// <summary>
        /// Tab-separated fields paste into separate cells of a table.
        /// </summary>
        private const char Separator = '\t';
        private readonly Analysis3DTool _vm;

        /// <summary>
        ///     Initialize a new <see cref="CopyToClipboardCommand"/>.
        /// </summary>
        /// <param name="viewModel">View model.</param>
        public CopyToClipboardCommand(Analysis3DTool viewModel)
        {
            _vm = viewModel;
            ListenOn<Analysis3DTool, MeasurementViewModel>(viewModel, vm => vm.Measurement);
            ListenOn<Analysis3DTool, ClearanceMeasurementViewModel>(viewModel, vm => vm.ClearanceMeasurement);
            ListenOn<Analysis3DTool, PickingResultViewModel>(viewModel, vm => vm.PickingResult);
        }

        /// <summary>
        ///     Determines whether this command can execute.
        /// </summary>
        /// <param name="parameter"><see cref="CopyToClipboardMode"/></param>
        /// <returns><c>True</c> if can execute.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the parameter is out of range.</exception>
        public override bool CanExecute(object parameter)
        {
            // A missing, wrong-typed or default mode throws instead of returning false.
            if (parameter is not CopyToClipboardMode mode || mode == default)
            {
                throw new ApplicationException(parameter?.ToString());
            }
            // CopyAll is available when either the pick or the measurement exists, because each
            // block is written only if its own data is present.
            return mode switch
            {
                CopyToClipboardMode.CopyLocal => _vm.Measurement != null,
                CopyToClipboardMode.CopyPoint => _vm.PickingResult != null,
                CopyToClipboardMode.CopyAll => _vm.PickingResult != null || _vm.Measurement != null,
                CopyToClipboardMode.CopyClearanceMeasurement => _vm.ClearanceMeasurement != null,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        ///     Invokes this command.
        /// </summary>
        /// <param name="parameter"><see cref="CopyToClipboardMode"/></param>
        protected override void DoExecute(object parameter)
        {
            if (parameter is not CopyToClipboardMode mode || mode == default)
            {
                throw new ApplicationException(parameter?.ToString());
            }

            // Each property is read once, so the whole text comes from one snapshot of the tool.
            MeasurementViewModel measurement = _vm.Measurement;
            ClearanceMeasurementViewModel clearanceMeasurement = _vm.ClearanceMeasurement;
            PickingResultViewModel pickingResult = _vm.PickingResult;

            // Throws only when all three are null; otherwise any block whose data is missing is
            // skipped.
            if (pickingResult == null && measurement == null && clearanceMeasurement == null)
            {
                throw new InvalidOperationException();
            }

            DistanceUnitSystem system = UnitsManager.DistanceUnitSystem;
            UnitDisplayStyle distanceStyle = UnitsManager.GetAsciiExportStyle(system, UnitType.Distance);
            UnitDisplayStyle heightStyle = UnitsManager.GetAsciiExportStyle(system, UnitType.Height);
            IFormatProvider provider = CultureInfo.CurrentUICulture;

            StringBuilder sb = new StringBuilder();

            // HasFlag tests bits, so any mode value that contains the bits of CopyLocal also
            // writes this block.
            if (mode.HasFlag(CopyToClipboardMode.CopyLocal) && measurement != null)
            {
                // Field order is global station in km format, lateral offset, height offset, cant
                // and gauge, plus the design radius only where one exists, so the field count
                // varies with position on the track.
                sb.Append(measurement.GlobalStation.Format(GlobalStationFormat.km, distanceStyle, provider));
                sb.Append(Separator);
                sb.Append(distanceStyle.Format(measurement.LateralOffset, provider));
                sb.Append(Separator);
                sb.Append(distanceStyle.Format(measurement.HeightOffset, provider));
                sb.Append(Separator);
                sb.Append(heightStyle.Format(measurement.CantInMeters, provider));
                sb.Append(Separator);
                sb.Append(heightStyle.Format(measurement.Gauge, provider));

                if (measurement.HasHorizontalDesignRadius)
                {
                    sb.Append(Separator);
                    sb.Append(distanceStyle.Format(measurement.HorizontalDesignRadius, provider));
                }
            }

            // Append adds a leading tab only when text precedes it, so the point's X, Y, Z either
            // follow the local block or start the line.
            if (mode.HasFlag(CopyToClipboardMode.CopyPoint) && pickingResult != null)
            {
                Append(sb, pickingResult.Point, distanceStyle, provider);
            }

            // Written only for exactly CopyAll: left rail inner edge, track centre and right rail
            // inner edge, each as X, Y, Z.
            if (mode == CopyToClipboardMode.CopyAll && measurement != null)
            {
                Append(sb, measurement.TrackProjectionResult.LeftRailAtInnerEdge, distanceStyle, provider);
                Append(sb, measurement.TrackProjectionResult.TrackCenter, distanceStyle, provider);
                Append(sb, measurement.TrackProjectionResult.RightRailAtInnerEdge, distanceStyle, provider);
            }

            // The clearance value is appended as GetDistance returns it, not through the unit
            // styles.
            if (mode == CopyToClipboardMode.CopyClearanceMeasurement && clearanceMeasurement != null)
            {
                sb.Append(clearanceMeasurement.GetDistance());
            }

            // An empty result clears the clipboard instead of leaving older content; for example,
            // CopyLocal with only a picked point writes nothing and clears it.
            if (sb.Length > 0)
            {
                Clipboard.SetText(sb.ToString());
            }
            else
            {
                Clipboard.Clear();
            }
        }

        /// <summary>
        /// Writes one point as X, Y, Z in the given style; after existing text, a point (1,2,3)
        /// adds a tab, then 1, tab, 2, tab, 3 as formatted.
        /// </summary>
        private static void Append(StringBuilder sb, Point3D p, UnitDisplayStyle style, IFormatProvider provider)
        {
            if (sb.Length > 0)
            {
                sb.Append(Separator);
            }
            sb.Append(style.Format(p.X, provider));
            sb.Append(Separator);
            sb.Append(style.Format(p.Y, provider));
            sb.Append(Separator);
            sb.Append(style.Format(p.Z, provider));
        }
    }
}
