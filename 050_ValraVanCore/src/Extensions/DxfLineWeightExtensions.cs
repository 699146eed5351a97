/*
 * Line weight helpers for the DXF export.
 */
using IxMilia.Dxf;

namespace ValraVan.Core.Extensions
{
    public static class DxfLineWeightExtensions
    {
        /// <summary>
        /// Sets the weight in place to the drawing's standard weight.
        /// </summary>
        public static void SetStandard(this DxfLineWeight lineWeight)
        {
            lineWeight.Value = DxfLineWeight.Standard.Value;
        }
    }
}
