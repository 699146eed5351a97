/*
 * Maps the drawing's INSUNITS header setting to the library's Unit so that readers can scale
 * coordinates by that unit's conversion factor. Null documents and drawing units without a case
 * here are rejected.
 */
using Brimeto.Rw.Core.Units;
using System;
using netDxf;
using netDxf.Units;

namespace Brimeto.Rw.IO.Dxf
{
    /// <summary>
    /// extension methods for DXF documents
    /// </summary>
    public static class DxfFileExtensions
    {
        /// <summary>
        /// Gets the unit enumeration for a specific document
        /// </summary>
        /// <param name="dxfFile">the DXF file to get the unit for</param>
        /// <returns>the unit</returns>
        public static Unit GetDistanceUnit(this DxfDocument dxfFile)
        {
            if (dxfFile == null)
            {
                throw new ArgumentNullException(nameof(dxfFile));
            }

            // The INSUNITS header variable is the only source of the unit; no coordinates are
            // inspected.
            DrawingUnits units = dxfFile.DrawingVariables.InsUnits;
            switch (units)
            {
                // A drawing marked unitless is treated exactly like one in metres, so its numbers
                // are taken as metres unchanged.
                case DrawingUnits.Unitless:
                    return Unit.Meter;
                case DrawingUnits.Millimeters:
                    return Unit.Millimeter;
                case DrawingUnits.Centimeters:
                    return Unit.Centimeter;
                case DrawingUnits.Meters:
                    return Unit.Meter;
                case DrawingUnits.Kilometers:
                    return Unit.Kilometer;
                case DrawingUnits.Feet:
                    return Unit.Foot;
                case DrawingUnits.Inches:
                    return Unit.Inch;
                case DrawingUnits.Yards:
                    return Unit.Yard;
                case DrawingUnits.Miles:
                    return Unit.Mile;
                case DrawingUnits.USSurveyFeet:
                    return Unit.UsSurveyFoot;
                case DrawingUnits.USSurveyInch:
                    return Unit.UsSurveyInch;
                case DrawingUnits.USSurveyYard:
                    return Unit.UsSurveyYard;
                case DrawingUnits.USSurveyMile:
                    return Unit.UsSurveyMile;

                // Any drawing unit without a case above stops the read with NotSupportedException,
                // and the message carries the unit's name.
                default:
                    throw new NotSupportedException("DefaultDrawingUnits=" + units);
            }
        }
    }
}
