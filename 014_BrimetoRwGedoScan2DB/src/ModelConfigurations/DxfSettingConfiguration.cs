/*
 * Maps DxfSetting to its own table and sets database defaults for its batch-export layout.
 */
using Brimeto.Rw.GedoScan2.DB.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations;

internal class DxfSettingConfiguration : IEntityTypeConfiguration<DxfSetting>
{
    public void Configure(EntityTypeBuilder<DxfSetting> builder)
    {
        builder.ToTable("DxfSetting");

        // EF Core omits a property from the insert when it holds the type default. A setting saved
        // with 0, 0 and 0 is therefore stored as 15, 15 and 5.
        builder.Property(d => d.BatchExportHorizontalOffset).HasDefaultValue(15);
        builder.Property(d => d.BatchExportVerticalOffset).HasDefaultValue(15);
        builder.Property(d => d.BatchExportMaxColumns).HasDefaultValue(5);
    }
}
