/*
 * Maps each PolyLineAnnotationPoint to its own table, links it to a PolyLineAnnotation, and stores
 * Coordinate as required complex columns in that same table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Brimeto.Rw.GedoScan2.DB.Models;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations
{
    public class PolyLineAnnotationPointConfiguration : IEntityTypeConfiguration<PolyLineAnnotationPoint>
    {
        public void Configure(EntityTypeBuilder<PolyLineAnnotationPoint> builder)
        {
            builder.ToTable("PolyLineAnnotationPoint");

            // No inverse navigation is named here, so EF Core finds the foreign key and any
            // inverse by convention.
            builder.HasOne(p => p.PolyLineAnnotation);

            builder.ComplexProperty(d => d.Coordinate, p =>
            {
                p.IsRequired();
            });

        }
    }
}
