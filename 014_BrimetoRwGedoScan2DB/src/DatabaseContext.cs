/*
 * Defines the Entity Framework Core context that maps the application's entity sets onto a SQLite
 * file, with the file path fixed when the context is constructed. The factory builds contexts from
 * one shared static path, which runtime code must set before calling GetContext. Design-time
 * tooling uses CreateDbContext instead, which falls back to a built-in default file when no path
 * is set.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Brimeto.Rw.GedoScan2.DB.Models;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Design;

namespace Brimeto.Rw.GedoScan2.DB;

internal class DatabaseContext : DbContext
{
    public DbSet<ProfileGroup> ProfileGroups { get; set; }

    public DbSet<ProfileEntry> ProfileEntries { get; set; }

    public DbSet<ExportGroup> ExportGroups { get; set; }

    public DbSet<ExportEntry> ExportEntries { get; set; }

    public DbSet<Setting> Settings { get; set; }

    public DbSet<DeactivatedRegion> DeactivatedRegions { get; set; }

    public DbSet<PolyLineAnnotation> PolyLineAnnotations { get; set; }

    public DbSet<PolyLineAnnotationPoint> PolyLineAnnotationPoints { get; set; }

    public DbSet<DimensioningAnnotation> DimensioningAnnotations { get; set; }

    private string DatabasePath { get; }

    public DatabaseContext(string dbPath)
    {
        DatabasePath = dbPath;
    }

    /// <summary>
    /// The connection string is built from DatabasePath each time the context is configured, and no
    /// options come from the constructor, so this is the only place the data source is chosen.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.UseSqlite($"Data Source={DatabasePath}");

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Each concrete Setting type is mapped to its own table holding all of its columns, with
        // no shared base table.
        modelBuilder.Entity<Setting>().UseTpcMappingStrategy();
        // Picks up every entity configuration class defined in this assembly.
        modelBuilder.ApplyConfigurationsFromAssembly(Assembly.GetExecutingAssembly());
    }
}

/// <summary>
/// Stub required for Entity Framework migrations.
/// </summary>
internal class DatabaseContextFactory : IDesignTimeDbContextFactory<DatabaseContext>
{
    public static string Path { get; set; }

    public static DatabaseContext GetContext()
    {
        var path = Path;
        // Fails fast when Path has not been assigned yet.
        if (path == null) throw new InvalidOperationException();

        return new DatabaseContext(path);
    }

    public DatabaseContext CreateDbContext(string[] args) 
        => new(Path ?? "C:\\GedoScanOffice2.db");
}
