/*
 * Maps ClearRouteSetting to its own table and declares that it owns many ClearRouteTrack rows.
 */
using Brimeto.Rw.GedoScan2.DB.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations;

internal class ClearRouteSettingConfiguration : IEntityTypeConfiguration<ClearRouteSetting>
{
    public void Configure(EntityTypeBuilder<ClearRouteSetting> builder)
    {
        builder.ToTable("ClearRouteSetting");

        // The foreign key is ClearRouteSettingID on the track. Because that key is a non-nullable
        // long, the relationship is required, and EF Core cascades a deleted setting to its tracks
        // by default.
        builder.HasMany(c => c.Tracks)
            .WithOne(c => c.ClearRouteSetting);
    }
}
