/*
 * Keeps the list of clearance-report parameter sets. Clone fills a new list with a Clone of each
 * item, and that Clone also normalizes each item's fields. GetByName returns the first item whose
 * Name matches ignoring case, or null; a null name matches an item whose Name is null.
 */
using System.Collections.Generic;

namespace ValraVan
{
    [System.Serializable]
    public class AnalysisParameterWinlueList : List<AnalysisParameterWinlue>
    {
        public AnalysisParameterWinlueList() : base()
        {
        }        
        public AnalysisParameterWinlueList Clone()
        {
            AnalysisParameterWinlueList ret = new AnalysisParameterWinlueList();
            foreach (AnalysisParameterWinlue item in this)
            {
                ret.Add(item.Clone());
            }
            return ret;
        }

        public AnalysisParameterWinlue GetByName(string name)
        {
            foreach (AnalysisParameterWinlue item in this)
            {
                if (string.Compare(item.Name, name, true) == 0)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
