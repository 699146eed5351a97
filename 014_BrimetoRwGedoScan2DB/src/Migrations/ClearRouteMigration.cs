/*
 * Extends a SQLite database with a ClearRouteSetting table and a ClearRouteTrack table, where each
 * track row belongs to one setting, and then describes the complete entity model as it stands
 * after that change. Up creates the parent table before the child so that the child's foreign key
 * has a table to reference, and Down drops them in the reverse order. BuildTargetModel issues no
 * SQL. It rebuilds, by string type names, every entity, key, index and relationship, including the
 * table-per-concrete-type hierarchy under Setting, of which ClearRouteSetting is one branch. The
 * columns created in Up and the ClearRouteSetting and ClearRouteTrack entries in BuildTargetModel
 * must describe the same shape.
 */
namespace Brimeto.Rw.GedoScan2.DB.Migrations
{
    using System;
    using System.Collections.Generic;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <summary>
    /// The DbContext attribute ties this migration to DatabaseContext. The Migration attribute
    /// gives the identifier EF Core sorts by and records in its history table once the step is
    /// applied, so changing that string makes an already-migrated database see this step as pending
    /// again.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20240619131532_ClearRouteMigration")]
    public class ClearRouteMigration : Migration
    {
        /// <summary>
        /// Runs in three steps: create the settings table, then the track table that references it,
        /// then an index on the referencing column. CreateTable emits a plain CREATE TABLE, so this
        /// step fails on a database that already holds either table.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ClearRouteSetting holds both the columns inherited from Setting (SettingID, Name,
            // Description) and its own. Setting uses table-per-concrete-type mapping and has no
            // table of its own. String columns are nullable, while Distance and MeasurementDate
            // are value types and therefore NOT NULL, so every insert must supply them. The
            // Sqlite:Autoincrement annotation makes SettingID an INTEGER PRIMARY KEY
            // AUTOINCREMENT, so SQLite never hands out an ID again after its row is deleted.
            migrationBuilder.CreateTable(
                name: "ClearRouteSetting",
                columns: table => new
                {
                    SettingID = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    SystemKeyID = table.Column<string>(type: "TEXT", nullable: true),
                    CustomerID = table.Column<string>(type: "TEXT", nullable: true),
                    UniqueSystemID = table.Column<string>(type: "TEXT", nullable: true),
                    CaptureMethod = table.Column<string>(type: "TEXT", nullable: true),
                    EngineersLineReference = table.Column<string>(type: "TEXT", nullable: true),
                    Keywords = table.Column<string>(type: "TEXT", nullable: true),
                    Distance = table.Column<double>(type: "REAL", nullable: false),
                    MeasurementDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FileExtension = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // SettingID alone is the primary key, and ClearRouteTrack rows point at it
                    // through ClearRouteSettingID.
                    table.PrimaryKey("PK_ClearRouteSetting", x => x.SettingID);
                });

            // Must come after ClearRouteSetting because its foreign key names that table. The
            // track key is an int, while ClearRouteSettingID is a long to match SettingID.
            // OrderNumber, TrackID, Tolerance, LineSpeed and CurveRadius are required integers.
            // RadiusMinusTen, RadiusPlusTen, CantMinusTen, CantPlusTen and VerticalRadius are
            // nullable, so a missing value is stored as NULL rather than zero. IgnoreTrack is a
            // bool kept in an INTEGER column as 0 or 1.
            migrationBuilder.CreateTable(
                name: "ClearRouteTrack",
                columns: table => new
                {
                    ClearRouteTrackID = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    OrderNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    TrackID = table.Column<int>(type: "INTEGER", nullable: false),
                    Tolerance = table.Column<int>(type: "INTEGER", nullable: false),
                    LineSpeed = table.Column<int>(type: "INTEGER", nullable: false),
                    CurveRadius = table.Column<int>(type: "INTEGER", nullable: false),
                    IgnoreTrack = table.Column<bool>(type: "INTEGER", nullable: false),
                    RadiusMinusTen = table.Column<int>(type: "INTEGER", nullable: true),
                    RadiusPlusTen = table.Column<int>(type: "INTEGER", nullable: true),
                    CantMinusTen = table.Column<int>(type: "INTEGER", nullable: true),
                    CantPlusTen = table.Column<int>(type: "INTEGER", nullable: true),
                    VerticalRadius = table.Column<int>(type: "INTEGER", nullable: true),
                    ClearRouteSettingID = table.Column<long>(type: "INTEGER", nullable: false),
                    LeftRail_X = table.Column<double>(type: "REAL", nullable: false),
                    LeftRail_Y = table.Column<double>(type: "REAL", nullable: false),
                    RightRail_X = table.Column<double>(type: "REAL", nullable: false),
                    RightRail_Y = table.Column<double>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    // There is no unique constraint over ClearRouteSettingID and OrderNumber, so
                    // the database lets two tracks of one setting share an OrderNumber.
                    table.PrimaryKey("PK_ClearRouteTrack", x => x.ClearRouteTrackID);
                    // Cascade delete removes all of a setting's tracks when that ClearRouteSetting
                    // row is deleted. While SQLite foreign-key enforcement is on for the
                    // connection, a track cannot be inserted with a ClearRouteSettingID that
                    // matches no setting.
                    table.ForeignKey(
                        name: "FK_ClearRouteTrack_ClearRouteSetting_ClearRouteSettingID",
                        column: x => x.ClearRouteSettingID,
                        principalTable: "ClearRouteSetting",
                        principalColumn: "SettingID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Not unique, because one setting owns many tracks. It lets SQLite find a setting's
            // track rows by ClearRouteSettingID without scanning the whole table, both when
            // loading tracks and when a cascade delete fires.
            migrationBuilder.CreateIndex(
                name: "IX_ClearRouteTrack_ClearRouteSettingID",
                table: "ClearRouteTrack",
                column: "ClearRouteSettingID");
        }

        /// <summary>
        /// Tracks are dropped first because they hold the foreign key into ClearRouteSetting, so no
        /// table is ever left referring to one that no longer exists. Dropping a table also drops
        /// its index, so IX_ClearRouteTrack_ClearRouteSettingID needs no separate step. All stored
        /// settings and tracks are lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ClearRouteTrack");

            migrationBuilder.DropTable(
                name: "ClearRouteSetting");
        }

        /// <summary>
        /// Builds the model by entity name strings rather than CLR types, so it compiles whatever
        /// the model classes later become, and it creates nothing in the database. Within each
        /// entity the key comes first and the other properties follow alphabetically. Their order
        /// here therefore says nothing about column order in the tables, which for the two new
        /// tables comes from Up.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "8.0.0");

            // Mirrors the table created in Up: int? properties match the nullable columns, and
            // non-nullable value types match the NOT NULL ones.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack", b =>
            {
                // ValueGeneratedOnAdd means EF leaves the key unset on insert and reads back the
                // value SQLite assigns.
                b.Property<int>("ClearRouteTrackID")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int?>("CantMinusTen")
                    .HasColumnType("INTEGER");

                b.Property<int?>("CantPlusTen")
                    .HasColumnType("INTEGER");

                // A long, matching the long SettingID it refers to; the relationship itself is
                // declared in the second pass further down.
                b.Property<long>("ClearRouteSettingID")
                    .HasColumnType("INTEGER");

                b.Property<int>("CurveRadius")
                    .HasColumnType("INTEGER");

                // Stored as 0 or 1 in an INTEGER column and read back as false or true.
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

                // LeftRail and RightRail are complex properties of shape DBCoordinate2D. They have
                // no key and no table of their own, and their X and Y are stored in the track row
                // itself as LeftRail_X, LeftRail_Y, RightRail_X and RightRail_Y. The second
                // argument names each use separately, so the two DBCoordinate2D uses stay distinct
                // in the model.
                b.ComplexProperty<Dictionary<string, object>>("LeftRail", "Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack.LeftRail#DBCoordinate2D", b1 =>
                    {
                        // IsRequired forbids a null coordinate. Together with X and Y being
                        // doubles, this is why all four rail columns in Up are NOT NULL.
                        b1.IsRequired();

                        b1.Property<double>("X")
                            .HasColumnType("REAL");

                        b1.Property<double>("Y")
                            .HasColumnType("REAL");
                    });

                // Same shape as LeftRail, stored in the RightRail_X and RightRail_Y columns.
                b.ComplexProperty<Dictionary<string, object>>("RightRail", "Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack.RightRail#DBCoordinate2D", b1 =>
                    {
                        b1.IsRequired();

                        b1.Property<double>("X")
                            .HasColumnType("REAL");

                        b1.Property<double>("Y")
                            .HasColumnType("REAL");
                    });

                b.HasKey("ClearRouteTrackID");

                // Corresponds to IX_ClearRouteTrack_ClearRouteSettingID created in Up.
                b.HasIndex("ClearRouteSettingID");

                // A null schema places the table in the default schema, which is the only one
                // SQLite has. The same holds for every ToTable call below.
                b.ToTable("ClearRouteTrack", (string)null);
            });

            // Belongs to one ProfileEntry through ProfileEntryID and owns a collection of
            // DeactivatedRegionsPoint rows; both links are declared below. Type is stored as a
            // plain integer.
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

            // One point of a deactivated region. Its required DbCoordinate complex property is
            // flattened into DbCoordinate_X and DbCoordinate_Y columns of the same row, and
            // DeactivatedRegionID ties it to its region.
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

            // A dimension owned by an ExportEntry. Its three required coordinates (first point,
            // second point and text position) each become an X/Y column pair in this row. Color
            // and Layer are nullable text, and IsOrthogonal is a 0/1 integer.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation", b =>
            {
                b.Property<long>("DimensioningAnnotationID")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<string>("Color")
                    .HasColumnType("TEXT");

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

                b.HasIndex("ExportEntryID");

                b.ToTable("DimensioningAnnotation", (string)null);
            });

            // Joins one ExportGroup and one ProfileEntry, both required and both indexed for
            // lookups from either side. SettingsID is a plain long with no relationship declared
            // for it, so the database does not check it against any settings table. Under
            // table-per-concrete-type mapping of Setting there is no single table it could
            // reference.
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

                b.Property<double>("VectorizationAlgorithm")
                    .HasColumnType("REAL");

                b.Property<double>("VectorizationFactor")
                    .HasColumnType("REAL");

                b.HasKey("ExportEntryID");

                b.HasIndex("ExportGroupID");

                b.HasIndex("ProfileEntryID");

                b.ToTable("ExportEntry", (string)null);
            });

            // Sits at the top of the export chain: deleting a group cascades to its entries, then
            // to their annotations, and from polyline annotations on to their points. SettingsID
            // is again a plain long with no foreign key, and Type is stored as an integer.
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

            // A styled line owned by an ExportEntry, with nullable Color and Layer text. Its
            // vertices are stored as separate PolyLineAnnotationPoint rows.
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

            // Each vertex has a required Coordinate, stored as Coordinate_X and Coordinate_Y, and
            // a Bulge value stored as REAL in the same row.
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

            // Sits under a ProfileGroup and is the principal for DeactivatedRegion, ExportEntry
            // and a single SectionMetaData. SectionMetaDataID is a plain long with no foreign key
            // of its own. The database link for the one-to-one runs the other way, through
            // SectionMetaData.ProfileEntryID.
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

            // Root of the profile chain. Deleting a group cascades to its entries and, through
            // them, to regions, region points, section metadata, export entries and their
            // annotations. IsStandard is a 0/1 integer.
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

            // Per-entry metadata. MeasurementDate is a required DateTime kept as TEXT, Track is
            // nullable text, and the required DbStation complex property stores Station (REAL) and
            // IsOverLength (0/1) in columns of this row.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", b =>
            {
                b.Property<long>("SectionMetaDataID")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("MeasurementDate")
                    .HasColumnType("TEXT");

                b.Property<long>("ProfileEntryID")
                    .HasColumnType("INTEGER");

                b.Property<string>("Track")
                    .HasColumnType("TEXT");

                b.ComplexProperty<Dictionary<string, object>>("DbStation", "Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData.DbStation#DBStation", b1 =>
                    {
                        b1.IsRequired();

                        b1.Property<bool>("IsOverLength")
                            .HasColumnType("INTEGER");

                        b1.Property<double>("Station")
                            .HasColumnType("REAL");
                    });

                b.HasKey("SectionMetaDataID");

                // Uniqueness is what makes the link to ProfileEntry one-to-one: the database
                // rejects a second metadata row for the same profile entry.
                b.HasIndex("ProfileEntryID")
                    .IsUnique();

                b.ToTable("SectionMetaData", (string)null);
            });

            // Root of a table-per-concrete-type hierarchy whose subtypes are ElroNorSetting,
            // ClearRouteSetting, DxfSetting and WinLueSetting. Each subtype gets a self-contained
            // table that repeats SettingID, Name and Description.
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

                // A null table name gives Setting no table of its own, which is why no Setting
                // table appears in Up.
                b.ToTable((string)null);

                // With this strategy a query over Setting as a whole makes EF combine the subtype
                // tables with UNION ALL, while a query over one subtype reads only its own table.
                b.UseTpcMappingStrategy();
            });

            // Its columns live only in the ElroNorSetting table, next to the inherited SettingID,
            // Name and Description.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ElroNorSetting", b =>
            {
                b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                // Max lengths here are model metadata only. The column type stays plain TEXT, and
                // SQLite itself does not reject longer strings.
                b.Property<string>("Code")
                    .HasMaxLength(3)
                    .HasColumnType("TEXT");

                b.Property<string>("Comment")
                    .HasMaxLength(256)
                    .HasColumnType("TEXT");

                // A non-nullable DateTime kept as TEXT, so the column is NOT NULL and every row
                // must carry a date.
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

            // Must agree with the ClearRouteSetting table created in Up: the same nine own
            // columns, with Distance and MeasurementDate non-nullable and the rest nullable text.
            // The inherited key and text columns come from Setting.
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

            // Each dimensioning flag and ExportScanPoints is a 0/1 integer, and ClearanceType and
            // CoordinateSystem are plain ints. MeasurementDate is nullable here but required in
            // ClearRouteSetting. Each table-per-concrete-type table owns its columns, so the same
            // property name may differ between subtypes.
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

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.WinLueSetting", b =>
            {
                b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                // As with ElroNorSetting, the max lengths on WinLueSetting's text properties are
                // not enforced by SQLite, because every column type is plain TEXT.
                b.Property<string>("Area")
                    .HasMaxLength(20)
                    .HasColumnType("TEXT");

                b.Property<int>("Bottleneck")
                    .HasColumnType("INTEGER");

                // CaptureDate and MeasurementDate are nullable DateTime values, so both columns
                // accept NULL.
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

            // Relationships come in a second pass, after every entity is configured above. Each
            // ClearRouteTrack must have a ClearRouteSetting and appears in that setting's Tracks
            // collection. Deleting the setting deletes its tracks, matching the cascade foreign
            // key created in Up.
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
                // Required, with cascade: a region cannot exist without its ProfileEntry and is
                // removed together with it.
                b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", "ProfileEntry")
                    .WithMany("DeactivatedRegions")
                    .HasForeignKey("ProfileEntryID")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("ProfileEntry");
            });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint", b =>
            {
                // Points depend on their region in the same way, so deleting a ProfileEntry
                // reaches its region points in two cascade steps.
                b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", "DeactivatedRegion")
                    .WithMany("DeactivatedRegionsPoints")
                    .HasForeignKey("DeactivatedRegionID")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("DeactivatedRegion");
            });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation", b =>
            {
                // Dimension annotations are removed along with their ExportEntry.
                b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", "ExportEntry")
                    .WithMany("DimensioningAnnotations")
                    .HasForeignKey("ExportEntryID")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("ExportEntry");
            });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
            {
                // ExportEntry is reachable by two cascade paths, so deleting either its
                // ExportGroup or its ProfileEntry deletes it and its annotations.
                b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", "ExportGroup")
                    .WithMany("ExportEntries")
                    .HasForeignKey("ExportGroupID")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // WithMany() has no collection name, so ProfileEntry exposes no list of its export
                // entries; the link is navigable only from ExportEntry.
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
                // The collection on PolyLineAnnotation is named PolyLineAnnotationPointPoints, and
                // that exact name must match the model property.
                b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", "PolyLineAnnotation")
                    .WithMany("PolyLineAnnotationPointPoints")
                    .HasForeignKey("PolyLineAnnotationID")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("PolyLineAnnotation");
            });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
            {
                // Required cascade: every ProfileEntry needs a ProfileGroup, and deleting the
                // group deletes the entry.
                b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", "ProfileGroup")
                    .WithMany("ProfileEntries")
                    .HasForeignKey("ProfileGroupID")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("ProfileGroup");
            });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", b =>
            {
                // WithOne, together with naming SectionMetaData as the foreign-key owner, makes
                // SectionMetaData the dependent side. Deleting a ProfileEntry therefore deletes
                // its metadata, not the other way round.
                b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", "ProfileEntry")
                    .WithOne("SectionMetaData")
                    .HasForeignKey("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", "ProfileEntryID")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("ProfileEntry");
            });

            // A third pass declares the principal-side navigations, completing each pair set up in
            // the relationships above.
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

                // A single reference rather than a collection, because of the one-to-one
                // relationship configured for SectionMetaData.
                b.Navigation("SectionMetaData");
            });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", b =>
            {
                b.Navigation("ProfileEntries");
            });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", b =>
            {
                // Tracks is the inverse of ClearRouteTrack.ClearRouteSetting. Adding a track to it
                // and saving sets that track's ClearRouteSettingID to the setting's key.
                b.Navigation("Tracks");
            });
#pragma warning restore 612, 618
        }
    }
}
