/*
 * Maps ProfileEntry to its table and sets up its one-to-one link with SectionMetaData.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Brimeto.Rw.GedoScan2.DB.Models;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations
{
    internal class ProfileEntryConfiguration : IEntityTypeConfiguration<ProfileEntry>
    {
        public void Configure(EntityTypeBuilder<ProfileEntry> builder)
        {
            builder.ToTable("ProfileEntry");


            // The generic argument puts the key ProfileEntryID on SectionMetaData, so
            // SectionMetaData is the dependent side; a one-to-one link needs this because either
            // end could hold the key.
            builder.HasOne(p => p.SectionMetaData).
                WithOne(s => s.ProfileEntry).
                HasForeignKey<SectionMetaData>(s => s.ProfileEntryID);


        }
    }
}
