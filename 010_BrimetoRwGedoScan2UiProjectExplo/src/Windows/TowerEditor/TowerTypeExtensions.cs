/*
 * Supplies preset tower values per tower type and scanner type. Only the height varies: it depends
 * on the type, and for Standard also on the scanner. Joint length and both angles are zero and the
 * forward offset is 0.1 for every type.
 */
using Brimeto.Rw.Core.Devices.Scanners;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TowerEditor
{
    public static class TowerTypeExtensions
    {
        public static double TowerHeight(this TowerType tower, ScannerType scanner)
        {
            switch (tower)
            {
                case TowerType.Standard:
                    return scanner == ScannerType.GX ? 0.425 : 0.4;
                case TowerType.High:
                    return 1.12;
                default:
                    // Custom and any other type have no preset height and return NaN.
                    return double.NaN;
            }
        }

        public static double JointLength(this TowerType tower, ScannerType scanner)
        {
            return 0.0;
        }

        public static double JointAngle(this TowerType tower, ScannerType scanner)
        {
            return 0.0;
        }

        public static double HorizontalAngle(this TowerType tower, ScannerType scanner)
        {
            return 0;
        }

        public static double OffsetForward(this TowerType tower, ScannerType scanner)
        {
            return 0.1;
        }
    }
}
