/*
 * Builds read-only view models that display a scan geometry. Each device view model shows that
 * device's calibration angles, total translation and final rotation, and the geometry view model
 * adds flags for the whole geometry. ScanGeometryViewModel creates one device view model per
 * device of the geometry it is given. Each device view model reads its values once in its
 * constructor. A subclass supplies sample data for the designer.
 */
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls
{
    public sealed class ScanGeometryDeviceViewModel
    {
        public ScanGeometryDeviceViewModel(ScanGeometry geometry, ScanGeometryDevice device)
        {
            if (geometry == null) throw new System.ArgumentNullException(nameof(geometry));
            if (device == null) throw new System.ArgumentNullException(nameof(device));

            this.ScannerCalibrationX = device.ScannerCalibrationX;
            this.ScannerCalibrationY = device.ScannerCalibrationY;
            this.ScannerCalibrationZ = device.ScannerCalibrationZ;

            // Values are copied once here, so later changes to the geometry do not show until the
            // view models are rebuilt. Translation X, Y and Z become TotalDq, TotalDst and
            // TotalDh.
            var translation = geometry.GetScanTranslation(device.DeviceId);
            this.TotalDq = translation.X;
            this.TotalDst = translation.Y;
            this.TotalDh = translation.Z;

            // The rotation comes back in Z, Y, X order and is stored under the matching axis
            // names.
            geometry.GetScanRotation(true, out var orientationZ, out var orientationY, out var orientationX, device.DeviceId);
            this.FinalScanOrientationZ = orientationZ;
            this.FinalScanOrientationY = orientationY;
            this.FinalScanOrientationX = orientationX;
        }

        public double ScannerCalibrationX { get; }
        public double ScannerCalibrationY { get; }
        public double ScannerCalibrationZ { get; }

        public double TotalDq { get; }
        public double TotalDst { get; }
        public double TotalDh { get; }

        public double FinalScanOrientationX { get; }
        public double FinalScanOrientationY { get; }
        public double FinalScanOrientationZ { get; }
    }

    public class ScanGeometryViewModel
    {
        public ObservableCollection<ScanGeometryDeviceViewModel> Devices { get; } = new ObservableCollection<ScanGeometryDeviceViewModel>();

        public ScanGeometryViewModel(ScanGeometry geometry)
        {
            this.ScanGeometry = geometry ?? throw new System.ArgumentNullException(nameof(geometry));

            foreach (var device in this.ScanGeometry.Devices)
            {
                this.Devices.Add(new ScanGeometryDeviceViewModel(geometry, device));
            }

            this.IsPerpendicularScan = geometry.IsPerpendicularScan();
            // All is true for a geometry with no devices, so IsCalibrated is then true.
            this.IsCalibrated = geometry.Devices.All(a => a.IsCalibrated());
        }

        public ScanGeometry ScanGeometry { get; }

        public bool IsPerpendicularScan { get; }
        public bool IsCalibrated { get; }

        public override string ToString() => this.ScanGeometry.ToString();
    }
    
    /// <summary>
    /// Interaction logic for ScannerGeometryView.xaml
    /// </summary>
    public partial class ScannerGeometryView : UserControl
    {
        public ScannerGeometryView()
        {
            InitializeComponent();
        }
    }
    
    internal class DesignDataScannerGeometry : ScanGeometryViewModel
    {
        public DesignDataScannerGeometry()
            :base(CreateSampleData())
        {
            
        }

        static ScanGeometry CreateSampleData()
        {
            var result = ScanGeometry.FromTemplate( ScannerType.TS15);
            result.TrolleyCenterDq = 0.7175;

            // result[0] is the first device the template created, and the sample edits only that
            // one.
            var device = result[0];
            // Angle.FromDeg(...).Rad turns the degree values into radians before they are stored.
            device.ScannerCalibrationX = Angle.FromDeg(-0.552).Rad;
            device.ScannerCalibrationY = Angle.FromDeg( -0.096).Rad;
            device.ScannerCalibrationZ = Angle.FromDeg(4.235).Rad;

            result.ScannerIntrinsicAngleZ = Angle.FromDeg(-10).Rad;
            // The intrinsic Z calibration is set to the negated device X calibration, which ties
            // the two sample values together.
            result.ScannerIntrinsicCalibrationZ = -device.ScannerCalibrationX;

            return result;
        }
    }
}
