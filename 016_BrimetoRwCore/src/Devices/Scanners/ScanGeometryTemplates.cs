/*
 * Builds preset ScanGeometry values for three set-ups. Two are single-scanner towers that differ
 * only in scanner type and height values; the third is a two-scanner layout with eight named
 * mounting options. Each preset fixes the tower position, the tower offsets and each device's
 * offsets and rotations. Serial numbers and calibration are left unset, which ApplyCalibration can
 * fill later because a null serial adopts the calibrated device's. The two-scanner options are
 * properties that create a new device on every read.
 */
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Devices.Scanners;

namespace Brimeto.Rw.Core.Devices.Scanners
{
    internal static class ScanGeometryTemplates
    {
        internal static ScanGeometry ForTx8()
        {
            var top = new ScanGeometryDevice
            {
                ScannerType = ScannerType.BrimetoTX8,
                ScannerDh = 0.28
            };
            // The constructor receives the single device, and the tower fields are then set
            // through the initializer.
            return new ScanGeometry(top)
            {
                TowerPositionOnTrolley = ScanGeometry.TowerPosition.Center,
                TowerDs = 0.1,
                TowerDh = 0.425
            };
        }

        internal static ScanGeometry ForVelnonor()
        {
            var velnonor = new ScanGeometryDevice
            {
                ScannerType = ScannerType.Velnonor,
                ScannerDh = 0.1957
            };
            return new ScanGeometry(velnonor)
            {
                TowerPositionOnTrolley = ScanGeometry.TowerPosition.Center,
                TowerDs = 0.1,
                TowerDh = 0.4
            };
        }

        internal static ScanGeometry ForGx50()
        {
            // Top90 and Bottom90 are passed as the active pair. Each property read creates a fresh
            // instance, so the devices given to the constructor and those in Configurations are
            // separate objects: equal by value but not by reference. Changing one leaves the
            // others untouched.
            var geometry = new ScanGeometry(Gx50Top90, Gx50Bottom90)
            {
                TowerPositionOnTrolley = ScanGeometry.TowerPosition.Center,
                TowerDs = 0,
                TowerDh = 0,
                Configurations = new ScanGeometryDevice[]
                {
                    Gx50Top90, Gx50Bottom90,
                    Gx50Top80, Gx50Bottom80,
                    Gx50TopButterfly, Gx50BottomButterfly,
                    Gx50TopTilted, Gx50BottomTilted
                }
            };
            return geometry;
        }

        /// <summary>
        /// Every top option uses DeviceId 0 and every bottom option DeviceId 1, so only ConfigName
        /// tells options for the same slot apart; IsSimilarTo and Equals compare both.
        /// </summary>
        internal static ScanGeometryDevice Gx50Top90 => new ScanGeometryDevice
        {
            DeviceId = 0,
            ConfigName = "Top90",
            ScannerType = ScannerType.BrimetoGX50,
            ScannerDq = 0.0864,
            ScannerDs = 0.2093,
            ScannerDh = 0.575 + 0.14
        };

        /// <summary>
        /// The 90 and 80 bottom options are flipped about Y, stored as the Rad value of an Angle
        /// built from 180 degrees. The 80 options add a Z rotation of opposite sign on the top and
        /// bottom devices.
        /// </summary>
        internal static ScanGeometryDevice Gx50Bottom90 => new ScanGeometryDevice
        {
            DeviceId = 1,
            ConfigName = "Bottom90",
            ScannerType = ScannerType.BrimetoGX50,
            ScannerDq = 0.0814,
            ScannerDs = 0.2748,
            ScannerDh = 0.4015000000000001,
            ScannerRotationY = Angle.FromDeg(180).Rad
        };

        internal static ScanGeometryDevice Gx50Top80 => new ScanGeometryDevice
        {
            DeviceId = 0,
            ConfigName = "Top80",
            ScannerType = ScannerType.BrimetoGX50,
            ScannerDq = 0.1044,
            ScannerDs = 0.1926,
            ScannerDh = 0.575 + 0.14,
            ScannerRotationZ = Angle.FromDeg(-9.8).Rad
        };

        internal static ScanGeometryDevice Gx50Bottom80 => new ScanGeometryDevice
        {
            DeviceId = 1,
            ConfigName = "Bottom80",
            ScannerType = ScannerType.BrimetoGX50,
            ScannerDq = 0.0495,
            ScannerDs = 0.2862,
            ScannerDh = 0.4015000000000001,
            ScannerRotationY = Angle.FromDeg(180).Rad,
            ScannerRotationZ = Angle.FromDeg(10).Rad
        };

        /// <summary>
        /// The butterfly and tilted options set all three rotations directly as raw doubles.
        /// Because their X and Z rotations are nonzero, none of them passes
        /// IsPerpendicularMounting.
        /// </summary>
        internal static ScanGeometryDevice Gx50TopButterfly => new ScanGeometryDevice
        {
            DeviceId = 0,
            ConfigName = "TopButterfly",
            ScannerType = ScannerType.BrimetoGX50,
            ScannerDq = 0.1319,
            ScannerDs = 0.11170000000000002,
            ScannerDh = 0.7223,
            ScannerRotationX = +0.5228000041428881,
            ScannerRotationY = +0.10548664563579954,
            ScannerRotationZ = -0.4141400622196867
        };

        internal static ScanGeometryDevice Gx50BottomButterfly => new ScanGeometryDevice
        {
            DeviceId = 1,
            ConfigName = "BottomButterfly",
            ScannerType = ScannerType.BrimetoGX50,
            ScannerDq = -0.1781,
            ScannerDs = 0.20040000000000002,
            ScannerDh = 0.5252,
            ScannerRotationX = +0.5068988417951825,
            ScannerRotationY = -1.1171235282443093,
            ScannerRotationZ = +0.4804320457172618
        };

        internal static ScanGeometryDevice Gx50TopTilted => new ScanGeometryDevice
        {
            DeviceId = 0,
            ConfigName = "TopTilted",
            ScannerType = ScannerType.BrimetoGX50,
            ScannerDq = +0.12326158201308,
            ScannerDs = +0.128688914181702,
            ScannerDh = +0.716479146732807,
            ScannerRotationX = +0.47852196642296,
            ScannerRotationY = +0.207790180161469,
            ScannerRotationZ = -0.257221615756521
        };

        internal static ScanGeometryDevice Gx50BottomTilted => new ScanGeometryDevice
        {
            DeviceId = 1,
            ConfigName = "BottomTilted",
            ScannerType = ScannerType.BrimetoGX50,
            ScannerDq = -0.154657379936912,
            ScannerDs = +0.224746402897864,
            ScannerDh = +0.517270454047549,
            ScannerRotationX = +0.45747102081092,
            ScannerRotationY = -1.23170038148901,
            ScannerRotationZ = +0.327003312616588
        };
    }
}
