/*
 * Defines the vector geometry types and the interfaces through which callers read and write vector
 * layers without handling native pointers. A layer hands out each vector as IVectorBase, and
 * callers cast it to IVectorPoint or IVectorPolygon according to LayerType to reach the extra
 * accessors.
 */
using System.Collections.Generic;

namespace Brimeto.eCognition.Engine
{
#region Vector
    /// <summary>
    /// The 3D values are the 2D ones plus four, with 4 unused.
    /// </summary>
    public enum VectorType
    {
        Point2D = 1,
        Line2D = 2,
        Polygon2D = 3,
        Point3D = 5,
        Line3D = 6,
        Polygon3D = 7
    }

    public interface IVectorBase
    {
        string GetAttributeText(int idx);
        double GetAttributeDouble(int idx);
        ECogPoint[] GetPoints();
    }

    public interface IVectorPoint : IVectorBase
    {
        ECogPoint GetPoint();
    }

    public interface IVectorLine : IVectorBase
    {
    }

    public interface IVectorPolygon : IVectorBase
    {
        List<ECogPoint[]> GetHoles();
    }

    public interface IVectorLayer
    {
        string LayerName { get; }
        VectorType LayerType { get; }
        bool Is3DType { get; }
        int GetAttributeCount();
        string GetAttributeName(int idx);
        AttributeType GetAttributeType(int idx);
        int GetVectorCount();
        IVectorBase GetVector(int idx);
        void AddAttributeDefinition(string attrName, AttributeType attrType);
        void AddVector(ECogPoint[] points, List<ECogPoint[]> holes, DblOrStrAttrVal[] attributeValues);
    }
#endregion
}
