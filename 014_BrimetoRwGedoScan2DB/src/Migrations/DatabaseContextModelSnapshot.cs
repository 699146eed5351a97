/*
 * Describes, as an Entity Framework Core model, the shape the SQLite database has after the latest
 * migration, so that the next migration can be worked out by comparing the current model against
 * it. BuildModel first declares each entity's columns, keys and indexes. Coordinate and station
 * values are folded into their owner's table as complex properties. It then declares every foreign
 * key and, last, the collection navigations on the principal side. Settings form one inheritance
 * tree stored table-per-concrete-type, and every relationship cascades on delete, chaining profile
 * groups down to export annotations and their points.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.Models;

#nullable disable

namespace Brimeto.Rw.GedoScan2.DB.Migrations
{
    /// <summary>
    /// Binds this model to DatabaseContext. Migration commands for that context compare the
    /// context's current model against what BuildModel builds here, so any hand edit in this class
    /// changes which tables and columns the next migration adds or drops.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    class DatabaseContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Builds the model by name only: entities are addressed by full type-name strings and
        /// complex types as Dictionary&lt;string, object&gt;, so nothing here depends on the CLR
        /// model classes compiling. The same entity name is passed to Entity several times, first
        /// for columns, then for relationships, then for principal navigations, and EF merges those
        /// calls into one entity type.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Model-level annotation only; it creates no table, column or constraint in the
            // database.
            modelBuilder.HasAnnotation("ProductVersion", "9.0.6");

            // Tracks belonging to a clear-route setting. Unlike the other entities, its own key is
            // an int, while its foreign key ClearRouteSettingID is a long so that it matches
            // SettingID.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack", b =>
                {
                    b.Property<int>("ClearRouteTrackID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The int? columns of this entity (CantMinusTen, CantPlusTen, RadiusMinusTen,
                    // RadiusPlusTen, VerticalRadius) accept NULL. The plain int columns are NOT
                    // NULL and save 0 when the property is never set.
                    b.Property<int?>("CantMinusTen")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CantPlusTen")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ClearRouteSettingID")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CurveRadius")
                        .HasColumnType("INTEGER");

                    // A bool maps to an SQLite INTEGER column, stored as 0 or 1.
                    b.Property<bool>("IgnoreTrack")
                        .HasColumnType("INTEGER");

                    b.Property<int>("LineSpeed")
                        .HasColumnType("INTEGER");

                    // Table rows carry no order of their own, so a reader that needs the tracks of
                    // a setting in sequence has to sort by OrderNumber itself. The schema also
                    // lets two tracks share the same number.
                    b.Property<int>("OrderNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("RadiusMinusTen")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("RadiusPlusTen")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Tolerance")
                        .HasColumnType("INTEGER");

                    // TrackID is a plain column with no relationship configured, so the database
                    // checks it against no other table.
                    b.Property<int>("TrackID")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("VerticalRadius")
                        .HasColumnType("INTEGER");

                    // As a complex property, LeftRail has no table or key of its own. Its X and Y
                    // become two REAL columns inside the ClearRouteTrack table, named LeftRail_X
                    // and LeftRail_Y by EF's default naming.
                    b.ComplexProperty<Dictionary<string, object>>("LeftRail", "Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack.LeftRail#DBCoordinate2D", b1 =>
                        {
                            // Required complex value: the LeftRail object must be present when the
                            // track is saved, and both of its coordinate columns are NOT NULL.
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });

                    // Same two-column layout as LeftRail, giving RightRail_X and RightRail_Y. The
                    // schema ties the two rail coordinates to each other in no way.
                    b.ComplexProperty<Dictionary<string, object>>("RightRail", "Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack.RightRail#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });

                    // ClearRouteTrackID is the primary key. With ValueGeneratedOnAdd on an INTEGER
                    // column, SQLite assigns the value on insert whenever the property is still 0.
                    b.HasKey("ClearRouteTrackID");

                    // Index on the foreign key, so that loading all tracks of one setting, or
                    // cascade-deleting them, does not scan the whole table.
                    b.HasIndex("ClearRouteSettingID");

                    b.ToTable("ClearRouteTrack");
                });

            // Region record that has no foreign key of its own. EntryID and EntryType are plain
            // columns, so the database does not check which entry a region belongs to, and
            // deleting that entry leaves the region row in place.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", b =>
                {
                    b.Property<long>("DeactivatedRegionID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("EntryID")
                        .HasColumnType("INTEGER");

                    // ValueGeneratedOnAdd with HasDefaultValue(1): on insert, EF leaves this
                    // column out while the property still holds the CLR default 0, so the database
                    // fills in 1. An EntryType explicitly set to 0 is therefore stored as 1, while
                    // 2 is stored as 2. Later updates write the value as it is.
                    b.Property<int>("EntryType")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(1);

                    // Type is an unconstrained INTEGER; the schema accepts any int here.
                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.HasKey("DeactivatedRegionID");

                    b.ToTable("DeactivatedRegion");
                });

            // Outline points of a deactivated region, one row per point, each tied to an existing
            // region through the required relationship declared below.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint", b =>
                {
                    b.Property<long>("DeactivatedRegionsPointID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("DeactivatedRegionID")
                        .HasColumnType("INTEGER");

                    // DbCoordinate is stored as the REAL columns DbCoordinate_X and DbCoordinate_Y
                    // on the point row itself.
                    b.ComplexProperty<Dictionary<string, object>>("DbCoordinate", "Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint.DbCoordinate#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });

                    // No column stores a point's position within its region, so the schema alone
                    // keeps no sequence for a region's outline.
                    b.HasKey("DeactivatedRegionsPointID");

                    // Index on the foreign key, which serves both loading a region's points and
                    // cascading a region delete to them.
                    b.HasIndex("DeactivatedRegionID");

                    b.ToTable("DeactivatedRegionsPoint");
                });

            // Dimensioning annotation attached to an export entry. It holds three required
            // coordinates (two points and a text position), a direction, an orthogonal flag and a
            // layer name.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation", b =>
                {
                    b.Property<long>("DimensioningAnnotationID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // DimensioningDirection is stored as an INTEGER, and the schema allows any int
                    // value.
                    b.Property<int>("DimensioningDirection")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ExportEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsOrthogonal")
                        .HasColumnType("INTEGER");

                    // Layer is nullable TEXT with no declared length.
                    b.Property<string>("Layer")
                        .HasColumnType("TEXT");

                    // FirstPointCoordinate, SecondPointCoordinate and TextCoordinate each add
                    // their own _X and _Y REAL columns to the DimensioningAnnotation table, six
                    // coordinate columns in all.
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

                    // DimensioningAnnotationID is assigned by SQLite on insert when left at 0.
                    b.HasKey("DimensioningAnnotationID");

                    // Index on the foreign key for loading, or cascade-deleting, all dimensioning
                    // annotations of one export entry.
                    b.HasIndex("ExportEntryID");

                    b.ToTable("DimensioningAnnotation");
                });

            // Places one profile entry into one export group. No unique index covers ExportGroupID
            // and ProfileEntryID, so the same profile entry may appear several times, in one group
            // or in many.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
                {
                    b.Property<long>("ExportEntryID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ExportGroupID")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    // SettingsID has neither a relationship nor an index configured, so the
                    // database does not check it against any setting table.
                    b.Property<long>("SettingsID")
                        .HasColumnType("INTEGER");

                    b.HasKey("ExportEntryID");

                    // Index for loading, or cascade-deleting, the entries of one export group.
                    b.HasIndex("ExportGroupID");

                    // Index for the ProfileEntry foreign key. Deleting a profile entry uses it to
                    // find every export entry that references that profile entry.
                    b.HasIndex("ProfileEntryID");

                    b.ToTable("ExportEntry");
                });

            // Named export group. Its Type and SettingsID are plain INTEGER columns without a
            // foreign key, and Name is nullable TEXT.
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

                    b.ToTable("ExportGroup");
                });

            // Polyline annotation on an export entry. Its vertices are rows of
            // PolyLineAnnotationPoint, and it holds only the layer name itself.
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

                    b.ToTable("PolyLineAnnotation");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotationPoint", b =>
                {
                    b.Property<long>("PolyLineAnnotationPointID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Bulge is a non-nullable REAL stored per vertex beside its coordinate, so an
                    // unset value saves as 0.
                    b.Property<double>("Bulge")
                        .HasColumnType("REAL");

                    b.Property<long>("PolyLineAnnotationID")
                        .HasColumnType("INTEGER");

                    // Coordinate is stored as Coordinate_X and Coordinate_Y on the vertex row. As
                    // with region points, no column records a vertex's position in the polyline.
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

                    b.ToTable("PolyLineAnnotationPoint");
                });

            // Profile entry within a profile group. Its one-to-one SectionMetaData row is linked
            // from the metadata side, not through the SectionMetaDataID column.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
                {
                    b.Property<long>("ProfileEntryID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ProfileGroupID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SectionFile")
                        .HasColumnType("TEXT");

                    // SectionMetaDataID is a plain column with no relationship configured. The
                    // database link to the metadata is SectionMetaData.ProfileEntryID, so the two
                    // values are not kept in step by the schema.
                    b.Property<long>("SectionMetaDataID")
                        .HasColumnType("INTEGER");

                    b.HasKey("ProfileEntryID");

                    b.HasIndex("ProfileGroupID");

                    b.ToTable("ProfileEntry");
                });

            // Profile group. IsStandard is a plain flag, and nothing in the schema limits how many
            // groups may have it set.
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

                    b.ToTable("ProfileGroup");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", b =>
                {
                    b.Property<long>("SectionMetaDataID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // A non-nullable DateTime stored as TEXT, which is how the SQLite provider
                    // keeps dates.
                    b.Property<DateTime>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Track")
                        .HasColumnType("TEXT");

                    // DbStation is stored as the columns DbStation_Station (REAL) and
                    // DbStation_IsOverLength (INTEGER 0 or 1) on the metadata row, and both are
                    // required.
                    b.ComplexProperty<Dictionary<string, object>>("DbStation", "Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData.DbStation#DBStation", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<bool>("IsOverLength")
                                .HasColumnType("INTEGER");

                            b1.Property<double>("Station")
                                .HasColumnType("REAL");
                        });

                    b.HasKey("SectionMetaDataID");

                    // The unique index makes the relationship one-to-one. Inserting a second
                    // metadata row for the same ProfileEntryID fails with a constraint error.
                    b.HasIndex("ProfileEntryID")
                        .IsUnique();

                    b.ToTable("SectionMetaData");
                });

            // Root of the setting hierarchy. Name and Description are declared once here, but
            // under TPC each derived table carries its own copy of these columns along with
            // SettingID.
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

                    // ToTable(null) gives the base type no table, so only the four derived setting
                    // types can be stored.
                    b.ToTable((string)null);

                    // Table per concrete type: each derived setting lives entirely in its own
                    // table with no join, and a query over Setting combines all four tables. EF
                    // needs a SettingID to be unique across the whole hierarchy, not only within
                    // one table, to tell setting entities apart.
                    b.UseTpcMappingStrategy();
                });

            // Setting kept in the ElroNorSetting table, holding the inherited columns plus the
            // ones below.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ElroNorSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    // HasMaxLength on a TEXT column only declares a length. SQLite does not
                    // enforce it, so the database itself stores a longer string unchanged.
                    b.Property<string>("Code")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    b.Property<string>("Comment")
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    // Date is a required DateTime stored as TEXT, so an unset value saves as
                    // DateTime.MinValue.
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

            // Setting kept in the ClearRouteSetting table. It is the principal of ClearRouteTrack
            // through the Tracks collection, so deleting one of these settings deletes its tracks.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    b.Property<string>("CaptureMethod")
                        .HasColumnType("TEXT");

                    b.Property<string>("CustomerID")
                        .HasColumnType("TEXT");

                    // Distance, Latitude and Longitude are non-nullable REAL columns, so an unset
                    // value saves as 0.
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

                    // MeasurementDate is required in this table, whereas the same-named column in
                    // DxfSetting and WinLueSetting accepts NULL.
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

            // Setting kept in the DxfSetting table: dimensioning switches and sizes, batch layout
            // numbers and file references.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DxfSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    b.Property<double>("AngularDistance")
                        .HasColumnType("REAL");

                    // The five Apply…Dimensioning flags are independent INTEGER booleans, so the
                    // schema allows any combination of them.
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

                    // The database default of 15 applies only on insert and only while the
                    // property is still 0. A new setting saved with BatchExportHorizontalOffset =
                    // 0 reads back as 15, and one saved with 20 keeps 20. A later update to 0 is
                    // written as 0.
                    b.Property<int>("BatchExportHorizontalOffset")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(15);

                    // Same insert-time rule with a default of 5: a new DxfSetting whose
                    // BatchExportMaxColumns is left at 0 stores 5, so 0 cannot be stored on
                    // insert.
                    b.Property<int>("BatchExportMaxColumns")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(5);

                    // Insert-time default of 15, following the same 0-means-unset rule as the
                    // horizontal offset.
                    b.Property<int>("BatchExportVerticalOffset")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(15);

                    b.Property<string>("ClearanceFile")
                        .HasColumnType("TEXT");

                    // ClearanceType and CoordinateSystem are plain INTEGER columns, and the schema
                    // accepts any int for them.
                    b.Property<int>("ClearanceType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CoordinateSystem")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Customer")
                        .HasColumnType("TEXT");

                    b.Property<int>("DimensioningArrowSize")
                        .HasColumnType("INTEGER");

                    b.Property<int>("DimensioningTextSize")
                        .HasColumnType("INTEGER");

                    b.Property<string>("DynamicClearanceFile")
                        .HasColumnType("TEXT");

                    b.Property<bool>("ExportScanPoints")
                        .HasColumnType("INTEGER");

                    b.Property<double>("HorizontalDistance")
                        .HasColumnType("REAL");

                    // A nullable DateTime, so NULL is allowed here.
                    b.Property<DateTime?>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<double>("PerpendicularDistance")
                        .HasColumnType("REAL");

                    b.Property<string>("Project")
                        .HasColumnType("TEXT");

                    // ReferenceLevel and the distance values around it are non-nullable REAL, so 0
                    // is stored when they are unset.
                    b.Property<double>("ReferenceLevel")
                        .HasColumnType("REAL");

                    b.Property<string>("TemplateFile")
                        .HasColumnType("TEXT");

                    b.Property<double>("VerticalDistance")
                        .HasColumnType("REAL");

                    b.ToTable("DxfSetting", (string)null);
                });

            // Setting kept in the WinLueSetting table. Most of its text columns declare short
            // lengths, which SQLite itself does not enforce.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.WinLueSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    b.Property<string>("Area")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    // Bottleneck, Database and DirectionSign are non-nullable INTEGER columns with
                    // no database default, so each saves 0 when unset.
                    b.Property<int>("Bottleneck")
                        .HasColumnType("INTEGER");

                    // CaptureDate and the MeasurementDate below are nullable DateTime values
                    // stored as TEXT.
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

            // Relationship declarations start here. Every track needs an existing
            // ClearRouteSetting row, and with cascade delete, removing a setting removes its
            // tracks as well.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", "ClearRouteSetting")
                        .WithMany("Tracks")
                        .HasForeignKey("ClearRouteSettingID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ClearRouteSetting");
                });

            // Each point needs an existing region, and deleting the region deletes all of its
            // points with it.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", "DeactivatedRegion")
                        .WithMany("DeactivatedRegionsPoints")
                        .HasForeignKey("DeactivatedRegionID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("DeactivatedRegion");
                });

            // Each dimensioning annotation needs an existing export entry and is deleted together
            // with that entry.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", "ExportEntry")
                        .WithMany("DimensioningAnnotations")
                        .HasForeignKey("ExportEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ExportEntry");
                });

            // ExportEntry has two required parents, both with cascade delete, so it is removed
            // when either its export group or its profile entry goes. For example, deleting one
            // ProfileGroup deletes its ProfileEntries and their SectionMetaData. It also deletes
            // every ExportEntry, in any ExportGroup, that points at those profile entries,
            // together with their annotations and polyline points.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", "ExportGroup")
                        .WithMany("ExportEntries")
                        .HasForeignKey("ExportGroupID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // WithMany() names no collection, so ProfileEntry has no navigation back to
                    // its export entries; those can be reached only from an ExportGroup or by a
                    // query.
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
                    // Each polyline annotation needs an existing export entry and is deleted
                    // together with that entry.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", "ExportEntry")
                        .WithMany("PolyLineAnnotations")
                        .HasForeignKey("ExportEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ExportEntry");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotationPoint", b =>
                {
                    // The collection on PolyLineAnnotation is named PolyLineAnnotationPointPoints.
                    // That name has to match the navigation declared for the principal at the end
                    // of BuildModel.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", "PolyLineAnnotation")
                        .WithMany("PolyLineAnnotationPointPoints")
                        .HasForeignKey("PolyLineAnnotationID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("PolyLineAnnotation");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
                {
                    // Each profile entry needs an existing group. Deleting the group cascades
                    // through the entries to their metadata and to the export entries that
                    // reference them.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", "ProfileGroup")
                        .WithMany("ProfileEntries")
                        .HasForeignKey("ProfileGroupID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProfileGroup");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", b =>
                {
                    // One-to-one with SectionMetaData as the dependent, since HasForeignKey names
                    // that type and ProfileEntryID. Deleting a ProfileEntry therefore deletes its
                    // metadata row.
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", "ProfileEntry")
                        .WithOne("SectionMetaData")
                        .HasForeignKey("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", "ProfileEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProfileEntry");
                });

            // Principal-side navigations. Each name must equal the one passed to WithMany or
            // WithOne in the relationship blocks above, or this model no longer matches the
            // context's model.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", b =>
                {
                    b.Navigation("DeactivatedRegionsPoints");
                });

            // ExportEntry exposes both annotation collections, each filled from the rows whose
            // ExportEntryID points at it.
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

            // SectionMetaData here is a single reference, not a collection, in line with the
            // unique index on SectionMetaData.ProfileEntryID.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
                {
                    b.Navigation("SectionMetaData");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", b =>
                {
                    b.Navigation("ProfileEntries");
                });

            // Tracks is the collection that the ClearRouteTrack relationship above fills through
            // ClearRouteSettingID.
            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", b =>
                {
                    b.Navigation("Tracks");
                });
#pragma warning restore 612, 618
        }
    }
}
