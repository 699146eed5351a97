/*
 * Maps ClearRouteTrack to its own table and stores both rail coordinates as required complex
 * properties.
 */
using Brimeto.Rw.GedoScan2.DB.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations;

internal class ClearRouteTrackConfiguration : IEntityTypeConfiguration<ClearRouteTrack>
{
    public void Configure(EntityTypeBuilder<ClearRouteTrack> builder)
    {
        builder.ToTable("ClearRouteTrack");
        
        // A complex property has no key or table of its own; its members become columns of
        // ClearRouteTrack. IsRequired(true) makes a null rail fail on save.
        builder.ComplexProperty(c => c.LeftRail, c => c.IsRequired(true));
        builder.ComplexProperty(c => c.RightRail, c => c.IsRequired(true));
    }
}
