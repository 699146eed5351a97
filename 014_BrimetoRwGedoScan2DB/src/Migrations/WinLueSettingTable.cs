/*
 * Adds the WinLueSetting table to the SQLite database when the migration is applied, and removes
 * it again when the migration is rolled back. It also carries a picture of the whole entity model
 * as it stands after this step. Up and Down are the only methods that run against the database,
 * and EF Core calls Down only to return to an earlier migration. BuildTargetModel never touches
 * tables: EF Core reads it to learn the model this step ends with, and computes the next migration
 * as a difference from it. That model maps settings with one table per concrete type, hangs
 * profile data from profile groups and export data from export groups, and deletes each chain by
 * cascade.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Brimeto.Rw.GedoScan2.DB.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20240422111429_WinLueSettingTable")]
    public partial class WinLueSettingTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The table holds every column of WinLueSetting, including the three it inherits from
            // Setting (SettingID, Name, Description). That is because settings are mapped with one
            // table per concrete type and the base type gets no table of its own. Nothing else in
            // the schema changes, so the table starts empty and no existing rows need values for
            // its non-nullable columns.
            migrationBuilder.CreateTable(
                name: "WinLueSetting",
                columns: table => new
                {
                    SettingID = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    ClearanceFile = table.Column<string>(type: "TEXT", nullable: true),
                    Track = table.Column<string>(type: "TEXT", nullable: true),
                    Database = table.Column<int>(type: "INTEGER", nullable: false),
                    DirectionSign = table.Column<int>(type: "INTEGER", nullable: false),
                    Bottleneck = table.Column<int>(type: "INTEGER", nullable: false),
                    StartNodeShort = table.Column<string>(type: "TEXT", maxLength: 5, nullable: true),
                    StartNodeDescription = table.Column<string>(type: "TEXT", maxLength: 5, nullable: true),
                    DistanceToStartNode = table.Column<double>(type: "REAL", nullable: false),
                    EndNodeShort = table.Column<string>(type: "TEXT", maxLength: 5, nullable: true),
                    EndNodeDescription = table.Column<string>(type: "TEXT", maxLength: 5, nullable: true),
                    Area = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    Object = table.Column<string>(type: "TEXT", nullable: true),
                    ESTPL = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true),
                    ProfileNumber = table.Column<string>(type: "TEXT", maxLength: 4, nullable: true),
                    Editor = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    RBPD = table.Column<string>(type: "TEXT", maxLength: 8, nullable: true),
                    DBRouteName = table.Column<string>(type: "TEXT", maxLength: 4, nullable: true),
                    TrackNumber = table.Column<string>(type: "TEXT", maxLength: 4, nullable: true),
                    TrackNumberCargo = table.Column<string>(type: "TEXT", maxLength: 25, nullable: true),
                    Order = table.Column<string>(type: "TEXT", maxLength: 8, nullable: true),
                    CaptureDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    MeasurementDate = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // SettingID is both the key and a SQLite AUTOINCREMENT column, so the database
                    // assigns it on insert and never hands out a value twice. For example, if rows
                    // 1 to 7 exist and row 7 is deleted, the next insert still gets 8. The counter
                    // is kept per table, so it says nothing about keys in other settings tables.
                    table.PrimaryKey("PK_WinLueSetting", x => x.SettingID);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every WinLueSetting row with it, so rolling back below
            // this migration loses that data. No relationship in the model points at
            // WinLueSetting, so no constraint has to be removed before the drop.
            migrationBuilder.DropTable(
                name: "WinLueSetting");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This annotation records the EF Core version the model description was built against;
            // it describes the model and adds nothing to the schema.
            modelBuilder.HasAnnotation("ProductVersion", "8.0.0");

            // Entity shapes are declared first and relationships in a later pass, so the foreign
            // key columns here are plain properties until the HasOne calls further down attach
            // their rules.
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

                    // The index on ProfileEntryID lets lookups of a profile entry's regions, and
                    // the cascade delete from ProfileEntry, find rows without scanning the whole
                    // table; every foreign key column in this model gets such an index.
                    b.HasIndex("ProfileEntryID");

                    // A null schema places the table in the default schema, which is the only one
                    // SQLite uses here.
                    b.ToTable("DeactivatedRegion", (string)null);
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint", b =>
                {
                    b.Property<long>("DeactivatedRegionsPointID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("DeactivatedRegionID")
                        .HasColumnType("INTEGER");

                    // A complex property has no table or key of its own: X and Y become two REAL
                    // columns on the point's row, named after the property and member, such as
                    // DbCoordinate_X. IsRequired means the coordinate itself can never be null.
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

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation", b =>
                {
                    b.Property<long>("DimensioningAnnotationID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Color")
                        .HasColumnType("TEXT");

                    b.Property<long>("ExportEntryID")
                        .HasColumnType("INTEGER");

                    // SQLite has no boolean type, so the bool is stored as INTEGER, with 0 for
                    // false and 1 for true.
                    b.Property<bool>("IsOrthogonal")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Layer")
                        .HasColumnType("TEXT");

                    // The three coordinates share the DBCoordinate2D shape but are separate
                    // complex properties, giving six REAL columns on one annotation row. Each is
                    // required, so a dimensioning annotation always has all three points.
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

            // An export entry ties one profile entry to one export group; both links are required
            // and cascade, as configured below.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
                {
                    b.Property<long>("ExportEntryID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ExportGroupID")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    // No relationship is configured for SettingsID, so the database keeps no
                    // foreign key for it and does not check that a matching setting row exists.
                    // Under the per-type mapping, a setting row may live in any concrete settings
                    // table.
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

            // ExportGroup has no foreign keys of its own and is the root of the export chain:
            // deleting a group removes its export entries and, through them, their annotations and
            // points.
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

            // The annotation row itself holds only color, layer and its export entry; the shape of
            // the polyline is kept as separate PolyLineAnnotationPoint rows.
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

                    // Like the other coordinates, this one is stored inline as two REAL columns of
                    // the point row, next to Bulge.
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

            // ProfileEntry sits between ProfileGroup and the per-profile data: deactivated
            // regions, section metadata, and the export entries that refer to it.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
                {
                    b.Property<long>("ProfileEntryID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ProfileGroupID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SectionFile")
                        .HasColumnType("TEXT");

                    // SectionMetaDataID is an ordinary column with no relationship attached; the
                    // link to section metadata is carried by SectionMetaData.ProfileEntryID, as
                    // set up by the one-to-one relationship below.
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

                    // The SQLite provider stores DateTime values as TEXT. This date is
                    // non-nullable, unlike the optional dates on the settings types, so every
                    // section metadata row carries one.
                    b.Property<DateTime>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Track")
                        .HasColumnType("TEXT");

                    // Station and IsOverLength are stored inline on the metadata row, and
                    // IsRequired makes the station value itself non-null.
                    b.ComplexProperty<Dictionary<string, object>>("DbStation", "Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData.DbStation#DBStation", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<bool>("IsOverLength")
                                .HasColumnType("INTEGER");

                            b1.Property<double>("Station")
                                .HasColumnType("REAL");
                        });

                    b.HasKey("SectionMetaDataID");

                    // The unique index is what makes the relationship one-to-one in the database.
                    // For example, a second SectionMetaData row pointing at the same profile entry
                    // 12 fails on insert.
                    b.HasIndex("ProfileEntryID")
                        .IsUnique();

                    b.ToTable("SectionMetaData", (string)null);
                });

            // Setting is the root of a type hierarchy but gets no table, since ToTable is given
            // null. UseTpcMappingStrategy copies its key, Name and Description into the table of
            // each concrete subtype.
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

                    // With this strategy, a query for Setting reads from every concrete table,
                    // while a query for one subtype reads only that subtype's table.
                    b.UseTpcMappingStrategy();
                });

            // DxfSetting and WinLueSetting both declare ClearanceFile and MeasurementDate. Under
            // this mapping each is its own column in its own table, so the two types never share
            // those values.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DxfSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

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

                    // This date is nullable, so a DXF setting may be saved without a measurement
                    // date and the column stores NULL.
                    b.Property<DateTime?>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Project")
                        .HasColumnType("TEXT");

                    b.Property<string>("TemplateFile")
                        .HasColumnType("TEXT");

                    b.ToTable("DxfSetting", (string)null);
                });

            // These properties must match the columns created in Up, including the maximum
            // lengths. Any difference between this list and the entity class shows up as a change
            // in the next migration.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.WinLueSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    // The length of 20 is kept in the model, but SQLite does not enforce lengths
                    // on TEXT columns. The table itself would accept a 21-character Area; the
                    // limit is known only to EF Core's model of the property.
                    b.Property<string>("Area")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<int>("Bottleneck")
                        .HasColumnType("INTEGER");

                    // CaptureDate and MeasurementDate are nullable, so a setting can be saved
                    // before either date is known; both are stored as TEXT.
                    b.Property<DateTime?>("CaptureDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("ClearanceFile")
                        .HasColumnType("TEXT");

                    b.Property<string>("DBRouteName")
                        .HasMaxLength(4)
                        .HasColumnType("TEXT");

                    // Database, DirectionSign and Bottleneck are non-nullable integers, so an
                    // entity that never sets them is saved with 0.
                    b.Property<int>("Database")
                        .HasColumnType("INTEGER");

                    b.Property<int>("DirectionSign")
                        .HasColumnType("INTEGER");

                    // DistanceToStartNode is a non-nullable REAL, so 0.0 is stored when it is not
                    // set; the model places no range or unit on it.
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

                    // Order is also an SQL keyword. EF Core quotes column names in the SQL it
                    // sends to SQLite, which lets the name work as a column.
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

                    // This table name matches the one created in Up and dropped in Down.
                    b.ToTable("WinLueSetting", (string)null);
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", b =>
                {
                    // A region requires its profile entry, and Cascade means deleting the entry
                    // deletes its regions. That in turn removes their points through the next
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
                    // As an example of the chain, deleting a profile entry with 2 regions of 4
                    // points each removes 2 region rows and 8 point rows.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", "DeactivatedRegion")
                        .WithMany("DeactivatedRegionsPoints")
                        .HasForeignKey("DeactivatedRegionID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("DeactivatedRegion");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation", b =>
                {
                    // Annotations cannot outlive their export entry, because ExportEntryID is
                    // required and the delete cascades.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", "ExportEntry")
                        .WithMany("DimensioningAnnotations")
                        .HasForeignKey("ExportEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ExportEntry");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
                {
                    // ExportEntry has two required, cascading parents, so it is removed when
                    // either its export group or its profile entry is deleted.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", "ExportGroup")
                        .WithMany("ExportEntries")
                        .HasForeignKey("ExportGroupID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // WithMany() without a name means ProfileEntry has no collection of export
                    // entries, so the link can be followed only from ExportEntry. Deleting a
                    // profile entry still cascades to the export entries that use it, and from
                    // there to their annotations.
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
                    // The inverse collection on PolyLineAnnotation is named
                    // PolyLineAnnotationPointPoints, and this name must match the property on the
                    // entity class.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", "PolyLineAnnotation")
                        .WithMany("PolyLineAnnotationPointPoints")
                        .HasForeignKey("PolyLineAnnotationID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("PolyLineAnnotation");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
                {
                    // ProfileGroup is the root of the profile chain. Deleting a group cascades to
                    // its entries, then to their regions and points, their section metadata, and
                    // the export entries that refer to them.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", "ProfileGroup")
                        .WithMany("ProfileEntries")
                        .HasForeignKey("ProfileGroupID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProfileGroup");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", b =>
                {
                    // WithOne makes this a one-to-one relationship. Naming SectionMetaData as the
                    // dependent type in HasForeignKey puts the key on the metadata row, which is
                    // why the unique index on ProfileEntryID is declared above.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", "ProfileEntry")
                        .WithOne("SectionMetaData")
                        .HasForeignKey("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", "ProfileEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProfileEntry");
                });

            // This last pass only names the navigations as seen from the parent side; it adds no
            // columns or constraints.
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

                    // SectionMetaData is a single reference here, not a collection, matching the
                    // one-to-one relationship.
                    b.Navigation("SectionMetaData");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", b =>
                {
                    // ProfileEntries is the group's collection of entries and pairs with the
                    // ProfileGroup reference declared on ProfileEntry.
                    b.Navigation("ProfileEntries");
                });
#pragma warning restore 612, 618
        }
    }
}
