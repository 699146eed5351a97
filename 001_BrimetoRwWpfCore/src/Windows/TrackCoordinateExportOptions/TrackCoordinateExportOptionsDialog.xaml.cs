/*
 * Lets the user choose how track coordinates are exported and turns those choices into point
 * selectors for the caller. The dialog forwards three properties to
 * TrackCoordinateExportOptionsView. It fills them from WpfCoreSettings.Default when it is built
 * and writes them back when OK is clicked. After the dialog closes, the caller reads MidPointFunc,
 * LeftRailFunc and RightRailFunc, each mapping an ITrackInfo to a Point3D.
 */
using System;
using System.Windows;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.Core.Windows.TrackCoordinateExportOptions
{
    public partial class TrackCoordinateExportOptionsDialog
    {
        /// <summary>
        /// Builds the layout only: no settings are loaded and no owner is set.
        /// </summary>
        [Obsolete("designer only")]
        public TrackCoordinateExportOptionsDialog()
        {
            InitializeComponent();
        }

        public TrackCoordinateExportOptionsDialog(
            BSplineTrack? track, 
            Window? owner = null)
        {
            InitializeComponent();

            // Settings are applied before the track check so that, without a usable track, the
            // forced TrackCenter below replaces the stored axis.
            LoadSettings();

            // Falls back to the main window; if there is none, the constructor throws, although
            // the controls were already filled from settings.
            Owner = owner ?? Application.Current.MainWindow ?? throw new ArgumentNullException(nameof(owner));

            // A null track and a track without reference rail data are treated alike.
            var hasTrack = track is not null && track.LocalTrack.HasReferenceRailData();
            ExportOptionsView.IsAxisReferenceEnabled = hasTrack;

            if (!hasTrack)
            {
                AxisReference = TrackCoordinateExportAxisReference.TrackCenter;
            }
        }
        
        public TrackCoordinateExportAxisReference AxisReference
        {
            get => ExportOptionsView.AxisReference;
            set => ExportOptionsView.AxisReference = value;
        }
        public TrackCoordinateRailReference RailPositionReference
        {
            get => ExportOptionsView.RailPositionReference;
            set => ExportOptionsView.RailPositionReference = value;
        }
        public TrackCoordinateRailReference RailHeightReference
        {
            get => ExportOptionsView.RailHeightReference;
            set => ExportOptionsView.RailHeightReference = value;
        }
        
        /// <summary>
        /// The switch runs when the property is read, so the returned delegate keeps the axis
        /// chosen at that moment, and an unknown value throws here rather than on each call.
        /// </summary>
        public Func<ITrackInfo, Point3D> MidPointFunc => AxisReference switch
        {
            TrackCoordinateExportAxisReference.TrackCenter => ti => ti.TrackCenter,
            TrackCoordinateExportAxisReference.TrackAxis3D => ti => ti.GetTrackAxis3D(),
            _ => throw new NotSupportedException()
        };
        
        /// <summary>
        /// X and Y come from the rail point chosen for position, and Z from the one chosen for
        /// height. Example: position InnerEdge and height MidOfRailHead give (true, false), so the
        /// point has the inner edge's X and Y with the rail head's Z. RightRailFunc below follows
        /// the same cases.
        /// </summary>
        public Func<ITrackInfo, Point3D> LeftRailFunc => GetRailSettingsCombinationSafe() switch
        {
            (true, true) => ti => ti.LeftRailAtInnerEdge,
            
            (true, false) => ti =>
            {
                var p = ti.LeftRailAtInnerEdge;
                return new Point3D(p.X, p.Y, ti.LeftRailAtMidOfRailHead.Z);
            },
            
            (false, false) => ti => ti.LeftRailAtMidOfRailHead,
            
            (false, true) => ti =>
            {
                var p = ti.LeftRailAtMidOfRailHead;
                return new Point3D(p.X, p.Y, ti.LeftRailAtInnerEdge.Z);
            },
        };
        
        public Func<ITrackInfo, Point3D> RightRailFunc => GetRailSettingsCombinationSafe() switch
        {
            (true, true) => ti => ti.RightRailAtInnerEdge,
            
            (true, false) => ti =>
            {
                var p = ti.RightRailAtInnerEdge;
                return new Point3D(p.X, p.Y, ti.RightRailAtMidOfRailHead.Z);
            },
            
            (false, false) => ti => ti.RightRailAtMidOfRailHead,
            
            (false, true) => ti =>
            {
                var p = ti.RightRailAtMidOfRailHead;
                return new Point3D(p.X, p.Y, ti.RightRailAtInnerEdge.Z);
            },
        };

        /// <summary>
        /// InnerEdge maps to true and MidOfRailHead to false, so the four tuples cover every
        /// accepted combination; any other enum value throws NotSupportedException.
        /// </summary>
        private (bool HInner, bool ZInner) GetRailSettingsCombinationSafe()
        {
            bool hInner = RailPositionReference switch
            {
                TrackCoordinateRailReference.InnerEdge => true,
                TrackCoordinateRailReference.MidOfRailHead => false,
                _ => throw new NotSupportedException()
            };
            bool zInner = RailHeightReference switch
            {
                TrackCoordinateRailReference.InnerEdge => true,
                TrackCoordinateRailReference.MidOfRailHead => false,
                _ => throw new NotSupportedException()
            };
            return (hInner, zInner);
        }

        private void LoadSettings()
        {
            var settings = WpfCoreSettings.Default;

            AxisReference = settings.TrackCoordinateExportAxisReference;
            RailPositionReference = settings.TrackCoordinateExportPositionReference;
            RailHeightReference = settings.TrackCoordinateExportHeightReference;
        }

        private void OkClickSaveSettings(object sender, RoutedEventArgs e)
        {
            var settings = WpfCoreSettings.Default;

            // The axis is stored only when the user could change it, so a TrackCenter forced by a
            // missing track does not replace the saved choice.
            if (ExportOptionsView.IsAxisReferenceEnabled)
            {
                settings.TrackCoordinateExportAxisReference = AxisReference;
            }
            settings.TrackCoordinateExportPositionReference = RailPositionReference;
            settings.TrackCoordinateExportHeightReference = RailHeightReference;
            
            DialogResult = true;
            Close();
        }
    }
}
