/*
 * Licence module ids of the custom and novel clearance solutions, by the file types they unlock:
 * .norravia (207), .sbb (208), .cis (209) and .nouvlr / radius-based CSV (211). The same ids are
 * checked by number in AnalysisParameterDxf and named in AppArmor.NameOf.
 */
namespace ValraVan.License
{
    using System;

    public static class ModuleID
    {
        public const UInt32 Clearance2012 = 207;
        public const UInt32 Clearance2018Switch = 208;
        public const UInt32 Clearance2018Customwagon = 209;
        public const UInt32 Clearance2019NovelTrackCoordinateBasedClearance = 211;
    }
}
