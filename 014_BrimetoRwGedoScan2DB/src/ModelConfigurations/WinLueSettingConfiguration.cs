/*
 * Maps WinLueSetting to its table and caps the length of each text field that holds node, area,
 * profile, editor, route, track and order values.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Brimeto.Rw.GedoScan2.DB.Models;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations
{
    internal class WinLueSettingConfiguration : IEntityTypeConfiguration<WinLueSetting>
    {
        public void Configure(EntityTypeBuilder<WinLueSetting> builder)
        {
            builder.ToTable("WinLueSetting");

            // SQLite does not enforce declared string lengths, so these limits are kept only by
            // the model and the code that fills it; for example, a six-character StartNodeShort
            // would be one over its limit of five.
            builder.Property(p => p.StartNodeShort).HasMaxLength(5);
            builder.Property(p => p.StartNodeDescription).HasMaxLength(5);

            builder.Property(p => p.EndNodeShort).HasMaxLength(5);
            builder.Property(p => p.EndNodeDescription).HasMaxLength(5);

            builder.Property(p => p.Area).HasMaxLength(20);

            builder.Property(p => p.ESTPL).HasMaxLength(10);
            builder.Property(p => p.ProfileNumber).HasMaxLength(4);
            builder.Property(p => p.Editor).HasMaxLength(20);

            // TrackNumberCargo allows 25 characters, far more than the four allowed for
            // TrackNumber.
            builder.Property(p => p.RBPD).HasMaxLength(8);
            builder.Property(p => p.DBRouteName).HasMaxLength(4);
            builder.Property(p => p.TrackNumber).HasMaxLength(4);
            builder.Property(p => p.TrackNumberCargo).HasMaxLength(25);
            builder.Property(p => p.Order).HasMaxLength(8);
        }
    }
}
