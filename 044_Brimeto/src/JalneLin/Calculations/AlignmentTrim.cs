/*
 * Cuts an alignment's horizontal, vertical and cant element lists down to a chainage range, and
 * keeps the neighbours needed to describe both ends of the range. Each GetTrimmedList overload
 * walks the full list once and pairs every element with its successor; the two stations of that
 * pair form the element's span. The first overlapping element also pulls in one or two
 * predecessors, and elements after the range are appended as well. The horizontal overload then
 * closes the list with synthetic straight elements. The methods are static and keep no state
 * between calls, and the span test relies on stations ascending along the list.
 */
using System;
using System.Collections.Generic;
using ASTCalc;
using JalneLin.Misc;
using SurvComCE.CAlignmStruct;

namespace JalneLin.Calculations {
  public class AlignmentTrim {
    /// <summary>
    /// Dividing a bearing in gon by this gives radians (200 gon equal π), as needed by the Sin and
    /// Cos calls that place the dummy element below.
    /// </summary>
    private const double RHO = 200.0 / Math.PI;

    /// <summary>
    /// Gets a list of horAxis elements that are within the specified chainage range
    /// </summary>
    /// <param name="fullAxElementList"></param>
    /// <param name="startChainage"></param>
    /// <param name="endChainage"></param>
    /// <returns></returns>
    public static List<HorAlignment> GetTrimmedList(List<HorAlignment> fullAxElementList, double startChainage,
      double endChainage) {
      var result = new List<HorAlignment>();
      // The loop stops one short of the end, so the last element is only ever read as a successor;
      // a list with fewer than two elements gives an empty result.
      var maxIndex = fullAxElementList.Count - 1;
      if (maxIndex > 0) {
        var bCurveHit = false;
        // Index in the full list of the last element added; after the loop its successor supplies
        // the station and coordinates for the dummy elements.
        var lastUsed = 0;
        // use the last item as a sentinel; it should be of type SGAS_MP_ACHSENDE
        // in order to make sure, we set 100000 to start radius
        double lastRadius = 100000;
        // tells us when we can start with our enumeration
        var frstHit = true;
        // Turns true once a trailing element or the element before it is a curve; the next element
        // past the range then ends the loop.
        var isaHit = false;
        HorAlignment lastHit = null;
        for (var i = 0; i < maxIndex; i++) {
          var thisAlignElem = fullAxElementList[i];
          var nextAlignElem = fullAxElementList[i + 1];
          // store the behavioural change in progress, so that
          // we can fix the END of the intermediate segment in the
          // tracking view
          if (Math.Abs(thisAlignElem.StartRadius) > 1.0e-6)
            lastRadius = thisAlignElem.StartRadius;
          // An element overlaps when the range starts before its successor's station and ends at
          // or after its own. Example with stations 0, 100, 250 and range 120–130: element 0 fails
          // (120 < 100 is false), element 1 passes (120 < 250 and 130 ≥ 100).
          if (startChainage < nextAlignElem.Station && endChainage >= thisAlignElem.Station) {
            // check if this is the first hit
            if (frstHit) {
              frstHit = false;
              // we need to make sure there is at least one predecessor in order not to violate bounds
              if (i > 0) {
                // The predecessor is always added. When it is a transition or Helmert element and
                // a second predecessor exists, that one is added first, so the result begins ahead
                // of the spiral.
                var prevElement = fullAxElementList[i - 1];
                if (prevElement.Element == AlignmentElement.TRANSITION ||
                    prevElement.Element == AlignmentElement.HELMERT) {
                  // there are at least two of them...
                  if (i > 1) {
                    var prevPrevElement = fullAxElementList[i - 2];
                    if (prevElement.Element == AlignmentElement.TRANSITION ||
                        prevElement.Element == AlignmentElement.HELMERT)
                      result.Add(prevPrevElement);
                  }
                }

                result.Add(prevElement);
              }
            }

            result.Add(thisAlignElem);
            lastHit = thisAlignElem;
            lastUsed = i;
            // remember whether we've hit a curve
            if (!bCurveHit)
              bCurveHit = AlignTools.ElemTypeIsCurve(thisAlignElem.Element);
          } else if (result.Count > 0) {
            // the range is over, so now only add the next singularity
            // if it is a following element
            if (!isaHit && lastHit != null) {
              // hit it only once!
              isaHit = AlignTools.ElemTypeIsCurve(lastHit.Element) || AlignTools.ElemTypeIsCurve(thisAlignElem.Element);
              result.Add(thisAlignElem);
              lastHit = thisAlignElem;
              lastUsed = i;
              if (!bCurveHit)
                // update first curve element hit
                bCurveHit = isaHit;
            } else {
              lastHit = null;
              break;
            }
          }
        }

        // the next dummy
        if (lastUsed + 1 < fullAxElementList.Count && result.Count > 0) {
          var lastHitElem = result[result.Count - 1];
          // peek at the next element that we are 'ignoring'...
          var nextAlignElem = fullAxElementList[lastUsed + 1];
          var sta = nextAlignElem.Station;
          var e = nextAlignElem.East;
          var n = nextAlignElem.North;
          var bRes = lastHitElem.Bearing;
          // the effect should be the radius of the previous curve
          if (!bCurveHit) {
            // With no curve in the result, a 0.01 straight carries radius 100000 with the sign of
            // the last non-zero start radius seen, so -450 gives -100000; if none was seen, the
            // initial 100000 keeps it positive. The coordinates then move 0.01 along the bearing:
            // at 100 gon sin is 1 and cos is 0, so only east grows, by 0.01.
            var ds = 0.01;
            var Radius = 100000 * Math.Sign(lastRadius);
            var dummy1 = new HorAlignment(sta, e, n, bRes, AlignmentElement.STRAIGHT, ds, Radius, Radius);
            result.Add(dummy1);
            var de = ds * Math.Sin(bRes / RHO);
            var dn = ds * Math.Cos(bRes / RHO);
            // update the local coordinates for the second element
            sta += ds;
            e += de;
            n += dn;
          }

          // A zero-length straight with zero radii ends the list at the current position; it is
          // skipped when the last kept element is already SENDE.
          if (lastHitElem.Element != AlignmentElement.SENDE) {
            var dummy2 = new HorAlignment(sta, e, n, bRes, AlignmentElement.STRAIGHT, 0, 0, 0);
            result.Add(dummy2);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Gets a list of vertAxis elements that are within the specified chainage range
    /// </summary>
    /// <param name="fullVaElementList"></param>
    /// <param name="startChainage"></param>
    /// <param name="endChainage"></param>
    /// <returns></returns>
    public static List<VertAlignment> GetTrimmedList(List<VertAlignment> fullVaElementList, double startChainage,
      double endChainage) {
      // Here the last element pairs with itself, so it overlaps only when start < station ≤ end.
      // Every overlapping element is added without breaking out, and only the first hit pulls in
      // its predecessor.
      var elementList = new List<VertAlignment>();
      var count = fullVaElementList.Count;
      var lastUsed = 0;
      var frstHit = true;
      for (var i = 0; i < count; i++) {
        var thisElem = fullVaElementList[i];
        var nextElem = thisElem;
        if (i + 1 < count)
          nextElem = fullVaElementList[i + 1];
        if (startChainage < nextElem.Station && endChainage >= thisElem.Station) {
          // check if this is the first hit
          if (frstHit) {
            frstHit = false;
            // we need to make sure there is at least one predecessor in order not to violate bounds
            if (i > 0) {
              var prevElement = fullVaElementList[i - 1];
              elementList.Add(prevElement);
            }
          }

          elementList.Add(thisElem);
          lastUsed = i;
        }
      }

      // do the next singularity
      if (lastUsed + 1 < count && !frstHit) {
        // Up to two elements after the last overlapping one are appended, whatever their type.
        var nextElem = fullVaElementList[lastUsed + 1];
        elementList.Add(nextElem);
        if (lastUsed + 2 < count) {
          elementList.Add(fullVaElementList[lastUsed + 2]);
        }
      }

      return elementList;
    }

    /// <summary>
    /// Gets a list of cantAxis elements that are within the specified chainage range
    /// </summary>
    /// <param name="fullCaElementList"></param>
    /// <param name="startChainage"></param>
    /// <param name="endChainage"></param>
    /// <returns></returns>
    public static List<CantAlignment> GetTrimmedList(List<CantAlignment> fullCaElementList, double startChainage,
      double endChainage) {
      // Uses the same span test as the vertical overload, with the last element paired with
      // itself. On the first hit the predecessor is added, preceded by the element before it when
      // both are transition or Helmert elements.
      var coElementList = new List<CantAlignment>();
      var isFirstHit = true;
      var count = fullCaElementList.Count;
      var lastUsed = 0;
      for (var i = 0; i < count; i++) {
        var thisElem = fullCaElementList[i];
        var nextElem = thisElem;
        if (i + 1 < count)
          nextElem = fullCaElementList[i + 1];
        if (startChainage < nextElem.Station && endChainage >= thisElem.Station) {
          if (isFirstHit) {
            isFirstHit = false;
            if (i > 0) {
              // add the predecessor to facilitate the start description
              var prevCoElement = fullCaElementList[i - 1];
              if (prevCoElement.Element == AlignmentElement.TRANSITION ||
                  prevCoElement.Element == AlignmentElement.HELMERT) {
                // there are at least two of them...
                if (i > 1) {
                  var prevprevCoElement = fullCaElementList[i - 2];
                  if (prevprevCoElement.Element == AlignmentElement.TRANSITION ||
                      prevprevCoElement.Element == AlignmentElement.HELMERT)
                    coElementList.Add(prevprevCoElement);
                }
              }

              coElementList.Add(prevCoElement);
            }
          }

          coElementList.Add(thisElem);
          lastUsed = i;
        }
      }

      // add the subsequent singularity
      if (lastUsed + 1 < count && !isFirstHit) {
        // Two followers are appended. A third follows only when both of them are transition or
        // Helmert elements, so a run of spirals after the range reaches up to three elements.
        var nextCaElem = fullCaElementList[lastUsed + 1];
        coElementList.Add(nextCaElem);
        if (lastUsed + 2 < count) {
          var nextnextCaElem = fullCaElementList[lastUsed + 2];
          coElementList.Add(nextnextCaElem);
          // try another one, if both elements we are using are singularities
          if (nextCaElem.Element == AlignmentElement.TRANSITION ||
              nextCaElem.Element == AlignmentElement.HELMERT)
            if (nextnextCaElem.Element == AlignmentElement.TRANSITION ||
                nextnextCaElem.Element == AlignmentElement.HELMERT)
              if (lastUsed + 3 < count) {
                var lastCaElem = fullCaElementList[lastUsed + 3];
                coElementList.Add(lastCaElem);
              }
        }
      }

      return coElementList;
    }
  }
}
