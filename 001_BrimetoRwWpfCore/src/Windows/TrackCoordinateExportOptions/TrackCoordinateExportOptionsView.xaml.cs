/*
 * Code-behind of the options view that the export dialog wraps. The axis choice and its enabled
 * flag are dependency properties so the combo box in the markup can bind to them. The two rail
 * choices are forwarded directly to the illustration controls RailPosRef and RailHeightRef.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.Wpf.Core.Windows.TrackCoordinateExportOptions
{
    public partial class TrackCoordinateExportOptionsView
    {
        /// <summary>
        /// Defaults to TrackAxis3D until the dialog applies the stored setting.
        /// </summary>
        public static readonly DependencyProperty AxisReferenceProperty =
            DependencyProperty.Register(
                nameof(AxisReference), 
                typeof(TrackCoordinateExportAxisReference), 
                typeof(TrackCoordinateExportOptionsView), 
                new PropertyMetadata(TrackCoordinateExportAxisReference.TrackAxis3D));

        /// <summary>
        /// False by default, so the axis combo box stays disabled until the dialog enables it.
        /// </summary>
        public static readonly DependencyProperty IsAxisReferenceEnabledProperty =
            DependencyProperty.Register(
                nameof(IsAxisReferenceEnabled), 
                typeof(bool), 
                typeof(TrackCoordinateExportOptionsView), 
                new PropertyMetadata(false));
        
        public TrackCoordinateExportOptionsView()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Not a dependency property: reads and writes go to the illustration control, which holds
        /// the value.
        /// </summary>
        public TrackCoordinateRailReference RailPositionReference
        {
            get => RailPosRef.ReferencePointReference;
            set => RailPosRef.ReferencePointReference = value;
        }
        
        public TrackCoordinateRailReference RailHeightReference
        {
            get => RailHeightRef.ReferencePointReference;
            set => RailHeightRef.ReferencePointReference = value;
        }

        public TrackCoordinateExportAxisReference AxisReference
        {
            get => (TrackCoordinateExportAxisReference)GetValue(AxisReferenceProperty);
            set => SetValue(AxisReferenceProperty, value);
        }
        
        public bool IsAxisReferenceEnabled
        {
            get => (bool)GetValue(IsAxisReferenceEnabledProperty);
            set => SetValue(IsAxisReferenceEnabledProperty, value);
        }
    }
}
