/*
 * Moves the local SQLite schema one step: Up removes the VectorizationAlgorithm and
 * VectorizationFactor columns from the ExportEntry table, and Down adds them back as non-null REAL
 * columns filled with 0.0. BuildTargetModel records the whole entity model as it stands once Up
 * has run. In that model, profile groups own profile entries, and each entry owns its deactivated
 * regions and one section-metadata row. Export groups own export entries, and each export entry
 * points at a profile entry and carries dimensioning and polyline annotations. Settings form one
 * inheritance tree in which every concrete subtype keeps a complete table of its own.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Brimeto.Rw.GedoScan2.DB.Migrations;

/// <inheritdoc />
[DbContext(typeof(DatabaseContext))]
[Migration("20241009075857_RemoveVectorization")]
public class RemoveVectorization : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Dropping a column discards every value stored in it, and nothing copies the values
        // elsewhere first. For example, an entry whose factor was 2.5 reads 0.0, not 2.5, after Up
        // and then Down.
        migrationBuilder.DropColumn(
            name: "VectorizationAlgorithm",
            table: "ExportEntry");

        // Only ExportEntry is changed. The annotation tables reference ExportEntry through
        // ExportEntryID, which stays, so their rows and links are untouched.
        migrationBuilder.DropColumn(
            name: "VectorizationFactor",
            table: "ExportEntry");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The restored columns are non-null, so a default is required to give every existing row a
        // value when the column is added. Each entry present at that moment therefore gets 0.0.
        migrationBuilder.AddColumn<double>(
            name: "VectorizationAlgorithm",
            table: "ExportEntry",
            type: "REAL",
            nullable: false,
            defaultValue: 0.0);

        // VectorizationFactor comes back with the same REAL, non-null, 0.0 shape as
        // VectorizationAlgorithm, so Down leaves both columns uniform whatever they held before
        // Up.
        migrationBuilder.AddColumn<double>(
            name: "VectorizationFactor",
            table: "ExportEntry",
            type: "REAL",
            nullable: false,
            defaultValue: 0.0);
    }

    /// <inheritdoc />
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
        // Records which Entity Framework Core release built this model. It is metadata only and
        // adds nothing to the schema.
        modelBuilder.HasAnnotation("ProductVersion", "8.0.0");

        // Entity types and properties are named by string rather than through the C# classes, so
        // this recorded model stays fixed even if the model classes change afterwards.
        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack", b =>
        {
            // ClearRouteTrack is the only entity here with an int key; every other key is long.
            // ValueGeneratedOnAdd on an INTEGER primary key lets SQLite assign the value on
            // insert, so a new row is saved with zero and reads the assigned key back afterwards.
            b.Property<int>("ClearRouteTrackID")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER");

            // A nullable int becomes an INTEGER column that accepts null; a non-nullable int such
            // as CurveRadius becomes NOT NULL.
            b.Property<int?>("CantMinusTen")
                .HasColumnType("INTEGER");

            b.Property<int?>("CantPlusTen")
                .HasColumnType("INTEGER");

            b.Property<long>("ClearRouteSettingID")
                .HasColumnType("INTEGER");

            b.Property<int>("CurveRadius")
                .HasColumnType("INTEGER");

            // SQLite has no boolean type, so bool values are stored in INTEGER columns as 0 or 1.
            b.Property<bool>("IgnoreTrack")
                .HasColumnType("INTEGER");

            b.Property<int>("LineSpeed")
                .HasColumnType("INTEGER");

            // Table rows carry no order of their own, so listing the tracks of one setting in
            // sequence means sorting on OrderNumber.
            b.Property<int>("OrderNumber")
                .HasColumnType("INTEGER");

            b.Property<int?>("RadiusMinusTen")
                .HasColumnType("INTEGER");

            b.Property<int?>("RadiusPlusTen")
                .HasColumnType("INTEGER");

            b.Property<int>("Tolerance")
                .HasColumnType("INTEGER");

            b.Property<int>("TrackID")
                .HasColumnType("INTEGER");

            b.Property<int?>("VerticalRadius")
                .HasColumnType("INTEGER");

            b.HasKey("ClearRouteTrackID");

            // Indexes the foreign-key column so that finding, or cascade-deleting, all tracks of
            // one setting does not scan the whole table.
            b.HasIndex("ClearRouteSettingID");

            // The second argument is the schema. It is null because SQLite has no schemas.
            b.ToTable("ClearRouteTrack", (string)null);

            // LeftRail is a complex value, not an entity: its X and Y are stored as columns of the
            // ClearRouteTrack row itself, with no key or table of their own. Dictionary<string,
            // object> lets the model describe that value by property names alone.
            b.ComplexProperty<Dictionary<string, object>>("LeftRail", "Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack.LeftRail#DBCoordinate2D", b1 =>
                {
                    // The complex value cannot be null, and X and Y are non-null doubles, so every
                    // track row must carry both coordinates.
                    b1.IsRequired();

                    b1.Property<double>("X")
                        .HasColumnType("REAL");

                    b1.Property<double>("Y")
                        .HasColumnType("REAL");
                });

            // RightRail has the same shape as LeftRail. The different property names keep its
            // columns apart from LeftRail's inside the same row.
            b.ComplexProperty<Dictionary<string, object>>("RightRail", "Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack.RightRail#DBCoordinate2D", b1 =>
                {
                    b1.IsRequired();

                    b1.Property<double>("X")
                        .HasColumnType("REAL");

                    b1.Property<double>("Y")
                        .HasColumnType("REAL");
                });
        });

        // A deactivated region belongs to exactly one profile entry through ProfileEntryID. Its
        // Type is stored as a plain integer.
        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", b =>
        {
            b.Property<long>("DeactivatedRegionID")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER");

            b.Property<long>("ProfileEntryID")
                .HasColumnType("INTEGER");

            b.Property<int>("Type")
                .HasColumnType("INTEGER");

            b.HasKey("DeactivatedRegionID");

            b.HasIndex("ProfileEntryID");

            b.ToTable("DeactivatedRegion", (string)null);
        });

        // Each point belongs to one region through DeactivatedRegionID, and its coordinate is
        // stored inline in the point's row.
        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint", b =>
        {
            b.Property<long>("DeactivatedRegionsPointID")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER");

            b.Property<long>("DeactivatedRegionID")
                .HasColumnType("INTEGER");

            b.ComplexProperty<Dictionary<string, object>>("DbCoordinate", "Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint.DbCoordinate#DBCoordinate2D", b1 =>
                {
                    b1.IsRequired();

                    b1.Property<double>("X")
                        .HasColumnType("REAL");

                    b1.Property<double>("Y")
                        .HasColumnType("REAL");
                });

            b.HasKey("DeactivatedRegionsPointID");

            b.HasIndex("DeactivatedRegionID");

            b.ToTable("DeactivatedRegionsPoint", (string)null);
        });

        // A dimensioning annotation holds three inline coordinates: two measured points and the
        // position of the text. Color and Layer are not marked required, so their TEXT columns
        // accept null.
        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation", b =>
        {
            b.Property<long>("DimensioningAnnotationID")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER");

            b.Property<string>("Color")
                .HasColumnType("TEXT");

            b.Property<int>("DimensioningDirection")
                .HasColumnType("INTEGER");

            b.Property<long>("ExportEntryID")
                .HasColumnType("INTEGER");

            b.Property<bool>("IsOrthogonal")
                .HasColumnType("INTEGER");

            b.Property<string>("Layer")
                .HasColumnType("TEXT");

            // All three coordinate values are required, so an annotation cannot be saved with one
            // of its points missing.
            b.ComplexProperty<Dictionary<string, object>>("FirstPointCoordinate", "Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation.FirstPointCoordinate#DBCoordinate2D", b1 =>
                {
                    b1.IsRequired();

                    b1.Property<double>("X")
                        .HasColumnType("REAL");

                    b1.Property<double>("Y")
                        .HasColumnType("REAL");
                });

            b.ComplexProperty<Dictionary<string, object>>("SecondPointCoordinate", "Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation.SecondPointCoordinate#DBCoordinate2D", b1 =>
                {
                    b1.IsRequired();

                    b1.Property<double>("X")
                        .HasColumnType("REAL");

                    b1.Property<double>("Y")
                        .HasColumnType("REAL");
                });

            b.ComplexProperty<Dictionary<string, object>>("TextCoordinate", "Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation.TextCoordinate#DBCoordinate2D", b1 =>
                {
                    b1.IsRequired();

                    b1.Property<double>("X")
                        .HasColumnType("REAL");

                    b1.Property<double>("Y")
                        .HasColumnType("REAL");
                });

            b.HasKey("DimensioningAnnotationID");

            b.HasIndex("ExportEntryID");

            b.ToTable("DimensioningAnnotation", (string)null);
        });

        // After Up, an export entry holds only its key and three reference columns; no
        // vectorization property remains in the model.
        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
        {
            b.Property<long>("ExportEntryID")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER");

            b.Property<long>("ExportGroupID")
                .HasColumnType("INTEGER");

            b.Property<long>("ProfileEntryID")
                .HasColumnType("INTEGER");

            // No relationship is configured for SettingsID anywhere in this model. The database
            // therefore neither checks it against any settings table nor deletes anything through
            // it, and nothing in the schema keeps it pointing at an existing setting.
            b.Property<long>("SettingsID")
                .HasColumnType("INTEGER");

            b.HasKey("ExportEntryID");

            // Both reference columns that do have relationships are indexed, which supports the
            // cascade deletes declared further down.
            b.HasIndex("ExportGroupID");

            b.HasIndex("ProfileEntryID");

            b.ToTable("ExportEntry", (string)null);
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", b =>
        {
            b.Property<long>("ExportGroupID")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER");

            b.Property<string>("Name")
                .HasColumnType("TEXT");

            // Like ExportEntry.SettingsID, this is a plain long column with no relationship or
            // index behind it.
            b.Property<long>("SettingsID")
                .HasColumnType("INTEGER");

            b.Property<int>("Type")
                .HasColumnType("INTEGER");

            b.HasKey("ExportGroupID");

            b.ToTable("ExportGroup", (string)null);
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", b =>
        {
            b.Property<long>("PolyLineAnnotationID")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER");

            b.Property<string>("Color")
                .HasColumnType("TEXT");

            b.Property<long>("ExportEntryID")
                .HasColumnType("INTEGER");

            b.Property<string>("Layer")
                .HasColumnType("TEXT");

            b.HasKey("PolyLineAnnotationID");

            b.HasIndex("ExportEntryID");

            b.ToTable("PolyLineAnnotation", (string)null);
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotationPoint", b =>
        {
            b.Property<long>("PolyLineAnnotationPointID")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER");

            // Bulge is a non-null REAL stored per point, next to that point's inline coordinate.
            b.Property<double>("Bulge")
                .HasColumnType("REAL");

            b.Property<long>("PolyLineAnnotationID")
                .HasColumnType("INTEGER");

            b.ComplexProperty<Dictionary<string, object>>("Coordinate", "Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotationPoint.Coordinate#DBCoordinate2D", b1 =>
                {
                    b1.IsRequired();

                    b1.Property<double>("X")
                        .HasColumnType("REAL");

                    b1.Property<double>("Y")
                        .HasColumnType("REAL");
                });

            b.HasKey("PolyLineAnnotationPointID");

            b.HasIndex("PolyLineAnnotationID");

            b.ToTable("PolyLineAnnotationPoint", (string)null);
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
        {
            b.Property<long>("ProfileEntryID")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER");

            b.Property<long>("ProfileGroupID")
                .HasColumnType("INTEGER");

            b.Property<string>("SectionFile")
                .HasColumnType("TEXT");

            // SectionMetaDataID is an ordinary column, not a foreign key. The one-to-one link runs
            // the other way, through SectionMetaData.ProfileEntryID.
            b.Property<long>("SectionMetaDataID")
                .HasColumnType("INTEGER");

            b.HasKey("ProfileEntryID");

            b.HasIndex("ProfileGroupID");

            b.ToTable("ProfileEntry", (string)null);
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", b =>
        {
            b.Property<long>("ProfileGroupID")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER");

            // IsStandard is a 0/1 INTEGER flag on the group. The schema does not limit how many
            // groups may set it.
            b.Property<bool>("IsStandard")
                .HasColumnType("INTEGER");

            b.Property<string>("Name")
                .HasColumnType("TEXT");

            b.HasKey("ProfileGroupID");

            b.ToTable("ProfileGroup", (string)null);
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", b =>
        {
            b.Property<long>("SectionMetaDataID")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER");

            // The SQLite provider stores DateTime as TEXT, so ordering or comparing by date in SQL
            // works on the text form.
            b.Property<DateTime>("MeasurementDate")
                .HasColumnType("TEXT");

            b.Property<long>("ProfileEntryID")
                .HasColumnType("INTEGER");

            b.Property<string>("Track")
                .HasColumnType("TEXT");

            // DbStation is stored inline as a Station value plus an IsOverLength flag. Both are
            // required, so every metadata row has them.
            b.ComplexProperty<Dictionary<string, object>>("DbStation", "Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData.DbStation#DBStation", b1 =>
                {
                    b1.IsRequired();

                    b1.Property<bool>("IsOverLength")
                        .HasColumnType("INTEGER");

                    b1.Property<double>("Station")
                        .HasColumnType("REAL");
                });

            b.HasKey("SectionMetaDataID");

            // The unique index allows at most one metadata row per profile entry. A second insert
            // with the same ProfileEntryID fails with a constraint violation.
            b.HasIndex("ProfileEntryID")
                .IsUnique();

            b.ToTable("SectionMetaData", (string)null);
        });

        // Setting is the root of the settings tree. ToTable(null) gives it no table, and
        // UseTpcMappingStrategy gives every subtype a complete table that repeats SettingID, Name
        // and Description. Querying across all settings therefore combines the subtype tables.
        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.Setting", b =>
        {
            b.Property<long>("SettingID")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER");

            b.Property<string>("Description")
                .HasColumnType("TEXT");

            b.Property<string>("Name")
                .HasColumnType("TEXT");

            b.HasKey("SettingID");

            b.ToTable((string)null);

            b.UseTpcMappingStrategy();
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ElroNorSetting", b =>
        {
            // HasBaseType adds the three inherited Setting columns to this subtype's own table.
            b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

            // SQLite stores TEXT without a length limit, so HasMaxLength is model metadata here
            // and the database itself neither cuts nor rejects longer text.
            b.Property<string>("Code")
                .HasMaxLength(3)
                .HasColumnType("TEXT");

            b.Property<string>("Comment")
                .HasMaxLength(256)
                .HasColumnType("TEXT");

            b.Property<DateTime>("Date")
                .HasColumnType("TEXT");

            b.Property<string>("Issuer")
                .HasMaxLength(5)
                .HasColumnType("TEXT");

            b.Property<int?>("RouteID")
                .HasMaxLength(3)
                .HasColumnType("INTEGER");

            b.Property<int?>("Section")
                .HasMaxLength(3)
                .HasColumnType("INTEGER");

            b.Property<int?>("TrackNumber")
                .HasMaxLength(3)
                .HasColumnType("INTEGER");

            b.ToTable("ElroNorSetting", (string)null);
        });

        // ClearRouteSetting is the principal of ClearRouteTrack; its tracks are reached through
        // the Tracks navigation declared at the end.
        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", b =>
        {
            b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

            b.Property<string>("CaptureMethod")
                .HasColumnType("TEXT");

            b.Property<string>("CustomerID")
                .HasColumnType("TEXT");

            b.Property<double>("Distance")
                .HasColumnType("REAL");

            b.Property<string>("EngineersLineReference")
                .HasColumnType("TEXT");

            b.Property<string>("FileExtension")
                .HasColumnType("TEXT");

            b.Property<string>("Keywords")
                .HasColumnType("TEXT");

            b.Property<DateTime>("MeasurementDate")
                .HasColumnType("TEXT");

            b.Property<string>("SystemKeyID")
                .HasColumnType("TEXT");

            b.Property<string>("UniqueSystemID")
                .HasColumnType("TEXT");

            b.ToTable("ClearRouteSetting", (string)null);
        });

        // DxfSetting holds the drawing-export options: dimensioning switches, distances, a
        // coordinate system, file paths and batch-layout values.
        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DxfSetting", b =>
        {
            b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

            b.Property<double>("AngularDistance")
                .HasColumnType("REAL");

            b.Property<bool>("ApplyHorizontalDimensioning")
                .HasColumnType("INTEGER");

            b.Property<bool>("ApplyNextPointDimensioning")
                .HasColumnType("INTEGER");

            b.Property<bool>("ApplyPerpendicularDimensioning")
                .HasColumnType("INTEGER");

            b.Property<bool>("ApplyRadialDimensioning")
                .HasColumnType("INTEGER");

            b.Property<bool>("ApplyVerticalDimensioning")
                .HasColumnType("INTEGER");

            // With a database default and ValueGeneratedOnAdd, an insert whose value is the CLR
            // default 0 leaves the column out of the statement. For example, a new setting saved
            // with offset 0 is stored as 15, and any nonzero value is stored as given.
            b.Property<int>("BatchExportHorizontalOffset")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER")
                .HasDefaultValue(15);

            // Follows the same rule as the offsets: a new setting saved with 0 columns gets 5.
            b.Property<int>("BatchExportMaxColumns")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER")
                .HasDefaultValue(5);

            b.Property<int>("BatchExportVerticalOffset")
                .ValueGeneratedOnAdd()
                .HasColumnType("INTEGER")
                .HasDefaultValue(15);

            b.Property<string>("ClearanceFile")
                .HasColumnType("TEXT");

            b.Property<int>("ClearanceType")
                .HasColumnType("INTEGER");

            b.Property<int>("CoordinateSystem")
                .HasColumnType("INTEGER");

            b.Property<string>("Customer")
                .HasColumnType("TEXT");

            b.Property<string>("DynamicClearanceFile")
                .HasColumnType("TEXT");

            b.Property<bool>("ExportScanPoints")
                .HasColumnType("INTEGER");

            b.Property<double>("HorizontalDistance")
                .HasColumnType("REAL");

            // MeasurementDate is nullable here, whereas the ClearRouteSetting column of the same
            // name is not, so each subtype table keeps its own rule for it.
            b.Property<DateTime?>("MeasurementDate")
                .HasColumnType("TEXT");

            b.Property<double>("PerpendicularDistance")
                .HasColumnType("REAL");

            b.Property<string>("Project")
                .HasColumnType("TEXT");

            b.Property<double>("ReferenceLevel")
                .HasColumnType("REAL");

            b.Property<string>("TemplateFile")
                .HasColumnType("TEXT");

            b.Property<double>("VerticalDistance")
                .HasColumnType("REAL");

            b.ToTable("DxfSetting", (string)null);
        });

        // This subtype maps many short text fields with length caps between 4 and 25. As with the
        // other subtypes, those caps are not enforced by SQLite.
        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.WinLueSetting", b =>
        {
            b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

            b.Property<string>("Area")
                .HasMaxLength(20)
                .HasColumnType("TEXT");

            b.Property<int>("Bottleneck")
                .HasColumnType("INTEGER");

            b.Property<DateTime?>("CaptureDate")
                .HasColumnType("TEXT");

            b.Property<string>("ClearanceFile")
                .HasColumnType("TEXT");

            b.Property<string>("DBRouteName")
                .HasMaxLength(4)
                .HasColumnType("TEXT");

            b.Property<int>("Database")
                .HasColumnType("INTEGER");

            b.Property<int>("DirectionSign")
                .HasColumnType("INTEGER");

            b.Property<double>("DistanceToStartNode")
                .HasColumnType("REAL");

            b.Property<string>("ESTPL")
                .HasMaxLength(10)
                .HasColumnType("TEXT");

            b.Property<string>("Editor")
                .HasMaxLength(20)
                .HasColumnType("TEXT");

            b.Property<string>("EndNodeDescription")
                .HasMaxLength(5)
                .HasColumnType("TEXT");

            b.Property<string>("EndNodeShort")
                .HasMaxLength(5)
                .HasColumnType("TEXT");

            b.Property<DateTime?>("MeasurementDate")
                .HasColumnType("TEXT");

            b.Property<string>("Object")
                .HasColumnType("TEXT");

            b.Property<string>("Order")
                .HasMaxLength(8)
                .HasColumnType("TEXT");

            b.Property<string>("ProfileNumber")
                .HasMaxLength(4)
                .HasColumnType("TEXT");

            b.Property<string>("RBPD")
                .HasMaxLength(8)
                .HasColumnType("TEXT");

            b.Property<string>("StartNodeDescription")
                .HasMaxLength(5)
                .HasColumnType("TEXT");

            b.Property<string>("StartNodeShort")
                .HasMaxLength(5)
                .HasColumnType("TEXT");

            b.Property<string>("Track")
                .HasColumnType("TEXT");

            b.Property<string>("TrackNumber")
                .HasMaxLength(4)
                .HasColumnType("TEXT");

            b.Property<string>("TrackNumberCargo")
                .HasMaxLength(25)
                .HasColumnType("TEXT");

            b.ToTable("WinLueSetting", (string)null);
        });

        // This second pass over the same entity names adds relationships. Entity Framework merges
        // repeated Entity calls for one type into a single configuration.
        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack", b =>
        {
            // The foreign key is required and cascades, so deleting a ClearRouteSetting deletes
            // all of its tracks.
            b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", "ClearRouteSetting")
                .WithMany("Tracks")
                .HasForeignKey("ClearRouteSettingID")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("ClearRouteSetting");
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", b =>
        {
            // The cascades form a chain: deleting a ProfileGroup removes its entries; each entry's
            // regions and their points; its section metadata; and every export entry that points
            // at it, together with that entry's annotations and their points.
            b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", "ProfileEntry")
                .WithMany("DeactivatedRegions")
                .HasForeignKey("ProfileEntryID")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("ProfileEntry");
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint", b =>
        {
            b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", "DeactivatedRegion")
                .WithMany("DeactivatedRegionsPoints")
                .HasForeignKey("DeactivatedRegionID")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("DeactivatedRegion");
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation", b =>
        {
            b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", "ExportEntry")
                .WithMany("DimensioningAnnotations")
                .HasForeignKey("ExportEntryID")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("ExportEntry");
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
        {
            // Deleting an export group deletes its export entries, and through them their
            // annotations.
            b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", "ExportGroup")
                .WithMany("ExportEntries")
                .HasForeignKey("ExportGroupID")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            // WithMany() has no navigation, so ProfileEntry has no collection of export entries.
            // The cascade still applies, however, so deleting a profile entry removes the export
            // entries that use it from every export group.
            b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", "ProfileEntry")
                .WithMany()
                .HasForeignKey("ProfileEntryID")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("ExportGroup");

            b.Navigation("ProfileEntry");
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", b =>
        {
            b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", "ExportEntry")
                .WithMany("PolyLineAnnotations")
                .HasForeignKey("ExportEntryID")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("ExportEntry");
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotationPoint", b =>
        {
            // Deleting a polyline annotation deletes all of its points through this required
            // foreign key.
            b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", "PolyLineAnnotation")
                .WithMany("PolyLineAnnotationPointPoints")
                .HasForeignKey("PolyLineAnnotationID")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("PolyLineAnnotation");
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
        {
            b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", "ProfileGroup")
                .WithMany("ProfileEntries")
                .HasForeignKey("ProfileGroupID")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("ProfileGroup");
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", b =>
        {
            // WithOne with the dependent type named in HasForeignKey makes SectionMetaData the
            // dependent side. Together with the unique index, this gives each profile entry at
            // most one metadata row.
            b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", "ProfileEntry")
                .WithOne("SectionMetaData")
                .HasForeignKey("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", "ProfileEntryID")
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            b.Navigation("ProfileEntry");
        });

        // These closing blocks declare the principal-side navigations, matching the names given in
        // WithMany and WithOne above. They add no columns.
        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", b =>
        {
            b.Navigation("DeactivatedRegionsPoints");
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
        {
            b.Navigation("DimensioningAnnotations");

            b.Navigation("PolyLineAnnotations");
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", b =>
        {
            b.Navigation("ExportEntries");
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", b =>
        {
            b.Navigation("PolyLineAnnotationPointPoints");
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
        {
            b.Navigation("DeactivatedRegions");

            b.Navigation("SectionMetaData");
        });

        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", b =>
        {
            b.Navigation("ProfileEntries");
        });

        // Tracks is the inverse of ClearRouteTrack.ClearRouteSetting, so a loaded
        // ClearRouteSetting can list its tracks.
        modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", b =>
        {
            b.Navigation("Tracks");
        });
    }
}
