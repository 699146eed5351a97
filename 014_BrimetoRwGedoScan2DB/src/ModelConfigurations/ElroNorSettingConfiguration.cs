/*
 * Maps ElroNorSetting to its own table and declares maximum lengths for its columns.
 */
using Brimeto.Rw.GedoScan2.DB.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations;

internal class ElroNorSettingConfiguration : IEntityTypeConfiguration<ElroNorSetting>
{
    public void Configure(EntityTypeBuilder<ElroNorSetting> builder)
    {
        builder.ToTable("ElroNorSetting");

        builder.Property(b => b.RouteID).HasMaxLength(3);
        builder.Property(b => b.Section).HasMaxLength(3);
        builder.Property(b => b.TrackNumber).HasMaxLength(3);
        // Issuer is limited to 5 characters, Code to 3 and Comment to 256. SQLite does not enforce
        // declared text lengths, so longer values are stored as given.
        builder.Property(b => b.Issuer).HasMaxLength(5);
        builder.Property(b => b.Code).HasMaxLength(3);
        builder.Property(b => b.Comment).HasMaxLength(256);
    }
}
