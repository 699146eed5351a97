/*
 * Renames the primary key of the DxfSetting table from DxfSettingID to SettingID and drops its
 * SQLite autoincrement flag, so that DxfSetting fits under the abstract Setting entity, which is
 * mapped table-per-concrete-type. Down renames the key back and restores autoincrement. EF Core
 * runs Up or Down when the database is moved across this step. It uses BuildTargetModel as the
 * snapshot of the whole model after Up, and the next migration is compared against that snapshot.
 * Up and Down must mirror each other so that rolling back and forward again leaves the same
 * schema.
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
    /// <summary>
    /// The DbContext attribute ties this step to DatabaseContext. The Migration attribute gives the
    /// id that EF Core sorts migrations by and records in its history table, so changing the id
    /// makes the tool treat this as a new, unapplied step.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20240417072915_AbstractSettingTable")]
    public class AbstractSettingTable : Migration
    {
        /// <summary>
        /// The rename runs first and the alter second, because AlterColumn names the column by its
        /// new name SettingID; swapping the two calls would target a column that does not exist
        /// yet.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Renaming keeps stored key values, so every existing row keeps its id. The SettingsID
            // columns in ExportEntry and ExportGroup are plain integers with no foreign key in
            // this model, so they need no change here.
            migrationBuilder.RenameColumn(
                name: "DxfSettingID",
                table: "DxfSetting",
                newName: "SettingID");

            // Only the old annotation is given and no new one, so Sqlite:Autoincrement is removed
            // while the column stays INTEGER NOT NULL. SQLite cannot alter a column in place, so
            // the EF Core SQLite provider rebuilds the table and copies its rows. This matches the
            // snapshot below, where SettingID has no ValueGeneratedOnAdd: EF Core then sends
            // whatever key the entity holds instead of expecting the database to assign one.
            migrationBuilder.AlterColumn<long>(
                name: "SettingID",
                table: "DxfSetting",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(long),
                oldType: "INTEGER")
                .OldAnnotation("Sqlite:Autoincrement", true);
        }

        /// <summary>
        /// Down follows the same order as Up: rename back to DxfSettingID, then alter the column
        /// under that restored name.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                name: "SettingID",
                table: "DxfSetting",
                newName: "DxfSettingID");

            // Adding the annotation back makes SQLite assign ids to new rows again, which means
            // another table rebuild. Rows already present keep their ids, so a row stored with
            // SettingID 7 comes back as DxfSettingID 7.
            migrationBuilder.AlterColumn<long>(
                name: "DxfSettingID",
                table: "DxfSetting",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(long),
                oldType: "INTEGER")
                .Annotation("Sqlite:Autoincrement", true);
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder.HasAnnotation("ProductVersion", "8.0.0");

            // Every entity is named by a string rather than a CLR type, so the snapshot does not
            // depend on later edits to the model classes. Scalar properties, keys and indexes are
            // declared first, relationships in a second pass and inverse navigations in a third.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", b =>
                {
                    // ValueGeneratedOnAdd on a long key tells EF Core that the database assigns
                    // the id on insert, so new rows leave it unset. The same pattern holds for
                    // every entity key here except SettingID.
                    b.Property<long>("DeactivatedRegionID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.HasKey("DeactivatedRegionID");

                    // This index on the foreign key column serves the cascade relationship to
                    // ProfileEntry declared further down, so that deletes and lookups by profile
                    // entry do not scan the table.
                    b.HasIndex("ProfileEntryID");

                    b.ToTable("DeactivatedRegion", (string)null);
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint", b =>
                {
                    b.Property<long>("DeactivatedRegionsPointID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("DeactivatedRegionID")
                        .HasColumnType("INTEGER");

                    // The complex property flattens DbCoordinate's X and Y into REAL columns of
                    // this same table instead of a separate table. By EF Core convention these
                    // columns are prefixed with the property name, for example DbCoordinate_X.
                    // IsRequired means a point row always carries a coordinate.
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

                    // Color and Layer are nullable TEXT, so an annotation may be stored without
                    // either.
                    b.Property<string>("Color")
                        .HasColumnType("TEXT");

                    b.Property<long>("ExportEntryID")
                        .HasColumnType("INTEGER");

                    // SQLite has no boolean type, so IsOrthogonal is stored as INTEGER 0 or 1.
                    b.Property<bool>("IsOrthogonal")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Layer")
                        .HasColumnType("TEXT");

                    // The three coordinates (first point, second point and text position) each
                    // flatten to their own X and Y columns, giving six REAL columns in the
                    // DimensioningAnnotation table.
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

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
                {
                    b.Property<long>("ExportEntryID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ExportGroupID")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    // SettingsID is a plain column with no relationship in this model, so deleting
                    // a setting neither cascades to export entries nor is blocked by them.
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

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", b =>
                {
                    b.Property<long>("ExportGroupID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    // As in ExportEntry, this SettingsID is unconstrained, and nothing in the
                    // schema ties it to a row in DxfSetting.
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

                    // Bulge is stored per point next to its coordinate, so each vertex of a
                    // polyline carries its own value.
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

                    // SectionMetaDataID is an ordinary column here. The one-to-one relationship
                    // below uses SectionMetaData.ProfileEntryID as the foreign key instead.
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

                    // The EF Core SQLite provider stores DateTime values as TEXT strings.
                    b.Property<DateTime>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Track")
                        .HasColumnType("TEXT");

                    // DbStation flattens into the SectionMetaData row as an IsOverLength flag and
                    // a Station number, and it is required just like the coordinates.
                    b.ComplexProperty<Dictionary<string, object>>("DbStation", "Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData.DbStation#DBStation", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<bool>("IsOverLength")
                                .HasColumnType("INTEGER");

                            b1.Property<double>("Station")
                                .HasColumnType("REAL");
                        });

                    b.HasKey("SectionMetaDataID");

                    // The unique index allows at most one metadata row per profile entry. This
                    // backs the WithOne relationship below, so a second row for the same
                    // ProfileEntryID fails on insert.
                    b.HasIndex("ProfileEntryID")
                        .IsUnique();

                    b.ToTable("SectionMetaData", (string)null);
                });

            // Setting has no table of its own (ToTable null). Under the TPC strategy every
            // concrete subtype gets one table holding the inherited columns plus its own. Key
            // values must then be unique across all those tables, which a per-table autoincrement
            // cannot guarantee; that is why SettingID has no value generation and Up removes
            // autoincrement.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.Setting", b =>
                {
                    b.Property<long>("SettingID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.HasKey("SettingID");

                    b.ToTable((string)null);

                    b.UseTpcMappingStrategy();
                });

            // DxfSetting inherits SettingID, Description and Name, so its DxfSetting table holds
            // those three columns alongside the ones listed here.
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

                    // Unlike SectionMetaData.MeasurementDate, this date is nullable, so a drawing
                    // setting can be saved without one.
                    b.Property<DateTime?>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Project")
                        .HasColumnType("TEXT");

                    b.Property<string>("TemplateFile")
                        .HasColumnType("TEXT");

                    b.ToTable("DxfSetting", (string)null);
                });

            // The relationship pass: every link here is required and cascades on delete. Deleting
            // a ProfileGroup therefore removes its profile entries, their metadata, excluded
            // regions and region points. It also removes every ExportEntry pointing at those
            // entries, along with that entry's annotations and annotation points, even when the
            // entry belongs to another export group.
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
                    // Points depend on their region, so deleting one excluded region takes its
                    // points with it.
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
                    // Deleting an ExportGroup removes its export entries and, through the
                    // annotation relationships, all of their annotations and points.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", "ExportGroup")
                        .WithMany("ExportEntries")
                        .HasForeignKey("ExportGroupID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // WithMany has no argument here, so ProfileEntry has no collection of export
                    // entries to navigate. The cascade from a deleted profile entry still applies.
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
                    // The inverse collection is named PolyLineAnnotationPointPoints, and that name
                    // must match the navigation declared in the last pass and on the model class.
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
                    // The dependent type is given explicitly because in a one-to-one either side
                    // could hold the key. Here SectionMetaData is the dependent and holds
                    // ProfileEntryID, which the unique index above supports.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", "ProfileEntry")
                        .WithOne("SectionMetaData")
                        .HasForeignKey("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", "ProfileEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProfileEntry");
                });

            // The last pass only declares the inverse navigations named in the WithMany and
            // WithOne calls above. Renaming a navigation requires changing both places, or the
            // snapshot stops matching the model and the next migration shows spurious changes.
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

                    // SectionMetaData is a single reference, not a collection, matching the
                    // one-to-one relationship declared for SectionMetaData.
                    b.Navigation("SectionMetaData");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", b =>
                {
                    b.Navigation("ProfileEntries");
                });
#pragma warning restore 612, 618
        }
    }
}
