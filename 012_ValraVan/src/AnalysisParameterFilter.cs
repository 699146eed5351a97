/*
 * One named point-cloud filter set of numeric thresholds and scanner values. Clone copies every
 * field, and IsEqual compares every field.
 */
using SiReferences;
using System;

namespace ValraVan
{
    [Serializable]
    public class AnalysisParameterFilter
    {
        public string Name = "Standard";
        public string Description = "";

        public double DiluteGridSize = .001;
        public double DiluteMaxDist = 20.0;
        /// <summary>
        /// Stored in radians: 0.2 degrees is about 0.00349 rad.
        /// </summary>
        public double AngleRange = SiAngle.RadFromDeg(0.2);
        public double MaxDistFirst = 0.3;
        public double Dummy = 0.0;
        public double MaxDistStraight = 0.005;
        public double ScannerDq = 0.75;
        public double ScannerDh = 0.78;

        public AnalysisParameterFilter()
        {
        }

        public AnalysisParameterFilter(string name) => Name = name;

        /// <summary>
        /// All fields are numbers or strings, so this member-wise copy shares nothing mutable with
        /// the original.
        /// </summary>
        public AnalysisParameterFilter Clone()
        {
            return new AnalysisParameterFilter
            {
                Name = Name,
                Description = Description,
                DiluteGridSize = DiluteGridSize,
                DiluteMaxDist = DiluteMaxDist,
                AngleRange = AngleRange,
                MaxDistFirst = MaxDistFirst,
                Dummy = Dummy,
                MaxDistStraight = MaxDistStraight,
                ScannerDq = ScannerDq,
                ScannerDh = ScannerDh
            };
        }

        /// <summary>
        /// Name and Description ignore case, so "Standard" equals "standard"; every number, Dummy
        /// included, must match exactly.
        /// </summary>
        public bool IsEqual(AnalysisParameterFilter a)
        {
            if (string.Compare(a.Name, Name, true) != 0) return false;
            if (string.Compare(a.Description, Description, true) != 0) return false;
            if (a.DiluteGridSize != DiluteGridSize) return false;
            if (a.DiluteMaxDist != DiluteMaxDist) return false;
            if (a.AngleRange != AngleRange) return false;
            if (a.MaxDistFirst != MaxDistFirst) return false;
            if (a.Dummy != Dummy) return false;
            if (a.MaxDistStraight != MaxDistStraight) return false;
            if (a.ScannerDq != ScannerDq) return false;
            if (a.ScannerDh != ScannerDh) return false;
            return true;
        }
    }
}
