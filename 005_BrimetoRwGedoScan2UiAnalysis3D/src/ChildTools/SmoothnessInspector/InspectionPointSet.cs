/*
 * Keeps reference points and their measurement view models together in read-only fields. Both
 * arrays are stored exactly as passed, with no check on length or null.
 */
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.SmoothnessInspector
{
    public class InspectionPointSet
    {
        public readonly Point3D[] ReferencePoints;
        public readonly MeasurementViewModel[] Measurements;

        public InspectionPointSet(Point3D[] referencePoints, MeasurementViewModel[] measurements)
        {
            ReferencePoints = referencePoints;
            Measurements = measurements;
        }
    }
}
