/*
 * Design-time view model that fills the tracks list with five sample GTD tracks, each made of two
 * rows, so the import view shows data in the designer.
 */
using System.IO;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.GedoRecTrackData;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks
{
    /// <summary>
    /// Design-time ViewModel for Calibration tracks import interface.
    /// </summary>
    public class DesignCalibrationTracksImportViewModel : CalibrationTracksImportViewModel
    {
        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="DesignCalibrationTracksImportViewModel"/> class.</summary>
        public DesignCalibrationTracksImportViewModel()
            : base(null)
        {
            Tracks.Add(Create("foo.gtd", new Point3D(1, 2, 3), new Point3D(787, 22, 5)));
            Tracks.Add(Create("bar.gtd", new Point3D(4, 5, 6), new Point3D(787, 22, 5)));
            Tracks.Add(Create("baz.gtd", new Point3D(10010, 20293, 234), new Point3D(787, 22, 255)));
            Tracks.Add(Create("Gizmo.gtd", new Point3D(100, 100, 100), new Point3D(787, 22, 5)));
            Tracks.Add(Create("Gadgetto.gtd", new Point3D(999, 999, 999), new Point3D(787, 22, 5)));
        }

        private static CalibrationTrackViewModel Create(string filename, Point3D a, Point3D b)
        {
            // Uses reference gauge 1.435 and cant base 1.5, with the name taken from the file name
            // without its extension, e.g. "foo.gtd" becomes "foo".
            var data = new RecTrackData(1.435, 1.5, Path.GetFileNameWithoutExtension(filename));
            data.Add(new RecTrackDataRow("a", string.Empty, a.X, a.Y, a.Z, data.ReferenceGauge, 0, 0, Side.Left, Side.Right));
            // The second row's chainage is the straight 3D distance from a to b; for foo, (1,2,3)
            // to (787,22,5) gives about 786.26.
            double distance = a.Distance(b);
            data.Add(new RecTrackDataRow("b", string.Empty, b.X, b.Y, b.Z, data.ReferenceGauge, 0, distance, Side.Left, Side.Right));
            return new CalibrationGtdTrackViewModel(filename, data);
        }

        #endregion Constructors
    }
}
