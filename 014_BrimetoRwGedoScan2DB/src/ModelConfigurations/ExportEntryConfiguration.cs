/*
 * Maps ExportEntry to its own table and links it to its polyline and dimensioning annotations.
 */
using Brimeto.Rw.GedoScan2.DB.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations;

internal class ExportEntryConfiguration : IEntityTypeConfiguration<ExportEntry>
{
    public void Configure(EntityTypeBuilder<ExportEntry> builder)
    {
        builder.ToTable("ExportEntry");

        // Both annotation types point back through a non-nullable ExportEntryID, so both links are
        // required, and EF Core cascades a deleted entry to its annotations by default.
        builder.HasMany(e => e.PolyLineAnnotations)
            .WithOne(p => p.ExportEntry);        
            
        builder.HasMany(e => e.DimensioningAnnotations)
            .WithOne(d => d.ExportEntry);
    }
}
