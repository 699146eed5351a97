/*
 * A list of filter sets. Clone copies each element through its own Clone. GetByName returns the
 * first set whose name matches ignoring case, or null when there is no match.
 */
using System;
using System.Collections.Generic;

namespace ValraVan
{
    [Serializable]
    public class AnalysisParameterFilterList : System.Collections.Generic.List<AnalysisParameterFilter>
    {
        public AnalysisParameterFilterList()
        {
        }

        public AnalysisParameterFilterList Clone()
        {
            var apfl = new AnalysisParameterFilterList();
            foreach (var apf in this)
                apfl.Add(apf.Clone());
            return apfl;
        }

        public AnalysisParameterFilter GetByName(string name)
        {
            foreach (var apf in this)
            {
                if (string.Compare(apf.Name, name, true) == 0)
                    return apf;
            }
            return null;
        }
    }
}
