/*
 * Stores one dimension drawn on an ExportEntry: two measured points, a text position, a layer and
 * a direction. All three coordinates are required complex properties kept in this table's columns.
 */
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brimeto.Rw.GedoScan2.DB.Models;

public class DimensioningAnnotation
{
    public long DimensioningAnnotationID { get; set; }
    public bool IsOrthogonal { get; set; }
    public DBCoordinate2D FirstPointCoordinate { get; set; }
    public DBCoordinate2D SecondPointCoordinate { get; set; }
    public DBCoordinate2D TextCoordinate { get; set; }
    public string Layer { get; set; }
    public int DimensioningDirection { get; set; }

    [ForeignKey("ExportEntryID")]
    public long ExportEntryID { get; set; }
    public ExportEntry ExportEntry { get; set; }
}
