/*
 * Marshalling struct holding one byte each for the red, green and blue channels.
 */
namespace Brimeto.Sde.Marshal
{
    internal struct SdeRgb
    {
        internal byte Red;
        internal byte Green;
        internal byte Blue;

        internal SdeRgb(byte r, byte g, byte b)
        {
            Red = r;
            Green = g;
            Blue = b;
        }
    }
}
