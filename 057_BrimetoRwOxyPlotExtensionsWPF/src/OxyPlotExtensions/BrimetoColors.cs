/*
 * Brand and graph colours of the OxyPlot extensions library (absent from the repo; written from its
 * callers): the brand colours match those of the PDF export, the graph colours tell the curves of
 * one chart apart.
 */
using OxyPlot;

namespace Brimeto.Rw.OxyPlotExtensions;

public static class BrimetoColors
{
    public static readonly OxyColor ColorBrimetoBlue = OxyColor.FromRgb(0x00, 0x43, 0x7b);
    public static readonly OxyColor ColorBrimetoBlueDark = OxyColor.FromRgb(0x00, 0x2b, 0x50);
    public static readonly OxyColor ColorBrimetoBlueLight = OxyColor.FromRgb(0x00, 0x9a, 0xd9);
    public static readonly OxyColor ColorBrimetoSteelGray = OxyColor.FromRgb(0x36, 0x35, 0x45);
    public static readonly OxyColor ColorBrimetoYellow = OxyColor.FromRgb(0xff, 0xcc, 0x00);
    public static readonly OxyColor ColorBrimetoYellowPale = OxyColor.FromRgb(0xff, 0xee, 0x99);

    public static readonly OxyColor ColorGraph1 = ColorBrimetoBlue;
    public static readonly OxyColor ColorGraph2 = OxyColor.FromRgb(0xff, 0x6e, 0x00);
    public static readonly OxyColor ColorGraph3 = OxyColor.FromRgb(0x3a, 0xa5, 0x3a);
    public static readonly OxyColor ColorGraph4 = OxyColor.FromRgb(0xbc, 0x09, 0x11);

    public static readonly OxyColor Blue = ColorBrimetoBlue;
    public static readonly OxyColor Gray = ColorBrimetoSteelGray;
    public static readonly OxyColor OrangeDark = OxyColor.FromRgb(0xff, 0x6e, 0x00);
    public static readonly OxyColor RedDark = OxyColor.FromRgb(0xbc, 0x09, 0x11);
}
