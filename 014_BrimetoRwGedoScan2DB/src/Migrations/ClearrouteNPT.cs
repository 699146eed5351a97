/*
 * Adds four nullable TEXT columns to the ClearRouteSetting table when applied, drops the same four
 * when rolled back, and carries an in-memory description of the whole entity model as it stands
 * afterwards. EF Core's migrator calls Up when moving the database forward past this migration and
 * Down when moving back before it. The migration identifier in the attribute is recorded in the
 * migrations history table and fixes this step's place in that sequence. Up and Down mirror each
 * other column for column. BuildTargetModel never touches the database: it declares every entity,
 * then every relationship, then the inverse navigations.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Brimeto.Rw.GedoScan2.DB;

#nullable disable

namespace Brimeto.Rw.GedoScan2.DB.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20251125095027_ClearrouteNPT")]
    public partial class ClearrouteNPT : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only ClearRouteSetting changes. Setting uses table-per-concrete-type mapping (see
            // the model below), so that table itself holds the inherited SettingID, Name and
            // Description columns, and no other table is involved. DistanceBase is the only new
            // column with a default. SQLite writes a column's DEFAULT into every row already
            // present when the column is added, so settings saved before the upgrade read "K"
            // afterwards.
            migrationBuilder.AddColumn<string>(
                name: "DistanceBase",
                table: "ClearRouteSetting",
                type: "TEXT",
                nullable: true,
                defaultValue: "K");

            // No default here, so existing rows read NULL. The column must be nullable because
            // SQLite rejects ADD COLUMN for a NOT NULL column that has no non-null default.
            migrationBuilder.AddColumn<string>(
                name: "StructureCategory",
                table: "ClearRouteSetting",
                type: "TEXT",
                nullable: true);

            // Same shape as StructureCategory: nullable, no default, existing rows start as NULL.
            migrationBuilder.AddColumn<string>(
                name: "StructureSubCategory",
                table: "ClearRouteSetting",
                type: "TEXT",
                nullable: true);

            // Last of the four added columns. Like the previous two, it starts as NULL in every
            // existing row.
            migrationBuilder.AddColumn<string>(
                name: "TrackStructureID",
                table: "ClearRouteSetting",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up. None of the four columns is part of a key, index or relationship, so
            // the drop order has no effect. Values stored in them are discarded. Reapplying Up
            // later refills only DistanceBase, with "K"; the other three come back as NULL.
            migrationBuilder.DropColumn(
                name: "DistanceBase",
                table: "ClearRouteSetting");

            migrationBuilder.DropColumn(
                name: "StructureCategory",
                table: "ClearRouteSetting");

            migrationBuilder.DropColumn(
                name: "StructureSubCategory",
                table: "ClearRouteSetting");

            migrationBuilder.DropColumn(
                name: "TrackStructureID",
                table: "ClearRouteSetting");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Describes the model once Up has run, by entity name strings and Dictionary-typed
            // complex properties rather than the model classes themselves. The ProductVersion
            // annotation records the EF Core tooling version that produced this description.
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.6");

            // ClearRouteTrack's own key is an int, while its foreign key ClearRouteSettingID is a
            // long, matching the long SettingID it points at.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack", b =>
                {
                    // ValueGeneratedOnAdd on an INTEGER key lets SQLite assign the id at insert
                    // time. EF Core reads the new id back into the entity after SaveChanges. The
                    // same pattern applies to every ...ID key below.
                    b.Property<int>("ClearRouteTrackID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // int? properties map to nullable columns. Plain int and bool properties map
                    // to NOT NULL columns, so every row must carry CurveRadius, LineSpeed,
                    // Tolerance, TrackID, OrderNumber and IgnoreTrack.
                    b.Property<int?>("CantMinusTen")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CantPlusTen")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ClearRouteSettingID")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CurveRadius")
                        .HasColumnType("INTEGER");

                    // SQLite has no boolean type, so bool is stored as INTEGER 0 or 1.
                    b.Property<bool>("IgnoreTrack")
                        .HasColumnType("INTEGER");

                    b.Property<int>("LineSpeed")
                        .HasColumnType("INTEGER");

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

                    // A complex property has no table or key of its own. Its X and Y become two
                    // REAL columns on the ClearRouteTrack table, named by default after the
                    // property, such as LeftRail_X and LeftRail_Y. IsRequired makes the coordinate
                    // as a whole non-nullable.
                    b.ComplexProperty<Dictionary<string, object>>("LeftRail", "Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack.LeftRail#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });

                    // Same layout as LeftRail, giving a second required pair of REAL columns for
                    // RightRail.
                    b.ComplexProperty<Dictionary<string, object>>("RightRail", "Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack.RightRail#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });

                    b.HasKey("ClearRouteTrackID");

                    // Indexing the foreign key lets both reading one setting's tracks and
                    // cascading a setting's delete find the matching rows without scanning the
                    // whole table.
                    b.HasIndex("ClearRouteSettingID");

                    // The second argument is the schema. It is null because SQLite has no schemas.
                    b.ToTable("ClearRouteTrack", (string)null);
                });

            // EntryID and Type are plain columns with no relationship configured, so the database
            // does not check that EntryID matches any row.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", b =>
                {
                    b.Property<long>("DeactivatedRegionID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("EntryID")
                        .HasColumnType("INTEGER");

                    // HasDefaultValue(1) combined with ValueGeneratedOnAdd makes EF Core leave the
                    // column out of the INSERT while the property still holds int's default of 0,
                    // and the database then supplies 1. For example, a new region saved with
                    // EntryType 0 reads back as 1, while one saved with 2 stays 2.
                    b.Property<int>("EntryType")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(1);

                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.HasKey("DeactivatedRegionID");

                    b.ToTable("DeactivatedRegion", (string)null);
                });

            // Each row is one point of a deactivated region. Rows attach to their region through
            // DeactivatedRegionID and are deleted with it (relationship below).
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint", b =>
                {
                    b.Property<long>("DeactivatedRegionsPointID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("DeactivatedRegionID")
                        .HasColumnType("INTEGER");

                    // Stored as two required REAL columns on this table. There is no separate
                    // coordinate table.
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

            // Three required coordinates produce six REAL columns on each annotation row. Layer is
            // the only nullable column.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation", b =>
                {
                    b.Property<long>("DimensioningAnnotationID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("DimensioningDirection")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ExportEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsOrthogonal")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Layer")
                        .HasColumnType("TEXT");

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

                    // The index serves lookups and cascade deletes by ExportEntryID, the parent
                    // configured below.
                    b.HasIndex("ExportEntryID");

                    b.ToTable("DimensioningAnnotation", (string)null);
                });

            // ExportGroupID and ProfileEntryID are indexed foreign keys, configured as
            // relationships below. SettingsID is an ordinary column with no relationship, so no
            // cascade or existence check ties it to a settings table.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
                {
                    b.Property<long>("ExportEntryID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ExportGroupID")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<long>("SettingsID")
                        .HasColumnType("INTEGER");

                    b.HasKey("ExportEntryID");

                    b.HasIndex("ExportGroupID");

                    b.HasIndex("ProfileEntryID");

                    b.ToTable("ExportEntry", (string)null);
                });

            // Type is an int stored as INTEGER. SettingsID is again not configured as a foreign
            // key.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", b =>
                {
                    b.Property<long>("ExportGroupID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<long>("SettingsID")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.HasKey("ExportGroupID");

                    b.ToTable("ExportGroup", (string)null);
                });

            // Each row carries only its parent ExportEntryID and an optional Layer. Its vertices
            // live in PolyLineAnnotationPoint rows.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", b =>
                {
                    b.Property<long>("PolyLineAnnotationID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ExportEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Layer")
                        .HasColumnType("TEXT");

                    b.HasKey("PolyLineAnnotationID");

                    b.HasIndex("ExportEntryID");

                    b.ToTable("PolyLineAnnotation", (string)null);
                });

            // Each vertex row stores a required Bulge and a required coordinate, and belongs to
            // one PolyLineAnnotation through PolyLineAnnotationID.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotationPoint", b =>
                {
                    b.Property<long>("PolyLineAnnotationPointID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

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

            // SectionMetaDataID is an ordinary column here. The one-to-one link to SectionMetaData
            // is carried by SectionMetaData.ProfileEntryID instead (see below).
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
                {
                    b.Property<long>("ProfileEntryID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ProfileGroupID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SectionFile")
                        .HasColumnType("TEXT");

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

                    // IsStandard is a required flag stored as INTEGER 0 or 1.
                    b.Property<bool>("IsStandard")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.HasKey("ProfileGroupID");

                    b.ToTable("ProfileGroup", (string)null);
                });

            // Metadata for one profile entry, holding a measurement time, a track text and a
            // station.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", b =>
                {
                    b.Property<long>("SectionMetaDataID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The SQLite provider stores DateTime as TEXT. This one is NOT NULL, unlike
                    // the nullable DateTime? MeasurementDate in DxfSetting and WinLueSetting.
                    b.Property<DateTime>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Track")
                        .HasColumnType("TEXT");

                    // Two required columns on this table: IsOverLength as INTEGER and Station as
                    // REAL.
                    b.ComplexProperty<Dictionary<string, object>>("DbStation", "Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData.DbStation#DBStation", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<bool>("IsOverLength")
                                .HasColumnType("INTEGER");

                            b1.Property<double>("Station")
                                .HasColumnType("REAL");
                        });

                    b.HasKey("SectionMetaDataID");

                    // The unique index allows at most one SectionMetaData row per ProfileEntryID,
                    // which is what makes the relationship below one-to-one. Inserting a second
                    // row for the same profile entry fails with a constraint error.
                    b.HasIndex("ProfileEntryID")
                        .IsUnique();

                    b.ToTable("SectionMetaData", (string)null);
                });

            // ToTable(null) gives Setting no table of its own. UseTpcMappingStrategy copies
            // SettingID, Name and Description into each derived type's table, so a
            // ElroNorSetting, ClearRouteSetting, DxfSetting or WinLueSetting is stored as one row
            // in its own table, with no join to a base table.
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

            // HasMaxLength is recorded in the model. The columns are still plain TEXT, and SQLite
            // does not enforce a length on TEXT, so the database itself will accept, for example,
            // a Comment longer than 256 characters.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ElroNorSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    b.Property<string>("Code")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    b.Property<string>("Comment")
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    // Date is a required DateTime, stored as TEXT.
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

            // The four columns Up adds appear here among ClearRouteSetting's nullable string
            // properties. Distance, Latitude, Longitude and MeasurementDate are non-nullable, so
            // every row needs them.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    b.Property<string>("CaptureMethod")
                        .HasColumnType("TEXT");

                    b.Property<string>("CustomerID")
                        .HasColumnType("TEXT");

                    // double maps to SQLite REAL, as do Latitude and Longitude below.
                    b.Property<double>("Distance")
                        .HasColumnType("REAL");

                    b.Property<string>("DistanceBase")
                        .HasColumnType("TEXT");

                    b.Property<string>("EngineersLineReference")
                        .HasColumnType("TEXT");

                    b.Property<string>("FileExtension")
                        .HasColumnType("TEXT");

                    b.Property<string>("Keywords")
                        .HasColumnType("TEXT");

                    b.Property<double>("Latitude")
                        .HasColumnType("REAL");

                    b.Property<double>("Longitude")
                        .HasColumnType("REAL");

                    b.Property<DateTime>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("StructureCategory")
                        .HasColumnType("TEXT");

                    b.Property<string>("StructureSubCategory")
                        .HasColumnType("TEXT");

                    b.Property<string>("SystemKeyID")
                        .HasColumnType("TEXT");

                    b.Property<string>("TrackStructureID")
                        .HasColumnType("TEXT");

                    b.Property<string>("UniqueSystemID")
                        .HasColumnType("TEXT");

                    b.ToTable("ClearRouteSetting", (string)null);
                });

            // DxfSetting adds its own columns to the inherited SettingID, Name and Description in
            // a single table.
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

                    // Works like DeactivatedRegion.EntryType: a new setting saved with this value
                    // still at 0 gets 15 from the database. The two properties that follow
                    // likewise fall back to 5 and 15.
                    b.Property<int>("BatchExportHorizontalOffset")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(15);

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

                    // ClearanceType and CoordinateSystem are required ints stored as INTEGER.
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

                    // Nullable here, so a DxfSetting can be saved without a measurement date.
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

            // Most text columns here carry a model-only maximum length, which, as with
            // ElroNorSetting, SQLite does not enforce.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.WinLueSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    b.Property<string>("Area")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<int>("Bottleneck")
                        .HasColumnType("INTEGER");

                    // CaptureDate and MeasurementDate are both optional timestamps stored as TEXT.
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

            // Calling Entity again with a name already used adds to the existing definition rather
            // than declaring a second entity. Cascade means deleting a ClearRouteSetting deletes
            // all its tracks. IsRequired keeps ClearRouteSettingID NOT NULL, so a track always
            // belongs to a setting.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", "ClearRouteSetting")
                        .WithMany("Tracks")
                        .HasForeignKey("ClearRouteSettingID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ClearRouteSetting");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint", b =>
                {
                    // Deleting a DeactivatedRegion deletes its points. A point cannot exist
                    // without a region.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", "DeactivatedRegion")
                        .WithMany("DeactivatedRegionsPoints")
                        .HasForeignKey("DeactivatedRegionID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("DeactivatedRegion");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation", b =>
                {
                    // An annotation's required parent is an ExportEntry, and the annotation is
                    // deleted along with it.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", "ExportEntry")
                        .WithMany("DimensioningAnnotations")
                        .HasForeignKey("ExportEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ExportEntry");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
                {
                    // ExportEntry has two required parents, and deleting either one removes it.
                    // For example, deleting a ProfileGroup removes its ProfileEntries. Each of
                    // those takes its SectionMetaData and every ExportEntry that points at it, and
                    // those in turn take their DimensioningAnnotations and PolyLineAnnotations
                    // along with the annotation points.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", "ExportGroup")
                        .WithMany("ExportEntries")
                        .HasForeignKey("ExportGroupID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // WithMany() with no argument means ProfileEntry has no collection navigation
                    // back to its ExportEntries. The cascade still applies.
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
                    // Same shape as the DimensioningAnnotation relationship: a required
                    // ExportEntry parent with cascade delete.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", "ExportEntry")
                        .WithMany("PolyLineAnnotations")
                        .HasForeignKey("ExportEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ExportEntry");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotationPoint", b =>
                {
                    // Removing a PolyLineAnnotation removes all its vertex rows through this
                    // cascade.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", "PolyLineAnnotation")
                        .WithMany("PolyLineAnnotationPointPoints")
                        .HasForeignKey("PolyLineAnnotationID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("PolyLineAnnotation");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
                {
                    // ProfileEntry rows belong to one ProfileGroup and are removed with it, which
                    // starts the cascade traced at ExportEntry.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", "ProfileGroup")
                        .WithMany("ProfileEntries")
                        .HasForeignKey("ProfileGroupID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProfileGroup");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", b =>
                {
                    // Naming SectionMetaData in HasForeignKey makes it the dependent side, so
                    // ProfileEntry is the principal and deleting a ProfileEntry deletes its
                    // SectionMetaData.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", "ProfileEntry")
                        .WithOne("SectionMetaData")
                        .HasForeignKey("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", "ProfileEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProfileEntry");
                });

            // These closing blocks declare the principal-side navigations, the inverse ends of the
            // relationships configured above. They add no columns.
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
                    // SectionMetaData is a single reference rather than a collection, because the
                    // relationship is one-to-one.
                    b.Navigation("SectionMetaData");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", b =>
                {
                    b.Navigation("ProfileEntries");
                });

            // Tracks is the collection through which a ClearRouteSetting reaches its
            // ClearRouteTrack rows, the inverse of ClearRouteTrack.ClearRouteSetting.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", b =>
                {
                    b.Navigation("Tracks");
                });
#pragma warning restore 612, 618
        }
    }
}
