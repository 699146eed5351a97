/*
 * Lists the point numbers of the active analysis's registered points as fix points for the point
 * search; returns null while Analysis or its registered point list is unset.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls.DynamicPointSearchBase;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Point2PointMeasurement
{
    public class DynamicPointSearchViewModel : DynamicPointSearchViewModelBase
    {
        public IAnalysis3D Analysis { get; set; }
        
        protected override List<string> GetFixPoints()
        {
            return Analysis?.RegisteredPointList?.RegisteredPoints.Select(p => p.PointNumber).ToList();
        }
    }
}
