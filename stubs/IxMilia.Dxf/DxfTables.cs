/*
 * Stand-in for IxMilia.Dxf (outside package, not served): the header variables and the table
 * entries (layers, dimension styles, the active viewport, block records) that 050 sets.
 */
namespace IxMilia.Dxf
{
    public class DxfHeader
    {
        public DxfHeader()
        {
            SetDefaults();
        }

        public DxfAcadVersion Version { get; set; }
        public DxfDrawingUnits DrawingUnits { get; set; }
        public DxfUnitFormat UnitFormat { get; set; }
        public DxfUnits DefaultDrawingUnits { get; set; }
        public short UnitPrecision { get; set; }
        public DxfUnitFormat DimensionUnitFormat { get; set; }
        public DxfNonAngularUnits DimensionNonAngularUnits { get; set; }
        public short DimensionToleranceDecimalPlaces { get; set; }
        public short DimensionUnitToleranceDecimalPlaces { get; set; }
        public bool UseAlternateDimensioning { get; set; }

        /// <summary>
        /// Resets every variable to the value of a new drawing.
        /// </summary>
        public void SetDefaults()
        {
            Version = DxfAcadVersion.R2013;
            DrawingUnits = DxfDrawingUnits.English;
            UnitFormat = DxfUnitFormat.Decimal;
            DefaultDrawingUnits = DxfUnits.Unitless;
            UnitPrecision = 4;
            DimensionUnitFormat = DxfUnitFormat.Decimal;
            DimensionNonAngularUnits = DxfNonAngularUnits.Decimal;
            DimensionToleranceDecimalPlaces = 4;
            DimensionUnitToleranceDecimalPlaces = 4;
            UseAlternateDimensioning = false;
        }

        internal void Write(DxfWriter writer, int handleSeed)
        {
            // $ACADVER is always written as AC1027, whatever Version holds, unlike IxMilia.Dxf,
            // which writes the version string that Header.Version names.
            Variable(writer, "$ACADVER", 1, "AC1027");
            Variable(writer, "$DWGCODEPAGE", 3, "ANSI_1252");
            Variable(writer, "$HANDSEED", 5, handleSeed.ToString("X"));
            Variable(writer, "$MEASUREMENT", 70, (int)DrawingUnits);
            Variable(writer, "$LUNITS", 70, (int)UnitFormat);
            Variable(writer, "$LUPREC", 70, UnitPrecision);
            Variable(writer, "$INSUNITS", 70, (int)DefaultDrawingUnits);
            Variable(writer, "$DIMUNIT", 70, (int)DimensionUnitFormat);
            Variable(writer, "$DIMLUNIT", 70, (int)DimensionNonAngularUnits);
            Variable(writer, "$DIMTDEC", 70, DimensionToleranceDecimalPlaces);
            Variable(writer, "$DIMDEC", 70, DimensionUnitToleranceDecimalPlaces);
            Variable(writer, "$DIMALT", 70, UseAlternateDimensioning ? 1 : 0);
        }

        private static void Variable(DxfWriter writer, string name, int code, string value)
        {
            writer.Write(9, name);
            writer.Write(code, value);
        }

        private static void Variable(DxfWriter writer, string name, int code, int value)
        {
            writer.Write(9, name);
            writer.Write(code, value);
        }
    }

    public class DxfLayer
    {
        public DxfLayer(string name, DxfColor color)
        {
            Name = name;
            Color = color;
            IsLayerOn = true;
            LineWeight = DxfLineWeight.Standard;
        }

        public string Name { get; set; }
        internal DxfColor Color { get; set; }
        public bool IsLayerOn { get; set; }
        public DxfLineWeight LineWeight { get; set; }

        /// <summary>
        /// A layer that is off is written with its colour negated.
        /// </summary>
        internal void Write(DxfWriter writer, string handle, string owner)
        {
            writer.BeginTableEntry("LAYER", handle, owner, "AcDbLayerTableRecord", Name, 0);
            writer.Write(62, IsLayerOn ? Color.RawValue : -Color.RawValue);
            writer.Write(6, "Continuous");
            writer.Write(370, LineWeight.Value);
            writer.Write(390, "0");
        }
    }

    public class DxfDimStyle
    {
        public DxfDimStyle(string name)
        {
            Name = name;
            DimensionUnitFormat = DxfUnitFormat.Decimal;
            DimensionNonAngularUnits = DxfNonAngularUnits.Decimal;
            DimensionToleranceDecimalPlaces = 4;
            DimensionUnitToleranceDecimalPlaces = 4;
        }

        public string Name { get; set; }
        public DxfUnitFormat DimensionUnitFormat { get; set; }
        public DxfNonAngularUnits DimensionNonAngularUnits { get; set; }
        public short DimensionToleranceDecimalPlaces { get; set; }
        public short DimensionUnitToleranceDecimalPlaces { get; set; }
        public bool UseAlternateDimensioning { get; set; }

        internal void Write(DxfWriter writer, string handle, string owner)
        {
            writer.BeginTableEntry("DIMSTYLE", handle, owner, "AcDbDimStyleTableRecord", Name, 0);
            writer.Write(170, UseAlternateDimensioning);
            writer.Write(270, (int)DimensionUnitFormat);
            writer.Write(271, DimensionUnitToleranceDecimalPlaces);
            writer.Write(272, DimensionToleranceDecimalPlaces);
            writer.Write(277, (int)DimensionNonAngularUnits);
        }
    }

    /// <summary>
    /// The *ACTIVE viewport: where the view looks from (direction), at what point, and how much
    /// of the drawing it shows.
    /// </summary>
    public class DxfViewPort
    {
        public DxfViewPort()
        {
            ViewDirection = DxfVector.ZAxis;
            ViewHeight = 1;
            ViewPortAspectRatio = 1;
        }

        public DxfVector ViewDirection { get; set; }
        public DxfPoint TargetViewPoint { get; set; }
        public double ViewHeight { get; set; }
        public double ViewPortAspectRatio { get; set; }

        internal void Write(DxfWriter writer)
        {
            // The viewport corners are fixed here at (0,0) and (1,1), unlike IxMilia.Dxf, which
            // writes them from the viewport's own corner properties.
            writer.Write(10, 0.0);
            writer.Write(20, 0.0);
            writer.Write(11, 1.0);
            writer.Write(21, 1.0);
            writer.Write(12, 0.0);
            writer.Write(22, 0.0);
            writer.Write(16, ViewDirection);
            writer.Write(17, TargetViewPoint);
            writer.Write(40, ViewHeight);
            writer.Write(41, ViewPortAspectRatio);
        }
    }

    public class DxfBlockRecord
    {
        public DxfBlockRecord(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }
}
