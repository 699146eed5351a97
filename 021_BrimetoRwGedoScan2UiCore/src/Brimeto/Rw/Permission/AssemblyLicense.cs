/*
 * Build date of the programs, which the permission client reports to the permission service; the
 * build writes it into this assembly (AssemblyMetadata "BuildDateUtc").
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Brimeto.Rw.GedoScan2
{
    public static class AssemblyLicense
    {
        public static DateTimeOffset BuildDateUtc { get; } = ReadBuildDate();

        private static DateTimeOffset ReadBuildDate()
        {
            var value = typeof(AssemblyLicense).Assembly
                .GetCustomAttributes<AssemblyMetadataAttribute>()
                .First(a => a.Key == "BuildDateUtc")
                .Value;
            return DateTimeOffset.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
        }
    }
}
