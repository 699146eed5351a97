/*
 * Maps ProfileGroup to its table as the parent in a one-to-many link with ProfileEntry.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Brimeto.Rw.GedoScan2.DB.Models;

namespace Brimeto.Rw.GedoScan2.DB.ModelConfigurations
{
    internal class ProfileGroupConfiguration : IEntityTypeConfiguration<ProfileGroup>
    {
        public void Configure(EntityTypeBuilder<ProfileGroup> builder)
        {
            builder.ToTable("ProfileGroup");

            // Each ProfileEntry points back to one ProfileGroup, and EF Core finds the foreign key
            // for this by convention.
            builder.HasMany(p => p.ProfileEntries).WithOne(p => p.ProfileGroup);


        }
    }
}
