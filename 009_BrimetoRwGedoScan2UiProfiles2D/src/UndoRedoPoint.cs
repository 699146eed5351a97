/*
 * Data record for one undoable point edit: the kind of change, the point index, its locations
 * before and after, and the owning polyline annotation.
 */
using System;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using OxyPlot;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D;

public class UndoRedoPoint
{
    public bool IsNew { get; set; }

    public bool IsDelete { get; set; }

    public bool IsPolyLine { get; set; }

    public int Index { get; set; }

    public DataPoint CurrentLocation { get; set; }

    public DataPoint PreviousLocation { get; set; }

    public GedoScanOfficePolyLineAnnotation PolyLineAnnotation { get; set; }
}
