/*
 * Keeps the list of PDF colour sets. Clone builds a new list that holds a Clone of each item, so
 * edits to the copy leave the original's items alone. GetByName returns the first item whose Name
 * matches ignoring case, or null.
 */
using System;
using System.Collections.Generic;

namespace ValraVan
{
    [System.Serializable]
    public class AnalysisParameterPdfList : List<AnalysisParameterPdf>
    {
        public AnalysisParameterPdfList() : base()
        {
        }
        
        public AnalysisParameterPdfList Clone()
        {
            AnalysisParameterPdfList ret = new AnalysisParameterPdfList();
            foreach (AnalysisParameterPdf item in this)
            {
                ret.Add(item.Clone());
            }
            return ret;
        }

        public AnalysisParameterPdf GetByName(string name)
        {
            foreach (AnalysisParameterPdf item in this)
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
