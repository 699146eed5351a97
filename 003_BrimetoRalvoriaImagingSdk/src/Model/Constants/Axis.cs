/*
 * Six axis directions: X, Y, Z and their negatives.
 */
namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Constants
{
    public enum Axis
    {
        X,
        Y,
        Z,
        NegX,
        NegY,
        NegZ
    }
}
