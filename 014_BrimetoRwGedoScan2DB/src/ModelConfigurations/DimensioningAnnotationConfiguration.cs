/*
 * Maps DimensioningAnnotation to its own table and stores each of its three coordinates as a
 * required complex property.
 */
using Brimeto.Rw.GedoScan2.DB.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations;

public class DimensioningAnnotationConfiguration : IEntityTypeConfiguration<DimensioningAnnotation>
{
    public void Configure(EntityTypeBuilder<DimensioningAnnotation> builder)
    {
        builder.ToTable("DimensioningAnnotation");

        // Each coordinate gets its own set of columns in this table, and a null value for any of
        // the three fails on save.
        builder.ComplexProperty(d => d.FirstPointCoordinate, p => p.IsRequired(true));
        builder.ComplexProperty(d => d.SecondPointCoordinate, p => p.IsRequired(true));
        builder.ComplexProperty(d => d.TextCoordinate, p => p.IsRequired(true));
    }
}
