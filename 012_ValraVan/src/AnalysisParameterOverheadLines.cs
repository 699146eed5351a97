/*
 * Holds named overhead-line sets made only of a name and a description, plus a list type for them.
 * The list's Clone copies each set, and GetByName returns the first set whose name matches
 * ignoring case, or null.
 */
using System;

namespace ValraVan
{
    [Serializable]
    public class AnalysisParameterOverheadLines
    {
        public string Name = "Standard";
        public string Description = "";

        public AnalysisParameterOverheadLines()
        {
        }

        public AnalysisParameterOverheadLines(string name) => Name = name;

        public AnalysisParameterOverheadLines Clone()
        {
            return new AnalysisParameterOverheadLines
            {
                Name = Name,
                Description = Description
            };
        }

        /// <summary>
        /// Both fields ignore case, so two sets that differ only in letter case are equal.
        /// </summary>
        public bool IsEqual(AnalysisParameterOverheadLines a)
        {
            if (string.Compare(a.Name, Name, true) != 0) return false;
            if (string.Compare(a.Description, Description, true) != 0) return false;
            return true;
        }
    }

    [Serializable]
    public class AnalysisParameterOverheadLinesList : System.Collections.Generic.List<AnalysisParameterOverheadLines>
    {
        public AnalysisParameterOverheadLinesList()
        {
        }

        public AnalysisParameterOverheadLinesList Clone()
        {
            var apfl = new AnalysisParameterOverheadLinesList();
            foreach (var apf in this)
                apfl.Add(apf.Clone());
            return apfl;
        }

        /// <summary>
        /// When two sets share a name up to case, only the first one in the list is ever returned.
        /// </summary>
        public AnalysisParameterOverheadLines GetByName(string name)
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
