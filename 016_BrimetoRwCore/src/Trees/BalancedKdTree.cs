/*
 * Stores points with a fixed number of dimensions, each carrying a value, and finds the stored
 * value closest to a query point by Euclidean distance. The constructor recursively splits the
 * data at the median of its widest dimension until a node holds no more than the bucket capacity,
 * and every node keeps the tight bounding box of its own points. NearestNeighbor descends to the
 * leaf on the query's side and queues the skipped siblings in a MinHeap keyed by squared distance
 * to their boxes. It keeps taking entries while they could still hold a closer point. Counting,
 * traversal and ToString only read the finished tree, which never changes after construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.Collections;

namespace Brimeto.Rw.Core.Trees{
  /// <summary>
  /// Creates a kd-tree which takes the number of dimensions into account. (eg. x,y z). Normally a kd-tree implemnentation
  /// only allows two dimensions. This class has the advantage that any number of dimensions can be searched. The number
  /// of dimensions is set at construction and is expected to consist of numbers. (ie. no string or binary data)
  /// 
  /// This kd-tree splits data at the middle point. This can cause problems when there are many more values on one side than the other.
  /// There is a risk of performance problems, but this has not been encountered. 
  /// </summary>
  /// <typeparam name="T">The type that is the value of a point</typeparam>
  /// <seealso cref="MinHeap{T}"/>
  public class BalancedKdTree<T>
  {
    /// <summary>
    /// Build a recursive data structure for nearness queries
    /// </summary>
    /// <param name="data">The data point in each dimension (i.e. x,y,z)</param>
    /// <param name="dim">The number of dimensions that the tree expands over</param>
    public BalancedKdTree(NodeData<T>[] data, int dim):this(data, dim, 24)
    {
    }

    /// <summary>
    /// Build a recursive data structure for nearness queries
    /// </summary>
    /// <param name="data">The data point in each dimension (i.e. x,y,z)</param>
    /// <param name="dim">The number of dimensions that the tree expands over</param>
    /// <param name="bucketCapacity">
    /// Maximum number of points to be stored in a leaf node. A smaller capacity will yield a larger
    /// deeper tree, but may offer faster searching. A larger capacity has faster construction build and less memory
    /// </param>
    public BalancedKdTree(NodeData<T>[] data, int dim, int bucketCapacity)
    {
      // Capacities below two are rejected; each leaf holds between one point and this capacity.
      if (bucketCapacity < 2)
      {
        throw new ArgumentException("invalid bucket size, must be greater than one");
      }

      int numPoints = data.Length;
      // An empty list is rejected; splits never produce one, because both halves always get at
      // least one point.
      if (numPoints == 0)
      {
        throw new ArgumentException("Cannot create a tree from an empty point list");
      }

      // The box is the tight min/max of this node's own points, not the region cut out by the
      // parents' splits, so the distance to it is a lower bound for every point inside.
      double[][] bounds = GetMinMaxBounds(data, dim);
      MinBound = bounds[0];
      MaxBound = bounds[1];

      if (numPoints <= bucketCapacity)
      {
        //this node data count fits in the bucket capacity, so a leaf node is appropriate
        _points = new double[numPoints][];
        // Leaves copy the first dim coordinates of each point, so later changes to the caller's
        // arrays do not reach the stored points; a non-null _points is what marks a leaf.
        _value = new T[numPoints];
        for (var i = 0; i < numPoints; i++)
        {
          _points[i] = new double[dim];
          Array.Copy(data[i].Point, _points[i], dim);
          _value[i] = data[i].Value;
        }
      }
      else
      {
        int widestDimension = FindWidestDimension(MinBound, MaxBound, dim);
        _splitDimension = widestDimension;

        // Sorts the given array in place, so the caller's top-level array ends up reordered along
        // this node's axis.
        Array.Sort(data, new Internal.NodeDataByAxisComparer<T>(widestDimension));

        //find the mid point at which to split
        var middle = numPoints / 2;
        var prevMidValue = data[middle - 1].Point[widestDimension];
        var middleValue = data[middle].Point[widestDimension];
        // The split value lies halfway between the two middle values: axis values 1, 2, 3, 7, 9
        // give middle 2, split (2 + 3) / 2 = 2.5, left {1, 2} and right {3, 7, 9}. With repeated
        // values both halves can hold the split value; 2, 2, 2 gives split 2 with one point on the
        // left and two on the right.
        _splitValue = (middleValue + prevMidValue) / 2.0;

        var dataLeft = new NodeData<T>[middle];
        Array.Copy(data, dataLeft, middle);
        // Each half gets a copy of its slice and computes its own bounds. Because middle is at
        // least 1 and less than numPoints, both halves shrink, so the recursion ends even when all
        // points coincide.
        _left = new BalancedKdTree<T>(dataLeft, dim, bucketCapacity);

        var rightLength = numPoints - middle;
        var dataRight = new NodeData<T>[rightLength];
        Array.Copy(data, middle, dataRight, 0, rightLength);
        _right = new BalancedKdTree<T>(dataRight, dim, bucketCapacity);
      }
    }

    /// <summary>
    /// Total number of data points in Tree
    /// </summary>
    public int CountData()
    {
      if (IsLeaf())
      {
        return _points.Length;
      }
      else
      {
        // Inner nodes hold no points of their own, so the count is the sum over the leaves.
        return _left.CountData() + _right.CountData();
      }
    }

    /// <summary>
    /// total number of nodes in this tree
    /// </summary>
    /// <returns></returns>
    public int CountNodes()
    {
      if (IsLeaf())
      {
        return 1;
      }
      else
      {
        return 1 + _left.CountNodes() + _right.CountNodes();
      }
    }

    /// <summary>
    /// Recurse the tree depth first applying the action to each node
    /// </summary>
    /// <param name="visitorAction"></param>
    public void DepthFirst(Action<BalancedKdTree<T>, int> visitorAction)
    {
      DepthFirst(visitorAction, 0);
    }

    /// <summary>
    /// Recurse the tree depth first applying the action to each node
    /// </summary>
    /// <param name="visitorAction"></param>
    /// <param name="depth"></param>
    public void DepthFirst(Action<BalancedKdTree<T>, int> visitorAction, int depth)
    {
      // Pre-order: the node is visited before its left and then its right subtree, with depth 0 at
      // the root unless another start depth is given.
      visitorAction.Invoke(this, depth);
      _left?.DepthFirst(visitorAction, depth + 1);
      _right?.DepthFirst(visitorAction, depth + 1);
    }

    /// <summary>
    /// Find the point in the tree that is closest to the search point
    /// </summary>
    /// <param name="searchPoint">The point to find the nearest neighbour of</param>
    /// <returns>the nearest neighbour of the search point</returns>
    public T NearestNeighbor(double[] searchPoint)
    {
      // Starts with no candidate; because the constructor never builds an empty tree, at least one
      // leaf is scanned and a value is found unless the distances come out as NaN.
      var closestSquareDistance = double.MaxValue;
      var closestValue = default(T);

      var pq = new MinHeap<BalancedKdTree<T>>();
      // The root enters with key 0. The loop stops once the smallest queued box distance is no
      // longer below the best squared distance, since no queued subtree can then hold a closer
      // point.
      pq.Add(0.0, this);

      while (pq.Count > 0 && pq.MinKey < closestSquareDistance)
      {
        var current = pq.RemoveMin();

        //drill down into closest side of tree until we reach a leaf
        while (!current.IsLeaf())
        {
          BalancedKdTree<T> otherPath;

          // Values up to the split value lie in the left subtree, so the search descends
          // to the right only when the search point is strictly greater than the split value.
          if (searchPoint[current._splitDimension] > current._splitValue)
          {
            otherPath = current._left;
            current = current._right;
          }
          else
          {
            otherPath = current._right;
            current = current._left;
          }

          // The skipped sibling is queued only if its box could contain a point at least as close
          // as the current best. A search point lying on the split plane gets distance 0 to it, so
          // points equal to the split value are still reached on either side.
          var distToOtherRect = SquaredDistanceToRectangle(searchPoint, otherPath.MinBound, otherPath.MaxBound);
          if (distToOtherRect <= closestSquareDistance)
          {
            pq.Add(distToOtherRect, otherPath);
          }
        }

        var points = current._points;
        var len = points.Length;
        for (var i = 0; i < len; i++)
        {
          // The search point needs at least as many coordinates as the stored points, because the
          // distance loop runs over the stored point's length.
          var sqrDist = SquaredDistance(points[i], searchPoint);

          // With <=, a later point at the same distance replaces the earlier one, so among ties
          // the last point scanned wins.
          if (sqrDist <= closestSquareDistance)
          {
            closestSquareDistance = sqrDist;
            closestValue = current._value[i];
          }
        }
      }

      return closestValue;
    }

    public override string ToString()
    {
      // For a root split on axis 0 with two leaf children, the lines are "Split[0]=2.500", "+-Leaf
      // with 2 values" and "+-Leaf with 3 values".
      return string.Join( Environment.NewLine, ToStringRecursive( 0 ).ToArray() );
    }

    private bool IsLeaf()
    {
      return _points != null;
    }

    private IEnumerable<string> ToStringRecursive(int depth)
    {
      string prefix;
      string childPrefix;
      if ( depth <= 0 ) {
        prefix = string.Empty;
        childPrefix = string.Empty;
      } else {
        prefix = "+-";
        // Each level puts its childPrefix in front of every line from its subtrees, so a
        // grandchild line reads "| +-Leaf with ...".
        childPrefix = "| ";
      }

      if ( IsLeaf() ) {
        yield return $"{prefix}Leaf with {_points.Length} values";
      } else {
        yield return string.Format( CultureInfo.InvariantCulture, "{0}Split[{1}]={2:F3}", prefix, _splitDimension, _splitValue );

        if ( _left != null) {
          foreach ( string s in _left.ToStringRecursive( depth + 1 ) ) yield return childPrefix + s;
        }

        if ( _right != null ) {
          foreach ( string s in _right.ToStringRecursive( depth + 1 ) ) yield return childPrefix + s;
        }
      }
    }

    #region private static methods

    /// <summary>
    /// Squared Euclidean distance over a's length; leaving out the square root keeps the same
    /// ordering as the true distance.
    /// </summary>
    private static double SquaredDistance(double[] a, double[] b)
    {
      var diff = 0.0;
      for (var i = 0; i < a.Length; i++)
      {
        var delta = (a[i] - b[i]);
        diff += delta * delta;
      }
      return diff;
    }

    /// <summary>
    /// Return the distance between a point  and rectangle represented by the minimum and maximum vertex. 
    /// Note: This method returns the squared Euclidean distance to skip computing the square root.
    /// </summary>
    /// <param name="point"></param>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <returns></returns>
    private static double SquaredDistanceToRectangle(double[] point, double[] min, double[] max)
    {
      var sqrDist = 0.0;

      // Each axis adds the squared gap to the nearer face only when the point lies outside the box
      // on that axis, so a point inside the box gets 0. Example: point (5, 1) and a box with x
      // 0..2 and y 0..4 give (5 - 2)² = 9.
      for (var i = 0; i < point.Length; i++)
      {
        var v = point[i];
        if (v > max[i])
        {
          var diff = v - max[i];
          sqrDist += diff * diff;
        }
        else if (v < min[i])
        {
          var diff = v - min[i];
          sqrDist += diff * diff;
        }
      }

      return sqrDist;
    }

    /// <summary>
    /// For a given set of points, retunr a range that circumscribes it. 
    /// </summary>
    /// <param name="data"> The n-dimensional points to circumscribe</param>
    /// <param name="n"></param>
    /// <returns> Two arrays of position in n-space. the first array is a minX,minY,minZ... The second array is the max </returns>
    private static double[][] GetMinMaxBounds(NodeData<T>[] data, int n)
    {
      var minBound = new double[n];
      var maxBound = new double[n];
      for (var i = 0; i < n; i++)
      {
        // Starting from the extreme doubles lets the first point set both bounds; double.MinValue
        // is the most negative double, not the smallest positive one.
        minBound[i] = double.MaxValue;
        maxBound[i] = double.MinValue;
      }

      foreach (var node in data)
      {
        var point = node.Point;
        for (var i = 0; i < n; i++)
        {
          if (point[i] < minBound[i])
          {
            minBound[i] = point[i];
          }
          if (point[i] > maxBound[i])
          {
            maxBound[i] = point[i];
          }
        }
      }

      return new[] { minBound, maxBound };
    }

    private static int FindWidestDimension(double[] min, double[] max, int dim)
    {
      // Ties keep the lower dimension index, so spreads 4, 4, 3 pick dimension 0.
      var maxSpread = max[0] - min[0];
      var widestDimension = 0;
      for (var d = 1; d < dim; d++)
      {
        var spread = max[d] - min[d];
        if (spread > maxSpread)
        {
          maxSpread = spread;
          widestDimension = d;
        }
      }
      return widestDimension;
    }

    #endregion

    #region member variables
    /// <summary>
    /// The split fields and children are set only for inner nodes, and _points and _value only for
    /// leaves, where _value[i] belongs to _points[i].
    /// </summary>
    private readonly int _splitDimension;
    private readonly double _splitValue;

    private readonly BalancedKdTree<T> _left;
    private readonly BalancedKdTree<T> _right;

    private readonly double[][] _points;
    private readonly T[] _value;

    /// <summary>
    /// Returns the boundaries of this tree as a shape spanning the given dimensions; for example two points would be [[xMin, yMin],[yMax,yMax]]
    /// </summary>
    public double[] MinBound { get; }

    /// <summary>
    /// Returns the boundaries of this tree as a shape spanning the given dimensions; for example two points would be [[xMin, yMin],[yMax,yMax]]
    /// </summary>
    public double[] MaxBound { get; }
    #endregion
  }

  /// <summary>
  /// Data with a position in n-space for the kd-tree
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class NodeData<T>
  {
    /// <summary>
    /// Keeps the given array by reference; the tree reads it while it is built and copies it into
    /// its leaves.
    /// </summary>
    public NodeData(double[] point, T value)
    {
      Point = point;
      Value = value;
    }

    /// <summary>
    /// An n-dimension poisiton
    /// </summary>
    public double[] Point { get; private set; }

    /// <summary>
    /// The value for this point in the kd-tree
    /// </summary>
    public T Value { get; private set; }
  }
}
