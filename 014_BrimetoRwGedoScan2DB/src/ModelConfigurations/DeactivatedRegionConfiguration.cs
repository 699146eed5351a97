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

        // EF Core leaves a column out of the insert when its value equals the type default. A
        // region saved with EntryType 0 therefore reads back with 1.
        builder.Property(d => d.EntryType)
            .HasDefaultValue(1);
    }
}
