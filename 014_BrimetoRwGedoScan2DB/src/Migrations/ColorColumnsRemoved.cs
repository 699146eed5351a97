/*
 * Removes the Color text column from the PolyLineAnnotation and DimensioningAnnotation tables and
 * records the complete data model that results. Up and Down are opposite schema steps run by the
 * Entity Framework Core migrations runner. BuildTargetModel never touches the database: it
 * describes tables, keys, indexes, complex properties and cascade relationships so the tooling can
 * compare later model changes against this state. Up throws away every stored colour, and Down
 * only brings the columns back empty. The entities form trees rooted at ProfileGroup, ExportGroup
 * and the Setting hierarchy, and nearly every child row is deleted together with its parent.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Brimeto.Rw.GedoScan2.DB.Migrations;

#nullable disable

namespace Brimeto.Rw.GedoScan2.DB.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to DatabaseContext. The Migration attribute
    /// supplies the identifier that is written to the migrations history table once Up succeeds.
    /// Migrations run in the order of these identifiers, so changing it changes when this one runs
    /// and whether an already migrated database treats it as applied.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20241107125513_ColorColumnsRemoved")]
    public class ColorColumnsRemoved : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes every stored colour for polyline annotations. Nothing
            // here copies the values elsewhere, so Down cannot recover them.
            migrationBuilder.DropColumn(
                name: "Color",
                table: "PolyLineAnnotation");

            // This is the same step for dimensioning annotations. The two drops touch different
            // tables and do not depend on each other, so their order does not matter.
            migrationBuilder.DropColumn(
                name: "Color",
                table: "DimensioningAnnotation");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down re-creates the column as nullable TEXT so that existing rows can take it
            // without a default. Every such row therefore reads back NULL, not the colour it held
            // before Up ran.
            migrationBuilder.AddColumn<string>(
                name: "Color",
                table: "PolyLineAnnotation",
                type: "TEXT",
                nullable: true);

            // This matches the polyline step for the dimensioning table. After Down, anything that
            // reads Color must accept NULL for rows that existed before.
            migrationBuilder.AddColumn<string>(
                name: "Color",
                table: "DimensioningAnnotation",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The tooling reads this model as the schema the migration ends with, so it must agree
            // with what Up produces; here that means neither annotation has a Color property.
            // ProductVersion records the Entity Framework Core version string the model was built
            // with.
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.0");

            // Entities are named by full type-name strings and built through property bags, so
            // this model does not depend on the current model classes. Renaming a class later
            // leaves these strings as they are.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack", b =>
                {
                    // This key is an int, while the other keys in the model are long.
                    // ValueGeneratedOnAdd lets SQLite assign the key when a row is inserted with
                    // the default value 0.
                    b.Property<int>("ClearRouteTrackID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The nullable int properties (CantMinusTen, CantPlusTen, RadiusMinusTen,
                    // RadiusPlusTen, VerticalRadius) become nullable columns. Plain int properties
                    // such as CurveRadius, LineSpeed and Tolerance become NOT NULL columns.
                    b.Property<int?>("CantMinusTen")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CantPlusTen")
                        .HasColumnType("INTEGER");

                    // This is the foreign key to the ClearRouteSetting that owns the track. The
                    // relationship is configured further down, and deleting the setting removes
                    // its tracks.
                    b.Property<long>("ClearRouteSettingID")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CurveRadius")
                        .HasColumnType("INTEGER");

                    // SQLite has no boolean type, so bool properties like IgnoreTrack are stored
                    // as INTEGER 0 or 1.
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

                    // A complex property has no table or key of its own. Its X and Y values are
                    // stored as REAL columns of the ClearRouteTrack table itself. The second
                    // string names the DBCoordinate2D complex type as seen from this property.
                    b.ComplexProperty<Dictionary<string, object>>("LeftRail", "Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack.LeftRail#DBCoordinate2D", b1 =>
                        {
                            // Complex properties must be required in Entity Framework Core 8.
                            // Because X and Y are non-nullable doubles, both rail coordinate
                            // columns hold a value in every row.
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });

                    b.ComplexProperty<Dictionary<string, object>>("RightRail", "Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack.RightRail#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });

                    // ClearRouteTrackID alone is the primary key, so the database puts no
                    // uniqueness rule on OrderNumber or TrackID. Two tracks of the same setting
                    // may share either value.
                    b.HasKey("ClearRouteTrackID");

                    // Indexing the foreign key lets the database find all tracks of one setting,
                    // for loading or for a cascade delete, without scanning the whole table.
                    b.HasIndex("ClearRouteSettingID");

                    // The null cast selects the overload that takes a schema, and passing null
                    // leaves the schema unset.
                    b.ToTable("ClearRouteTrack", (string)null);
                });

            // A DeactivatedRegion belongs to one ProfileEntry and owns rows in
            // DeactivatedRegionsPoint. Type is stored as a plain integer, and the database does
            // not check its range.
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

            // Each point row refers to its region through DeactivatedRegionID and holds one
            // coordinate. A region with n points therefore has n rows in this table.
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

            // After Up, a dimensioning annotation keeps its direction, its orthogonal flag, its
            // layer name and three coordinates. Color no longer appears, which is what makes this
            // model match the dropped column.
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

                    // All three coordinate complex properties use DBCoordinate2D and are flattened
                    // into this table. That gives six REAL columns: X and Y for the first point,
                    // for the second point and for the text position.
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

            // ExportEntry places one ProfileEntry into one ExportGroup and is the parent of both
            // annotation kinds. Both of its foreign keys are indexed.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
                {
                    b.Property<long>("ExportEntryID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ExportGroupID")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    // No relationship is configured for SettingsID, so it is a plain INTEGER
                    // column. The database neither checks it against a settings table nor deletes
                    // the row along with one. The same holds for ExportGroup.SettingsID.
                    b.Property<long>("SettingsID")
                        .HasColumnType("INTEGER");

                    b.HasKey("ExportEntryID");

                    b.HasIndex("ExportGroupID");

                    b.HasIndex("ProfileEntryID");

                    b.ToTable("ExportEntry", (string)null);
                });

            // ExportGroup is a root entity with no foreign keys. Its Name is nullable TEXT and its
            // Type is a plain integer.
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

            // With Color gone, a polyline annotation keeps only its export entry and its layer
            // name. Its geometry lives in PolyLineAnnotationPoint rows.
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

            // Each vertex of a polyline is its own row, linked by PolyLineAnnotationID, with one
            // DBCoordinate2D flattened into the row.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotationPoint", b =>
                {
                    b.Property<long>("PolyLineAnnotationPointID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Bulge is stored next to each vertex as a REAL with no constraint, so any
                    // double value, including 0, is accepted.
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

            // ProfileEntry sits under ProfileGroup. It is the parent of deactivated regions and
            // section metadata, and, through a one-way link, of export entries.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
                {
                    b.Property<long>("ProfileEntryID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ProfileGroupID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SectionFile")
                        .HasColumnType("TEXT");

                    // SectionMetaDataID is only a plain column here. The one-to-one link is
                    // carried by SectionMetaData.ProfileEntryID, so the database does not check
                    // this value.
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

                    // DateTime maps to TEXT in SQLite, so the measurement date is stored as a
                    // string.
                    b.Property<DateTime>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Track")
                        .HasColumnType("TEXT");

                    // DbStation is a required complex property of type DBStation. It is stored as
                    // two columns of this table: an INTEGER for IsOverLength and a REAL for
                    // Station.
                    b.ComplexProperty<Dictionary<string, object>>("DbStation", "Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData.DbStation#DBStation", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<bool>("IsOverLength")
                                .HasColumnType("INTEGER");

                            b1.Property<double>("Station")
                                .HasColumnType("REAL");
                        });

                    b.HasKey("SectionMetaDataID");

                    // The unique index makes the relationship one-to-one. SQLite rejects a second
                    // SectionMetaData row for the same ProfileEntryID with a constraint error.
                    b.HasIndex("ProfileEntryID")
                        .IsUnique();

                    b.ToTable("SectionMetaData", (string)null);
                });

            // Setting is the base type of four setting types and holds the columns they share:
            // key, name and description.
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

                    // The base type gets no table. Under the TPC strategy set below, each concrete
                    // derived type gets its own table that repeats SettingID, Name and
                    // Description.
                    b.ToTable((string)null);

                    // Because the key belongs to the whole hierarchy, a SettingID must be unique
                    // across ElroNorSetting, ClearRouteSetting, DxfSetting and WinLueSetting
                    // taken together. A query over Setting combines all four tables with UNION
                    // ALL.
                    b.UseTpcMappingStrategy();
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ElroNorSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    // HasMaxLength on TEXT properties, such as 3 for Code and 256 for Comment, is
                    // recorded in the model only. SQLite stores TEXT of any length, so the
                    // database neither cuts nor rejects a longer value.
                    b.Property<string>("Code")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    b.Property<string>("Comment")
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    // Date is a non-nullable DateTime, so every ElroNorSetting row carries a
                    // value.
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

            // ClearRouteSetting adds capture details and is the parent of ClearRouteTrack rows
            // through its Tracks navigation. Distance is a non-nullable REAL, so a setting that
            // never had it assigned stores 0.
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

                    // MeasurementDate is required here, while DxfSetting and WinLueSetting declare
                    // it as nullable. Under TPC each of these columns lives in its own table, so
                    // the three do not affect each other.
                    b.Property<DateTime>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("SystemKeyID")
                        .HasColumnType("TEXT");

                    b.Property<string>("UniqueSystemID")
                        .HasColumnType("TEXT");

                    b.ToTable("ClearRouteSetting", (string)null);
                });

            // DxfSetting holds export options. The five Apply flags are stored as INTEGER
            // booleans, and the distance and level values are unconstrained REAL columns.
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

                    // ValueGeneratedOnAdd with a database default makes Entity Framework Core
                    // leave the column out of the insert when the property still holds the CLR
                    // default. A new DxfSetting with BatchExportHorizontalOffset left at 0 is
                    // saved as 15. Setting it to 0 on purpose also gives 15, while 20 is stored as
                    // 20.
                    b.Property<int>("BatchExportHorizontalOffset")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(15);

                    // The same rule applies with a default of 5. A row can only end up with 0
                    // columns by updating it after the insert.
                    b.Property<int>("BatchExportMaxColumns")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(5);

                    // The vertical offset follows the same rule with a default of 15, the same as
                    // the horizontal offset.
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

                    // MeasurementDate is nullable for DxfSetting, so an export setting may have no
                    // date at all.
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

            // WinLueSetting maps to its own table. Most of its text fields carry length limits,
            // such as 4 for DBRouteName and 25 for TrackNumberCargo, and like the others these are
            // model metadata only.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.WinLueSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    b.Property<string>("Area")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    // Bottleneck, Database and DirectionSign are non-nullable integers with no
                    // range check, so 0 is stored when they are not set.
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

            // Relationships are declared in a second pass, after every entity and its properties
            // exist in the model. Deleting a ClearRouteSetting cascades to its tracks, and
            // IsRequired makes ClearRouteSettingID NOT NULL.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", "ClearRouteSetting")
                        .WithMany("Tracks")
                        .HasForeignKey("ClearRouteSettingID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ClearRouteSetting");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", "ProfileEntry")
                        .WithMany("DeactivatedRegions")
                        .HasForeignKey("ProfileEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProfileEntry");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint", b =>
                {
                    // Together with the previous block this forms a cascade chain. Deleting a
                    // ProfileEntry removes its regions, and each removed region takes its points
                    // with it.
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
                    // ExportEntry has two required parents. Deleting either the ExportGroup or the
                    // ProfileEntry deletes the entry. Through the annotation relationships below,
                    // that also deletes its polylines, their points and its dimensions.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", "ExportGroup")
                        .WithMany("ExportEntries")
                        .HasForeignKey("ExportGroupID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // WithMany() with no name means ProfileEntry has no collection of its export
                    // entries. The link can only be navigated from ExportEntry, but the cascade
                    // still runs from ProfileEntry.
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
                    // Polyline vertices are reached through the navigation named
                    // PolyLineAnnotationPointPoints. The same name is registered again in the
                    // navigation block near the end.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", "PolyLineAnnotation")
                        .WithMany("PolyLineAnnotationPointPoints")
                        .HasForeignKey("PolyLineAnnotationID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("PolyLineAnnotation");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
                {
                    // A deleted ProfileGroup therefore reaches every table below it: its entries,
                    // their regions and region points, their section metadata, the export entries
                    // that use them, and those entries' annotations and polyline points.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", "ProfileGroup")
                        .WithMany("ProfileEntries")
                        .HasForeignKey("ProfileGroupID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProfileGroup");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", b =>
                {
                    // For a one-to-one relationship the dependent side must be named, so this
                    // overload of HasForeignKey states that SectionMetaData is the table holding
                    // ProfileEntryID.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", "ProfileEntry")
                        .WithOne("SectionMetaData")
                        .HasForeignKey("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", "ProfileEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProfileEntry");
                });

            // The closing blocks only register navigations on the principal side. Each name pairs
            // with the WithMany or WithOne name used in the relationship blocks above.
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

                    // SectionMetaData is a single reference rather than a collection, matching the
                    // WithOne side of the unique relationship.
                    b.Navigation("SectionMetaData");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", b =>
                {
                    b.Navigation("ProfileEntries");
                });

            // Tracks is the collection that pairs with ClearRouteTrack.ClearRouteSetting, and it
            // completes the model.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", b =>
                {
                    b.Navigation("Tracks");
                });
#pragma warning restore 612, 618
        }
    }
}
