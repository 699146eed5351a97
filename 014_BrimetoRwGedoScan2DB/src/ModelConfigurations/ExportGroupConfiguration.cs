/*
 * Maps ExportGroup to its own table and declares that it owns many ExportEntry rows.
 */
using Brimeto.Rw.GedoScan2.DB.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations;

internal class ExportGroupConfiguration : IEntityTypeConfiguration<ExportGroup>
{
    public void Configure(EntityTypeBuilder<ExportGroup> builder)
    {
        builder.ToTable("ExportGroup");

        // ExportGroupID on the entry is a non-nullable long, so each entry needs a group, and
        // deleting a group cascades to its entries by default.
        builder.HasMany(e => e.ExportEntries)
            .WithOne(e => e.ExportGroup);
    }
}
