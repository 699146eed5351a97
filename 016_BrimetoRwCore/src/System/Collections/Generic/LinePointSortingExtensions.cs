/*
 * Orders points, or any items that map to a Point3D, so that they run along a line. The generic
 * Sort works on a copy of the input and runs the simple pass, the advanced pass or both, chosen by
 * the mode flags. When both run, the advanced pass starts from the simple pass's result, or from
 * the unsorted copy if the simple pass returned null. The simple pass checks that the first and
 * last items are the line's extremes and orders items by projected distance between them. The
 * advanced pass builds a chain by repeatedly taking the point nearest its tail. Both passes key
 * items by their converted point, so two items that convert to equal points make ToDictionary
 * throw.
 */
using System;
using Brimeto.Rw.Core.VectorMath;
using System.Linq;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace System.Collections.Generic
{
    public static class LinePointSortingExtensions
    {
        /// <summary>
        /// The values are bit flags: Auto sets both bits, so Sort runs the simple pass and then the
        /// advanced pass.
        /// </summary>
        [Flags]
        public enum LinePointSortMode
        {
            LinePointSortModeSimple  = 1,
            LinePointSortModeAdvanced = 2,
            LinePointSortModeAuto = LinePointSortModeSimple | LinePointSortModeAdvanced
        }

        /// <summary>
        /// Extension method which sorts the entries to lie on a line
        /// </summary>
        /// <param name="list"></param>
        /// <param name="sortMode"></param>
        /// <returns></returns>
        public static List<Point2D> Sort(this List<Point2D> list, LinePointSortMode sortMode)
        {
            // Z is set to 0.0 so that 2D points can go through the generic sort.
            return list.Sort<Point2D>(x => new Point3D(x.X, x.Y, 0.0), sortMode);
        }

        public static List<Point3D> Sort(this List<Point3D> list, LinePointSortMode sortMode)
        {
            return list.Sort<Point3D>(x => x, sortMode);
        }

        /// <summary>
        /// Extension method to Points to sorton a line.
        /// 
        /// This assumes that the points are close to in a line already
        /// and the first and last points are the extremes of that line.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="convert"></param>
        /// <param name="sortMode"></param>
        public static List<T> Sort<T>(this List<T> list, Func<T, Point3D> convert, LinePointSortMode sortMode)
        {
            // Stays false when no selected pass returns a list, for example when the mode has
            // neither bit set, so Sort returns null.
            bool sorted = false;
            // Sort only works on this copy, so the caller's list keeps its order.
            List<T> workList = list.ToList();

            // With Auto, a successful simple pass is still passed on to the advanced pass below,
            // which can reorder it.
            if((sortMode & LinePointSortMode.LinePointSortModeSimple) == LinePointSortMode.LinePointSortModeSimple)
            {
                List<T> sortedlist = _SortSimple<T>(workList, convert);

                if (null != sortedlist)
                {
                    workList = sortedlist;
                    sorted = true;
                }
            }

            if ((sortMode & LinePointSortMode.LinePointSortModeAdvanced) == LinePointSortMode.LinePointSortModeAdvanced)
            {
                List<T> sortedlist = _SortAdvanced<T>(workList, convert);

                if (null != sortedlist)
                {
                    workList = sortedlist;
                    sorted = true;
                }
            }

            // Callers must expect null here, not an empty list; an empty input comes back as an
            // empty copy, because both passes return lists of fewer than three items unchanged.
            if (!sorted)
            {
                return null;
            }

            return workList;
        }

        /// <summary>
        /// Returns null when the points fail the line test. For example, if the Distance2D values
        /// from the first point are 0, 5 and 3, the middle item is the farthest but not the last,
        /// so the method returns null. It also returns null when the farthest point equals the
        /// start, or when any item has a negative ProjectedDistance on the line from start to end.
        /// </summary>
        private static List<T> _SortSimple<T>(List<T> list, Func<T, Point3D> convert)
        {
            // Only effects lists with at least three points...
            if (list.Count < 3)
                return list; // cannot even be a line without three.

            // Copy into dictionary structure...
            Dictionary<Point3D, T> data = list.ToDictionary<T, Point3D>(convert);

            // Cannot sort when undefined is within the points...
            if (data.Keys.Any(a => a.IsUndefined))
            {
                throw new ArgumentException("Undefined points!");
            }

            // The start point is the first point of the first entry in data...
            KeyValuePair<Point3D, T> startPoint = data.First();

            // The end point is the last entry after sorting by distance from the start point...
            KeyValuePair<Point3D, T> endPointKvp = data.OrderBy(kvp => startPoint.Key.Distance2D(kvp.Key)).Last();

            // Get the last entry in the dictionary
            KeyValuePair<Point3D, T> lastKvp = data.Last();

            // If the far end of the line isn't the last point or the distance is 0 can't be a line...
            if (endPointKvp.Key != lastKvp.Key || startPoint.Key == endPointKvp.Key)
            {
                // Test failed – not in a line...
                return null;
            }

            // Create a line based on start and end point...
            Line3D line = new Line3D(startPoint.Key, endPointKvp.Key);

            // Check all the distances and see if any are < 0.0...
            if (data.Select(kvp => line.ProjectedDistance(kvp.Key)).Count(d => d < 0.0) > 0)
            {
                // Test failed – not in a line...
                return null;
            }

            // Sort by distance along the line and return..
            return data.Select(kvp => new KeyValuePair<double, T>(line.ProjectedDistance(kvp.Key), kvp.Value)).OrderBy(kvp => kvp.Key).Select(kvp => kvp.Value).ToList();
        }

        /// <summary>
        /// Never returns null, so when it is selected Sort always produces a list. Each step picks
        /// the remaining point nearest the chain's tail. That point goes on the front if it is
        /// closer to the head than to the tail, and on the back otherwise. Because of this, the
        /// original first item can end up inside the chain instead of at its start.
        /// </summary>
        private static List<T> _SortAdvanced<T>(List<T> list, Func<T, Point3D> convert)
        {
            // Only effects lists with at least three points...
            if (list.Count < 3)
                return list; // cannot even be a line without three.

            // Copy into dictionary structure...
            Dictionary<Point3D, T> data = list.ToDictionary<T, Point3D>(convert);

            // Cannot sort when undefined is within the points...
            if (data.Keys.Any(a => a.IsUndefined))
            {
                throw new ArgumentException("Undefined points!");
            }

            // (Doubly) linked list to build sorted list in...
            LinkedList<KeyValuePair<Point3D, T>> ll = new LinkedList<KeyValuePair<Point3D, T>>();

            // Add the first entry as the first link...
            ll.AddFirst(data.First());

            // Copy points into lookup table (to make it easier to test containment)...
            Dictionary<Point3D, T> workList = list.ToDictionary<T, Point3D>(convert);

            // Get rid of the first (to prevent OrderBy from returning it)...
            workList.Remove(data.First().Key);

            // While there are still more points... 
            while (workList.Count > 0)
            {
                // Sort the list by distance from the last link in the list..
                KeyValuePair<Point3D, T> nearest = workList.OrderBy(kvp => ll.Last().Key.Distance2D(kvp.Key)).First();

                // if closer to the first link on the list add to front...
                if (nearest.Key.Distance2D(ll.First().Key) < nearest.Key.Distance2D(ll.Last().Key))
                {
                    // Adding at the head lets the chain grow backwards past the original first
                    // item.
                    ll.AddFirst(nearest);
                }
                else // otherwie to the back...
                {
                    ll.AddLast(nearest);
                }

                // Remove the match from the worklist...
                workList.Remove(nearest.Key);
            }

            // If the original first point ended up second to last, reverse the list.
            if (ll.Select((item, id) => new { item, id }).First(p => p.item.Key == data.First().Key).id > 0)
            {
                // For example, with 5 items and the original first one at index 3, 5 - 3 = 2, so
                // the list is reversed and that item moves to index 1.
                if (ll.Count - ll.Select((item, id) => new { item, id }).First(p => p.item.Key == data.First().Key).id == 2)
                {
                    return ll.Reverse().Select(kvp => kvp.Value).ToList();
                }
            }

            // Return the sorted list...
            return ll.Select(kvp => kvp.Value).ToList();
        }

    }
}
