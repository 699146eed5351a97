/*
 * Maps DeactivatedRegion to its own table, links it to its points, and gives EntryType a database
 * default.
 */
using Brimeto.Rw.GedoScan2.DB.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations;

internal class DeactivatedRegionConfiguration : IEntityTypeConfiguration<DeactivatedRegion>
{
    public void Configure(EntityTypeBuilder<DeactivatedRegion> builder)
    {
        builder.ToTable("DeactivatedRegion");

        builder.HasMany(d => d.DeactivatedRegionsPoints)
            .WithOne(d => d.DeactivatedRegion);

        // EF Core would leave a column out of the insert when its value equals the type default, so
        // EntryType is always sent and a region saved with EntryType 0 reads back with 0.
        builder.Property(d => d.EntryType)
            .HasDefaultValue(1)
            .ValueGeneratedNever();
    }
}
