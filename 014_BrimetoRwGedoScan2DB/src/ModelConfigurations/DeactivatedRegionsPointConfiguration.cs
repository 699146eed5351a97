/*
 * Maps DeactivatedRegionsPoint to its own table and stores its coordinate as a required complex
 * property.
 */
using Brimeto.Rw.GedoScan2.DB.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations;

internal class DeactivatedRegionsPointConfiguration : IEntityTypeConfiguration<DeactivatedRegionsPoint>
{
    public void Configure(EntityTypeBuilder<DeactivatedRegionsPoint> builder)
    {
        builder.ToTable("DeactivatedRegionsPoint");

        // The coordinate's members become columns of this table, and a point with a null
        // coordinate fails on save.
        builder.ComplexProperty(d => d.DbCoordinate, p => p.IsRequired(true));
    }
}
