/*
 * Drawing parts of WagonView: the bogie frame with its pivot pin, the dotted hint of the neighbour
 * a wagon end connects to, and labels in the distance display style.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;

namespace Brimeto.Rw.Wpf.Core.Controls;

public partial class WagonView
{
    /// <summary>
    /// Frame from the rear to the front axle at wheel-centre height, and the pin from the frame up
    /// to the pivot at x.
    /// </summary>
    private static GeometryDrawing CreateBogieDrawing(Bogie b, double x, Pen pen)
    {
        var geometry = new GeometryGroup();
        geometry.Children.Add(new LineGeometry(new Point(x - b.RearAxleOffset, YBogies), new Point(x + b.FrontAxleOffset, YBogies)));
        geometry.Children.Add(new LineGeometry(new Point(x, YBogies), new Point(x, YBogiePin)));
        return new GeometryDrawing(null, pen, geometry);
    }

    /// <summary>
    /// Line from a to b: at wheel-centre height where the end shares its bogie with the neighbour,
    /// at floor height where the end rests on the neighbour without a bogie.
    /// </summary>
    private static GeometryDrawing CreateConnectionDrawing(double a, double b, bool sharedBogie, Pen pen)
    {
        double y = sharedBogie ? YBogies : YWagonFloorHi;
        return new GeometryDrawing(null, pen, new LineGeometry(new Point(a, y), new Point(b, y)));
    }

    private string FormatWithUnit(double value)
    {
        return _displayStyle.FormatWithUnit(value, CultureInfo.CurrentCulture);
    }
}
