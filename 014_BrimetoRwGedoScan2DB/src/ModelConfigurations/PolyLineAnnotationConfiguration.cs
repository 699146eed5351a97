/*
 * Maps PolyLineAnnotation to its own table and declares that it owns many PolyLineAnnotationPoint
 * rows.
 */
using Brimeto.Rw.GedoScan2.DB.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations;

public class PolyLineAnnotationConfiguration : IEntityTypeConfiguration<PolyLineAnnotation>
{
    public void Configure(EntityTypeBuilder<PolyLineAnnotation> builder)
    {
        builder.ToTable("PolyLineAnnotation");
        
        // Each point's non-nullable PolyLineAnnotationID makes the link required, so deleting a
        // polyline removes its points by default.
        builder.HasMany(p => p.PolyLineAnnotationPointPoints)
            .WithOne(p => p.PolyLineAnnotation);
    }
}
