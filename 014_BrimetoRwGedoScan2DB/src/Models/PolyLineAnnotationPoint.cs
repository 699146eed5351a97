/*
 * Stores one vertex of a PolyLineAnnotation: its coordinate and a Bulge value. The vertex belongs
 * to its polyline through the long PolyLineAnnotationID.
 */
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brimeto.Rw.GedoScan2.DB.Models;

public class PolyLineAnnotationPoint
{
    public long PolyLineAnnotationPointID { get; set; }
    public DBCoordinate2D Coordinate { get; set; }
    public double Bulge { get; set; }

    [ForeignKey("PolyLineAnnotationID")]
    public long PolyLineAnnotationID { get; set; }
    
    public PolyLineAnnotation PolyLineAnnotation { get; set; }
}
