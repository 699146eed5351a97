/*
 * Stores one polyline drawn on an ExportEntry on a given layer. Its vertices are
 * PolyLineAnnotationPoint rows that point back through PolyLineAnnotationID.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Brimeto.Rw.GedoScan2.DB.Models;

public class PolyLineAnnotation
{
    public long PolyLineAnnotationID { get; set; }
    public string Layer { get; set; }

    [ForeignKey("ExportEntryID")]    
    public long ExportEntryID { get; set; }
    
    public ExportEntry ExportEntry { get; set; }
    public ICollection<PolyLineAnnotationPoint> PolyLineAnnotationPointPoints { get; set; }
}
