/*
 * Direction kind of a 2D dimensioning (OxyPlot extensions library, absent from the repo; written
 * from its callers in the 2D profile tool). The first members keep the values of the core enum;
 * the drawing kinds and the automatic kinds share one value per family (aliases), and the
 * automatic families are ordered so that a range check finds them (Surrounding* opens a family).
 */
namespace Brimeto.Rw.OxyPlotExtensions;

public enum DimensioningDirection
{
    None = 0,
    Up = 1,
    Down = 2,
    UpAndDown = 3,
    Left = 4,
    Right = 5,
    LeftAndRight = 6,
    Perpendicular = 7,
    PerpendicularAutomatic = 7,
    DrawPerpendicular = 7,
    NearestPoint = 8,
    NearestPointAutomatic = 8,
    DrawNearestPoint = 8,
    Radial = 9,
    RadialAutomatic = 9,
    DrawRadial = 9,
    SurroundingLowerLeftAutomatic = 10,
    Horizontal = 11,
    HorizontalAutomatic = 11,
    DrawHorizontal = 11,
    SurroundingRightDownAutomatic = 12,
    Vertical = 13,
    VerticalAutomatic = 13,
    DrawVertical = 13
}
