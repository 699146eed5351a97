/*
 * Converts between WPF colours and hue, saturation and value using the linear scRGB channels (0 to
 * 1), not the byte channels. Hue is in degrees in [0, 360), and saturation and value run from 0 to
 * 1. FromHsv always returns full alpha.
 */
using System;
using System.Windows.Media;

namespace Brimeto.Rw.Wpf.Core.Windows.ColorPicker;

internal static class HsvColorHelper
{
    internal static void ToHsv(Color color, out float h, out float s, out float v)
    {
        var r = color.ScR;
        var g = color.ScG;
        var b = color.ScB;

        v = Math.Max(r, Math.Max(g, b));
        var x = Math.Min(r, Math.Min(g, b));

        var f = v - x;
        h = 0;

        if (v.Equals(x))
        {
            h = 0;
        }
        else if (v.Equals(r))
        {
            h = 60 * ((g - b) / f);
        }
        else if (v.Equals(g))
        {
            h = 60 * (2 + (b - r) / f);
        }
        else if (v.Equals(b))
        {
            h = 60 * (4 + (r - g) / f);
        }

        // Adding 360 lifts negative hues from the red branch into range: r=1, g=0, b=0.5 gives
        // -30, which becomes 330.
        h = (h + 360) % 360;

        s = v > 0 ? f / v : 0;
    }

    internal static Color FromHsv(float h, float s, float v)
    {
        var hi = (int)Math.Floor(h / 60f);
        var f = (h / 60) - hi;

        var p = v * (1 - s);
        var q = v * (1 - s * f);
        var t = v * (1 - s * (1 - f));

        // hi is the 60-degree sector, and h=360 falls to default, giving red like 0. For example,
        // h=90 with s=v=1 gives hi=1, f=0.5, q=0.5 and p=0, so the result is (0.5, 1, 0).
        switch (hi)
        {
            case 1:
                return Color.FromScRgb(1, q, v, p);
            case 2:
                return Color.FromScRgb(1, p, v, t);
            case 3:
                return Color.FromScRgb(1, p, q, v);
            case 4:
                return Color.FromScRgb(1, t, p, v);
            case 5:
                return Color.FromScRgb(1, v, p, q);
            default:
                return Color.FromScRgb(1, v, t, p);
        }
    }
}
