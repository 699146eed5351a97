/*
 * A list of export sets. Clone copies each element through its own Clone. GetByName returns the
 * first set whose name matches ignoring case, or null when none does.
 */
using System;
using System.Collections.Generic;

namespace ValraVan
{
    [Serializable]
    public class AnalysisParameterDxfList : System.Collections.Generic.List<AnalysisParameterDxf>
    {
        public AnalysisParameterDxfList()
        {
        }

        public AnalysisParameterDxfList Clone()
        {
            var apfl = new AnalysisParameterDxfList();
            foreach (var apf in this)
                apfl.Add(apf.Clone());
            return apfl;
        }

        public AnalysisParameterDxf GetByName(string name)
        {
            foreach (var apd in this)
            {
                if (string.Compare(apd.Name, name, true) == 0)
                    return apd;
            }
            return null;
        }
    }
}
