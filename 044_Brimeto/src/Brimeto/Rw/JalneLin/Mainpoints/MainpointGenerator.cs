/*
 * Collects the key points of an alignment into one list of MainpointElement. A
 * BSplineTrackAlignment takes its points straight from the track metadata. Each point's local
 * chainage and its track type and class enums are converted. Any other alignment has its
 * horizontal, vertical and cant point lists read, filtered, merged and sorted, and repeats of the
 * same type within 0.001 of chainage are removed. The horizontal pass changes the typ of the
 * CTrasse point list entries before they are wrapped. To do so it looks at the height elements of
 * the chainage or the axis.
 */
using System;
using System.Collections.Generic;
using ASTCalc;
using SurvComCE.Berechnung;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.JalneLin.Alignments;
using Brimeto.Rw.JalneLin.Comparer;
using Brimeto.Rw.JalneLin.Common;
using Brimeto.Rw.JalneLin.Interfaces;

namespace Brimeto.Rw.JalneLin.Mainpoints
{
    /// <summary>
    /// Generates the mainpoints to the axis
    /// </summary>
    static class MainpointGenerator
    {
        /// <summary>
        /// Dispatches on the concrete alignment type: only BSplineTrackAlignment takes the metadata
        /// path, and every other alignment goes through the CTrasse main point lists.
        /// </summary>
        internal static List<MainpointElement> GetAlignmentMainPointList(IAlignment alignment)
        {
            BSplineTrackAlignment bSplineTrackAlignment = alignment as BSplineTrackAlignment;
            if (bSplineTrackAlignment==null)
            {
                return GetDefaultAlignmentMainpoints(alignment);
            }
            return GetBSplineTrackMainpoints(bSplineTrackAlignment);            
        }

        /// <summary>
        /// Builds the list in three passes (horizontal, vertical, cant), then sorts and
        /// deduplicates it. Only horizontal points are retyped; vertical and cant points are
        /// filtered but keep their typ.
        /// </summary>
        static List<MainpointElement> GetDefaultAlignmentMainpoints(IAlignment alignment)
        {
            List<MainpointElement> unsorted = new List<MainpointElement>();

            //Horizontal
            MainPointList list = alignment.GetMainPoints(ASTCalc.CGedoCalc.ALIGNMENT_TYPE.HORZ);
            // Folds both gradient start and gradient end into HMP_NEIGUNGSWEch, so the following
            // steps only have one kind to look for. Points with an undefined station are marked
            // HMP_NONE so they are not wrapped later.
            foreach (CTrasse.ELEMENT_HPTPKT point in list)
            {
                if (point.typ == CTrasse.HAUPTPKTBEZ.HMP_GRADIENT_END || point.typ == CTrasse.HAUPTPKTBEZ.HMP_GRADIENT_START)
                {
                    point.typ = CTrasse.HAUPTPKTBEZ.HMP_NEIGUNGSWEch;
                }
                // Double.Equals treats NaN as equal to NaN, so this detects a missing station,
                // whereas comparing with == against NaN would always be false.
                if (point.station.Equals(Double.NaN))
                {
                    point.typ = CTrasse.HAUPTPKTBEZ.HMP_NONE;
                }
            }

            // Shorten tangent length for points typ: NW, GA+GB
            for (int i = 0; i < list.Count - 2; i++)
            {
                // Looks for consecutive HMP_BEGIN_OF_CURVE, HMP_NEIGUNGSWEch and HMP_END_OF_CURVE
                // entries, each less than 0.001 from its neighbour. The loop bound keeps i + 2 in
                // range and runs no iterations for fewer than three points. E.g. stations
                // 100.0000, 100.0006 and 100.0012 match because each step is 0.0006, even though
                // the outer two are 0.0012 apart.
                if (list[i].typ == CTrasse.HAUPTPKTBEZ.HMP_BEGIN_OF_CURVE &&
                    list[i + 1].typ == CTrasse.HAUPTPKTBEZ.HMP_NEIGUNGSWEch &&
                    Math.Abs(list[i + 1].station - list[i].station) < 0.001 &&
                    list[i + 2].typ == CTrasse.HAUPTPKTBEZ.HMP_END_OF_CURVE &&
                    Math.Abs(list[i + 2].station - list[i + 1].station) < 0.001)
                {
                    // The triple collapses to one HMP_GRADIENT_START at the first station; the
                    // other two become HMP_NONE and are not added below.
                    list[i].typ = CTrasse.HAUPTPKTBEZ.HMP_GRADIENT_START;
                    list[i + 1].typ = CTrasse.HAUPTPKTBEZ.HMP_NONE;
                    list[i + 2].typ = CTrasse.HAUPTPKTBEZ.HMP_NONE;
                }
            }

            // Shorten tangent length for points typ: SW, UA, UUM
            CTrasse cTrasse;
            // Takes the vertical elements from the chainage or the axis, as VertAlignRef2Chainage
            // selects. If the chosen object is null the whole retyping step is skipped.
            if (alignment.VertAlignRef2Chainage)
            {
                cTrasse = alignment.Chainage;
            }
            else
            {
                cTrasse = alignment.Axis;
            }
            if (null != cTrasse)
            {
                foreach (CTrasse.ELEMENT_HOEHE point in cTrasse.H)
                {
                    if (DoubleValue.IsEqual(point.radius, 0))
                    {
                        // For a height element whose radius DoubleValue.IsEqual finds equal to
                        // zero, this finds the first horizontal point within 0.001 of its station.
                        // pos stays -1 when there is none.
                        int pos = -1;
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (Math.Abs(point.station - list[i].station) < 0.001)
                            {
                                pos = i;
                                break;
                            }
                        }

                        // Only that first match is examined. If it is HMP_NEIGUNGSWEch it becomes
                        // HMP_GRADIENT_START; otherwise nothing changes, even if a later point at
                        // the same station has that type.
                        if (pos >= 0 && list[pos].typ == CTrasse.HAUPTPKTBEZ.HMP_NEIGUNGSWEch)
                        {
                            list[pos].typ = CTrasse.HAUPTPKTBEZ.HMP_GRADIENT_START;
                        }
                    }
                }
            }


            // Wraps the horizontal points that survived with the HORZ class. HMP_NONE entries from
            // the NaN check and the triple collapse are left out here.
            foreach(CTrasse.ELEMENT_HPTPKT point in list)
            {
                if (point.typ != CTrasse.HAUPTPKTBEZ.HMP_NONE)
                {
                    unsorted.Add(new MainpointElement(point, CGedoCalc.ALIGNMENT_TYPE.HORZ));
                }
            }

            //Vertical
            list = alignment.GetMainPoints(ASTCalc.CGedoCalc.ALIGNMENT_TYPE.VERT);
            // Vertical points skip the height tangent start and end markers and any point with a
            // NaN station; all other types pass through unchanged.
            foreach (CTrasse.ELEMENT_HPTPKT point in list)
            {
                if (point.typ != CTrasse.HAUPTPKTBEZ.HMP_HEIGHT_TANGENT_END && point.typ != CTrasse.HAUPTPKTBEZ.HMP_HEIGHT_TANGENT_START)
                {
                    if (!point.station.Equals(Double.NaN))
                    {
                        unsorted.Add(new MainpointElement(point, CGedoCalc.ALIGNMENT_TYPE.VERT));
                    }
                }
            }

            //Cant
            list = alignment.GetMainPoints(ASTCalc.CGedoCalc.ALIGNMENT_TYPE.CANT);
            // Cant points follow the same rule, using the offset tangent markers instead.
            foreach (CTrasse.ELEMENT_HPTPKT point in list)
            {
                if (point.typ != CTrasse.HAUPTPKTBEZ.HMP_OFFSET_TANGENT_END && point.typ != CTrasse.HAUPTPKTBEZ.HMP_OFFSET_TANGENT_START)
                {
                    if (!point.station.Equals(Double.NaN))
                    {
                        unsorted.Add(new MainpointElement(point, CGedoCalc.ALIGNMENT_TYPE.CANT));
                    }
                }
            }

            // The result comes back in MainpointChainageComparer order. The duplicate pass then
            // compares each element with every later one, not only its neighbour.
            unsorted.Sort(new MainpointChainageComparer());
            for (int i = 0; i < unsorted.Count - 1; i++)
            {
                for (int j = i + 1; j < unsorted.Count; j++)
                {
                    // Two elements are duplicates when their Chainage differs by less than 0.001
                    // and their MainpointType matches, whatever list they came from. The later one
                    // in sorted order is marked NONE. E.g. two BA elements, one horizontal at
                    // 250.0000 and one vertical at 250.0005, leave only one.
                    if (Math.Abs(unsorted[j].Chainage - unsorted[i].Chainage) < 0.001 && unsorted[j].MainpointType == unsorted[i].MainpointType)
                    {
                        unsorted[j].MainpointType = MainpointType.NONE;
                    }
                }
            }

            // Drops every element whose MainpointType is NONE, whether the duplicate pass marked
            // it or it was already NONE when built.
            unsorted.RemoveAll(delegate(MainpointElement item) { return (item.MainpointType == MainpointType.NONE); });

            foreach (MainpointElement element in unsorted)
            {
                // GRADENDE is renamed NWoA only after deduplication, so a GRADENDE and an NWoA at
                // the same chainage are both kept.
                if (element.MainpointType == MainpointType.GRADENDE)
                {
                    element.MainpointType = MainpointType.NWoA;
                }
            }

           return unsorted;
        }

        /// <summary>
        /// Reads the track metadata main points directly. Unlike the default path, the result is
        /// neither sorted nor deduplicated and keeps the order of metadata.MainPoints.
        /// </summary>
        static List<MainpointElement> GetBSplineTrackMainpoints(BSplineTrackAlignment alignment)
        {
            // LocalBeginStation and LocalEndStation of this track bound which metadata points are
            // taken.
            var track = alignment.Track;            
            var metadata = track.Metadata;
            var unsorted = new List<MainpointElement>();

            foreach (TrackMainPoint mainPoint in metadata.MainPoints)
            {
                var localChainage = mainPoint.LocalChainage;

                // ignore mainpoint if it is not defined for track in track component
                if (localChainage < track.LocalBeginStation || localChainage > track.LocalEndStation)
                {
                    continue;
                }

                // The range test above is inclusive, so a point exactly at either end station is
                // kept. If converting the chainage, type or class throws, only that point is left
                // out and the loop goes on. For example, a class other than Horizontal, Vertical
                // or Cant throws in Convert and that point is skipped.
                try
                {
                    var internalChainage = track.ConvertLocalToInternalStation(localChainage);

                    // convert track mainpoints typ to mainpoint type for superelevation displays
                    var typ = Convert(mainPoint.Type);

                    // no transition/regular curve for cant needed, but for vertical alignment for minradius calc
                    var mpClass = Convert(mainPoint.Class);

                    // Each element carries both the converted internal chainage and the local
                    // chainage it was defined at.
                    var mpe = new MainpointElement(internalChainage, localChainage, typ, mpClass);


                    unsorted.Add(mpe);

                }
                catch (Exception ex)
                {
                }
            }

            return unsorted;
        }

        /// <summary>
        /// Maps each TrackMainPointType to the MainpointType of the same name. A value not listed
        /// falls to the default, which casts its underlying number, so it maps by value rather than
        /// by name.
        /// </summary>
        static MainpointType Convert(TrackMainPointType type)
        {
            switch (type)
            {
                case TrackMainPointType.UNBEKANNT:
                    return MainpointType.UNBEKANNT;
                case TrackMainPointType.UEENDE:
                    return MainpointType.UEENDE;
                case TrackMainPointType.UEBEGINN:
                    return MainpointType.UEBEGINN;
                case TrackMainPointType.GRADENDE:
                    return MainpointType.GRADENDE;
                case TrackMainPointType.GRADBEGINN:
                    return MainpointType.GRADBEGINN;
                case TrackMainPointType.ACHSENDE:
                    return MainpointType.ACHSENDE;
                case TrackMainPointType.ACHSBEGINN:
                    return MainpointType.ACHSBEGINN;
                case TrackMainPointType.NONE:
                    return MainpointType.NONE;
                case TrackMainPointType.BA:
                    return MainpointType.BA;
                case TrackMainPointType.BE:
                    return MainpointType.BE;
                case TrackMainPointType.UA:
                    return MainpointType.UA;
                case TrackMainPointType.UE:
                    return MainpointType.UE;
                case TrackMainPointType.UAB:
                    return MainpointType.UAB;
                case TrackMainPointType.UEB:
                    return MainpointType.UEB;
                case TrackMainPointType.RP:
                    return MainpointType.RP;
                case TrackMainPointType.KS:
                    return MainpointType.KS;
                case TrackMainPointType.UAS:
                    return MainpointType.UAS;
                case TrackMainPointType.UES:
                    return MainpointType.UES;
                case TrackMainPointType.UAC:
                    return MainpointType.UAC;
                case TrackMainPointType.UEC:
                    return MainpointType.UEC;
                case TrackMainPointType.BW:
                    return MainpointType.BW;
                case TrackMainPointType.AA:
                    return MainpointType.AA;
                case TrackMainPointType.AE:
                    return MainpointType.AE;
                case TrackMainPointType.NW:
                    return MainpointType.NW;
                case TrackMainPointType.RA:
                    return MainpointType.RA;
                case TrackMainPointType.RE:
                    return MainpointType.RE;
                case TrackMainPointType.RAB:
                    return MainpointType.RAB;
                case TrackMainPointType.REB:
                    return MainpointType.REB;
                case TrackMainPointType.UAss:
                    return MainpointType.UAss;
                case TrackMainPointType.UEss:
                    return MainpointType.UEss;
                case TrackMainPointType.RAss:
                    return MainpointType.RAss;
                case TrackMainPointType.REss:
                    return MainpointType.REss;
                case TrackMainPointType.UAs:
                    return MainpointType.UAs;
                case TrackMainPointType.UEs:
                    return MainpointType.UEs;
                case TrackMainPointType.RAs:
                    return MainpointType.RAs;
                case TrackMainPointType.REs:
                    return MainpointType.REs;
                case TrackMainPointType.UAwb:
                    return MainpointType.UAwb;
                case TrackMainPointType.UEwb:
                    return MainpointType.UEwb;
                case TrackMainPointType.RAwb:
                    return MainpointType.RAwb;
                case TrackMainPointType.REwb:
                    return MainpointType.REwb;
                case TrackMainPointType.UAbs:
                    return MainpointType.UAbs;
                case TrackMainPointType.UEbs:
                    return MainpointType.UEbs;
                case TrackMainPointType.RAbs:
                    return MainpointType.RAbs;
                case TrackMainPointType.REbs:
                    return MainpointType.REbs;
                case TrackMainPointType.RAsins:
                    return MainpointType.RAsins;
                case TrackMainPointType.REsins:
                    return MainpointType.REsins;
                case TrackMainPointType.RAcoss:
                    return MainpointType.RAcoss;
                case TrackMainPointType.REcoss:
                    return MainpointType.REcoss;
                case TrackMainPointType.NWoA:
                    return MainpointType.NWoA;
                case TrackMainPointType.BasisW:
                    return MainpointType.BasisW; 
                case TrackMainPointType.Schere:
                    return MainpointType.Schere;
                case TrackMainPointType.UAcp:
                    return MainpointType.UAcp; 
                case TrackMainPointType.UEcp:
                    return MainpointType.UEcp; 
                case TrackMainPointType.UAwc:
                    return MainpointType.UAwc;
                case TrackMainPointType.UEwc:
                    return MainpointType.UEwc;
                default:
                    return (MainpointType)type;
            }
        }

        /// <summary>
        /// Maps the three known classes one to one; any other value throws
        /// ArgumentOutOfRangeException, which GetBSplineTrackMainpoints catches to skip the point.
        /// </summary>
        static MainpointClass Convert(TrackMainPointClass mpClass)
        {
            switch (mpClass)
            {
                case TrackMainPointClass.Horizontal:
                    return MainpointClass.Horizontal;
                case TrackMainPointClass.Vertical:
                    return MainpointClass.Vertical;
                case TrackMainPointClass.Cant:
                    return MainpointClass.Cant;
                default:
                    throw new ArgumentOutOfRangeException("mpClass");
            }
        }                
    }
}
