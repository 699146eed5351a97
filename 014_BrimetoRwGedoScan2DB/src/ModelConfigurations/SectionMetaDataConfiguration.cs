/*
 * Maps SectionMetaData to its table and keeps DbStation as a complex property.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Brimeto.Rw.GedoScan2.DB.Models;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations
{
    internal class SectionMetaDataConfiguration : IEntityTypeConfiguration<SectionMetaData>
    {
        public void Configure(EntityTypeBuilder<SectionMetaData> builder)
        {
            builder.ToTable("SectionMetaData");
            // The columns of a complex type sit in the SectionMetaData table itself, and marking
            // DbStation required means every row must carry a value for it.
            builder.ComplexProperty(p => p.DbStation, p =>
            {
                p.IsRequired();
            });
        }
    }
}
