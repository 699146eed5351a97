/*
 * Adds a non-null integer DimensioningDirection column to the DimensioningAnnotation table,
 * removes it again on rollback, and describes the full SQLite-backed model as it stands once the
 * column exists. Up and Down are the only operations that change the schema. BuildTargetModel only
 * declares entities, columns, keys, indexes and relationships, and it touches no data. In that
 * model, profile groups own profile entries, and profile entries own deactivated regions, one
 * metadata row and export entries. Export entries own dimensioning and polyline annotations, and
 * every one of these links cascades on delete. Settings use one table per concrete settings type.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Brimeto.Rw.GedoScan2.DB;

#nullable disable

namespace Brimeto.Rw.GedoScan2.DB.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20241007094541_DimensioningDirection")]
    public class DimensioningDirection : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite only lets a NOT NULL column be added to an existing table when it has a
            // non-null default, so defaultValue 0 is required here. Every DimensioningAnnotation
            // row already present gets 0. The model below declares no default of its own, so later
            // inserts always send the entity's value.
            migrationBuilder.AddColumn<int>(
                name: "DimensioningDirection",
                table: "DimensioningAnnotation",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored direction. Running Down and then Up again
            // therefore does not bring back earlier values: each row returns with 0 from the
            // default in Up.
            migrationBuilder.DropColumn(
                name: "DimensioningDirection",
                table: "DimensioningAnnotation");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.0");

            // Entities are named by their full type name and built as Dictionary<string, object>
            // property bags, so this description does not depend on the current model classes.
            // ClearRouteTrack holds one row per track of a ClearRouteSetting.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack", b =>
                {
                    // The database assigns this key on insert. Unlike most other keys in the model
                    // it is an int, not a long.
                    b.Property<int>("ClearRouteTrackID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Nullable int? properties map to NULL-able columns, while plain int, long,
                    // double and bool properties such as CurveRadius become NOT NULL. SQLite has
                    // no boolean type, so bool values are stored as INTEGER 0 or 1.
                    b.Property<int?>("CantMinusTen")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CantPlusTen")
                        .HasColumnType("INTEGER");

                    // Foreign key to the owning ClearRouteSetting. The relationship itself, with
                    // its cascade delete, is declared in the later ClearRouteTrack block.
                    b.Property<long>("ClearRouteSettingID")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CurveRadius")
                        .HasColumnType("INTEGER");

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

                    b.HasKey("ClearRouteTrackID");

                    // This index on the foreign key serves both loading a setting's tracks and the
                    // cascade delete that removes them.
                    b.HasIndex("ClearRouteSettingID");

                    // The second argument is the schema, and null keeps the default; SQLite has no
                    // schemas.
                    b.ToTable("ClearRouteTrack", (string)null);

                    // LeftRail is a complex property, not an entity. Its X and Y become REAL
                    // columns in the ClearRouteTrack table itself, named LeftRail_X and LeftRail_Y
                    // by convention, and it has no key or table of its own.
                    b.ComplexProperty<System.Collections.Generic.Dictionary<string, object>>("LeftRail", "Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack.LeftRail#DBCoordinate2D", b1 =>
                        {
                            // IsRequired makes the coordinate mandatory, so both of its REAL
                            // columns are NOT NULL and every track row carries a value.
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });

                    // RightRail reuses the same DBCoordinate2D shape with its own pair of columns,
                    // so each track row stores two independent X/Y points.
                    b.ComplexProperty<System.Collections.Generic.Dictionary<string, object>>("RightRail", "Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack.RightRail#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });
                });

            // A DeactivatedRegion belongs to one ProfileEntry. The region row stores only its key,
            // its parent key and Type, while its coordinates live in DeactivatedRegionsPoint rows.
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

            // Each point row links back to one DeactivatedRegion and holds a single coordinate in
            // its DbCoordinate_X and DbCoordinate_Y columns. The table has no ordering column.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint", b =>
                {
                    b.Property<long>("DeactivatedRegionsPointID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("DeactivatedRegionID")
                        .HasColumnType("INTEGER");

                    b.HasKey("DeactivatedRegionsPointID");

                    b.HasIndex("DeactivatedRegionID");

                    b.ToTable("DeactivatedRegionsPoint", (string)null);

                    b.ComplexProperty<System.Collections.Generic.Dictionary<string, object>>("DbCoordinate", "Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint.DbCoordinate#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });
                });

            // DimensioningAnnotation is the entity this migration changes. Each row belongs to one
            // ExportEntry and stores two point coordinates, a text position, Color, Layer,
            // IsOrthogonal and now DimensioningDirection.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation", b =>
                {
                    b.Property<long>("DimensioningAnnotationID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // String properties without IsRequired map to NULL-able TEXT columns, so Color
                    // and Layer may be absent.
                    b.Property<string>("Color")
                        .HasColumnType("TEXT");

                    // This is the property that Up adds, stored in a NOT NULL INTEGER column. The
                    // model sets no default, so a new annotation saved without setting it stores
                    // the int default 0, the same value that existing rows received in Up.
                    b.Property<int>("DimensioningDirection")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ExportEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsOrthogonal")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Layer")
                        .HasColumnType("TEXT");

                    b.HasKey("DimensioningAnnotationID");

                    b.HasIndex("ExportEntryID");

                    b.ToTable("DimensioningAnnotation", (string)null);

                    // The three required coordinates flatten into six REAL columns of the
                    // annotation row, such as FirstPointCoordinate_X and FirstPointCoordinate_Y,
                    // so reading an annotation needs no join.
                    b.ComplexProperty<System.Collections.Generic.Dictionary<string, object>>("FirstPointCoordinate", "Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation.FirstPointCoordinate#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });

                    b.ComplexProperty<System.Collections.Generic.Dictionary<string, object>>("SecondPointCoordinate", "Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation.SecondPointCoordinate#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });

                    b.ComplexProperty<System.Collections.Generic.Dictionary<string, object>>("TextCoordinate", "Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation.TextCoordinate#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });
                });

            // ExportEntry places one ProfileEntry into one ExportGroup and is the parent of both
            // annotation kinds. Deleting either its group or its profile entry deletes it through
            // cascade.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
                {
                    b.Property<long>("ExportEntryID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ExportGroupID")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    // No relationship is configured for SettingsID in this model, here or on
                    // ExportGroup, so it is a plain column. The database neither checks that a
                    // matching setting exists nor removes entries when a setting is deleted.
                    b.Property<long>("SettingsID")
                        .HasColumnType("INTEGER");

                    b.Property<double>("VectorizationAlgorithm")
                        .HasColumnType("REAL");

                    b.Property<double>("VectorizationFactor")
                        .HasColumnType("REAL");

                    b.HasKey("ExportEntryID");

                    b.HasIndex("ExportGroupID");

                    b.HasIndex("ProfileEntryID");

                    b.ToTable("ExportEntry", (string)null);
                });

            // ExportGroup has no foreign key of its own and sits at the top of the export tree.
            // Removing a group cascades to its entries and from there to every annotation and
            // annotation point beneath them.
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

            // A PolyLineAnnotation belongs to one ExportEntry and keeps its vertices in
            // PolyLineAnnotationPoint rows. Like DimensioningAnnotation, it carries Color and
            // Layer as nullable TEXT.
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

                    b.Property<double>("Bulge")
                        .HasColumnType("REAL");

                    b.Property<long>("PolyLineAnnotationID")
                        .HasColumnType("INTEGER");

                    b.HasKey("PolyLineAnnotationPointID");

                    b.HasIndex("PolyLineAnnotationID");

                    b.ToTable("PolyLineAnnotationPoint", (string)null);

                    // Each vertex row stores one coordinate in Coordinate_X and Coordinate_Y, next
                    // to its Bulge value. As with region points, no ordering column is stored.
                    b.ComplexProperty<System.Collections.Generic.Dictionary<string, object>>("Coordinate", "Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotationPoint.Coordinate#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });
                });

            // ProfileEntry is the hub of the model. It belongs to a ProfileGroup and is referenced
            // by deactivated regions, by at most one SectionMetaData row and by export entries,
            // all of which cascade from it.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
                {
                    b.Property<long>("ProfileEntryID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ProfileGroupID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SectionFile")
                        .HasColumnType("TEXT");

                    // SectionMetaDataID is an ordinary column, not a foreign key. The one-to-one
                    // link runs the other way through SectionMetaData.ProfileEntryID, so the
                    // database does not check this value.
                    b.Property<long>("SectionMetaDataID")
                        .HasColumnType("INTEGER");

                    b.HasKey("ProfileEntryID");

                    b.HasIndex("ProfileGroupID");

                    b.ToTable("ProfileEntry", (string)null);
                });

            // ProfileGroup has no parent, and deleting one starts the longest cascade in the
            // model.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", b =>
                {
                    b.Property<long>("ProfileGroupID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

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

                    // SQLite has no date type, so DateTime values are stored as TEXT. The provider
                    // writes and parses them as strings.
                    b.Property<DateTime>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Track")
                        .HasColumnType("TEXT");

                    b.HasKey("SectionMetaDataID");

                    // The unique index allows at most one SectionMetaData row per ProfileEntry,
                    // which makes the relationship below one-to-one. Inserting a second row for
                    // the same entry fails with a constraint error.
                    b.HasIndex("ProfileEntryID")
                        .IsUnique();

                    b.ToTable("SectionMetaData", (string)null);

                    // DbStation flattens into a DbStation_IsOverLength column (INTEGER 0 or 1) and
                    // a DbStation_Station column (REAL) in the SectionMetaData table.
                    b.ComplexProperty<System.Collections.Generic.Dictionary<string, object>>("DbStation", "Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData.DbStation#DBStation", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<bool>("IsOverLength")
                                .HasColumnType("INTEGER");

                            b1.Property<double>("Station")
                                .HasColumnType("REAL");
                        });
                });

            // Setting is the base of four settings types mapped table-per-concrete-type.
            // ToTable(null) gives the base no table, and each derived table repeats SettingID,
            // Name and Description next to its own columns. A query over Setting therefore reads
            // across all four tables, so a SettingID identifies one setting only if it is unique
            // across them.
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
                    // HasBaseType ties this type to Setting, and it gets its own table, so no
                    // discriminator column exists and rows of different settings types never share
                    // a table.
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    // HasMaxLength declares a TEXT length, here 3 characters for Code. SQLite does
                    // not enforce declared lengths, so a longer string is still stored unless the
                    // writing code limits it.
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

            // ClearRouteSetting is the parent of ClearRouteTrack rows through its Tracks
            // collection. It stores its own non-null MeasurementDate, separate from the dates kept
            // by other settings types.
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

            // DxfSetting holds several Apply... flags, distances and file path strings in one
            // table. The three BatchExport columns below are the only columns in the model that
            // carry database defaults.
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

                    // ValueGeneratedOnAdd together with HasDefaultValue(15) lets the database
                    // supply 15 when an insert leaves this column out. Entity Framework Core
                    // leaves it out when the property still holds the int default 0, so saving 0
                    // stores 15 instead.
                    b.Property<int>("BatchExportHorizontalOffset")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(15);

                    // The same rule applies here: a new DxfSetting saved with
                    // BatchExportMaxColumns still at 0 is stored with 5.
                    b.Property<int>("BatchExportMaxColumns")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(5);

                    // As with the horizontal offset, a value of 0 on insert becomes 15. Any
                    // non-zero value is written as given.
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

            // WinLueSetting combines length-limited TEXT fields with nullable dates. As with
            // ElroNorSetting, SQLite does not check the declared lengths.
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

                    // MeasurementDate is nullable here, as it is on DxfSetting, while
                    // ClearRouteSetting declares it NOT NULL.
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

            // This second pass over the entities declares relationships after every entity exists,
            // so each HasOne can name its principal type. Every relationship in the model is
            // required and cascades on delete.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack", b =>
                {
                    // ClearRouteSettingID must name an existing row in the ClearRouteSetting
                    // table. Deleting that setting deletes every track in its Tracks collection.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", "ClearRouteSetting")
                        .WithMany("Tracks")
                        .HasForeignKey("ClearRouteSettingID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ClearRouteSetting");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", b =>
                {
                    // Deleting one ProfileEntry removes its DeactivatedRegion rows, and each of
                    // those removes its DeactivatedRegionsPoint rows through the next
                    // relationship.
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
                    // This is the relationship of the table that Up alters. Annotations, including
                    // their new direction value, are deleted together with their ExportEntry.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", "ExportEntry")
                        .WithMany("DimensioningAnnotations")
                        .HasForeignKey("ExportEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ExportEntry");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
                {
                    // ExportEntry depends on two parents and cascades from both. Removing either
                    // the ExportGroup or the ProfileEntry deletes the entry and then its
                    // annotations.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", "ExportGroup")
                        .WithMany("ExportEntries")
                        .HasForeignKey("ExportGroupID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // WithMany() without a name gives ProfileEntry no collection navigation back
                    // to its export entries. The link can only be followed from ExportEntry.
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
                    // The collection on PolyLineAnnotation is named PolyLineAnnotationPointPoints,
                    // and loading a polyline's vertices goes through that exact name.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", "PolyLineAnnotation")
                        .WithMany("PolyLineAnnotationPointPoints")
                        .HasForeignKey("PolyLineAnnotationID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("PolyLineAnnotation");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
                {
                    // This is the top of the profile cascade. Deleting a ProfileGroup deletes its
                    // ProfileEntries and, through them, their DeactivatedRegions and points, their
                    // SectionMetaData row, and every ExportEntry built on them with all of its
                    // annotations.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", "ProfileGroup")
                        .WithMany("ProfileEntries")
                        .HasForeignKey("ProfileGroupID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProfileGroup");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", b =>
                {
                    // HasForeignKey names the dependent type because in a one-to-one either side
                    // could hold the key. Here SectionMetaData holds ProfileEntryID, so deleting a
                    // ProfileEntry deletes its metadata row and not the reverse.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", "ProfileEntry")
                        .WithOne("SectionMetaData")
                        .HasForeignKey("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", "ProfileEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProfileEntry");
                });

            // The remaining blocks register the navigations on the principal side, so both ends of
            // each relationship declared above are known to the model.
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
                    // ProfileEntry carries a DeactivatedRegions collection but only a single
                    // SectionMetaData reference, which matches the unique index on
                    // SectionMetaData.ProfileEntryID.
                    b.Navigation("DeactivatedRegions");

                    b.Navigation("SectionMetaData");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", b =>
                {
                    b.Navigation("ProfileEntries");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", b =>
                {
                    // Tracks is the collection that the ClearRouteTrack relationship names in
                    // WithMany, which closes that relationship from the settings side.
                    b.Navigation("Tracks");
                });
#pragma warning restore 612, 618
        }
    }
}
