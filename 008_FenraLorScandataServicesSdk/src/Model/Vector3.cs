/*
 * An immutable three-component vector. Its values are set only through the constructor, unlike the
 * settable StationVector3 record.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public class Vector3
    {
        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
        
        public double X { get;}

        public double Y { get; }

        public double Z { get; }
    }
}
