/*
 * Shared OxyPlot marker shapes, line styles and colors for drawing polylines in plots: square
 * corner points, triangle middle points, solid lines normally and dashed lines while editing, with
 * red kept for collision lines.
 */
using OxyPlot;

namespace Brimeto.Rw.GedoScan2.Ui.Core {
    public class PolyLineConstants {
        public static readonly MarkerType AdditionalPolyLinePointShape = MarkerType.Square;
        public static readonly MarkerType AdditionalPolyLineMiddlePointShape = MarkerType.Triangle;
        public static readonly LineStyle AdditionalPolyLineLineStyle = LineStyle.Solid;
        public static readonly LineStyle EditAdditionalPolyLineLineStyle = LineStyle.Dash;
        public static readonly OxyColor CollisionLineColor = OxyColors.Red;
        public static readonly OxyColor AdditionalPolyLinePointColor = OxyColors.Aqua;
        public static readonly OxyColor AdditionalPolyLineMiddlePointColor = OxyColors.Yellow;
        /// <summary>
        /// Edit and preview lines share LightBlue, so only the dashed edit line style sets edit
        /// lines apart.
        /// </summary>
        public static readonly OxyColor EditAdditionalPolyLineColor = OxyColors.LightBlue;
        public static readonly OxyColor PreviewPolyLineColor = OxyColors.LightBlue;
    }
}
