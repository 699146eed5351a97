/*
 * Marshalling struct holding X, Y and Z as doubles, in that field order.
 */
namespace Brimeto.Sde.Marshal
{
    internal struct SdeXyz
    {
        internal double X;
        internal double Y;
        internal double Z;

        internal SdeXyz(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
