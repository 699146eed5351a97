/*
 * Changes a decimal's scale, its count of digits after the point, in place through a ref
 * extension. The current scale is read from the decimal's bits. The value is then multiplied or
 * divided by 1 written with as many zero places as the difference needs. Multiplying raises the
 * scale, because a decimal product's scale is the sum of the two scales: 1.5m with places 3 gives
 * delta 2, and 1.5m * 1.00m = 1.500m. Differences outside -9 to 9 throw NotSupportedException,
 * with delta as the message.
 */
using System;

namespace Brimeto.Rw.Core
{
    public static class DecimalExtensions
    {
        public static void SetDecimalPlaces(this ref decimal value, byte places)
        {
            int delta = places - value.GetNumberOfDecimalPlaces();
            switch (delta)
            {
                case 9:
                    value = value * 1.000000000m;
                    break;
                case 8:
                    value = value * 1.00000000m;
                    break;
                case 7:
                    value = value * 1.0000000m;
                    break;
                case 6:
                    value = value * 1.000000m;
                    break;
                case 5:
                    value = value * 1.00000m;
                    break;
                case 4:
                    value = value * 1.0000m;
                    break;
                case 3:
                    value = value * 1.000m;
                    break;
                case 2:
                    value = value * 1.00m;
                    break;
                case 1:
                    value = value * 1.0m;
                    break;
                case 0:
                    break;
                case -1:
                    value = value / 1.0m;
                    break;
                case -2:
                    value = value / 1.00m;
                    break;
                case -3:
                    value = value / 1.000m;
                    break;
                case -4:
                    value = value / 1.0000m;
                    break;
                case -5:
                    value = value / 1.00000m;
                    break;
                case -6:
                    value = value / 1.000000m;
                    break;
                case -7:
                    value = value / 1.0000000m;
                    break;
                case -8:
                    value = value / 1.00000000m;
                    break;
                case -9:
                    value = value / 1.000000000m;
                    break;
                default:
                    throw new NotSupportedException(delta.ToString());
            }
        }

        public static byte GetNumberOfDecimalPlaces(this decimal value)
        {
            // Element 3 of GetBits holds the scale in bits 16 to 23; since >> binds tighter than
            // &, the shift moves it down first, and the 0x7F mask drops the sign bit.
            return (byte)(decimal.GetBits(value)[3] >> 16 & 0x7F);
        }
    }
}
