/*
 * Builds the local SQLite schema in Up and removes it in Down. Up creates eleven tables, with each
 * parent table created before any table whose foreign key points at it, and then adds the indexes.
 * Two separate trees result. ProfileGroup owns ProfileEntry rows, which own DeactivatedRegion (and
 * its points) and a single SectionMetaData row. ExportGroup owns ExportEntry rows, which own
 * dimensioning and polyline annotations, and each ExportEntry also references one ProfileEntry.
 * Every foreign key cascades on delete, so removing a root row removes everything beneath it. Down
 * drops the tables in child-before-parent order.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Brimeto.Rw.GedoScan2.DB.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // DxfSetting stands alone, with no foreign keys in either direction. Nothing in this
            // schema ties its rows to ExportGroup or ExportEntry through SettingsID.
            // MeasurementDate is nullable here, and SQLite stores it as TEXT. The bool column is
            // stored as an INTEGER 0 or 1.
            migrationBuilder.CreateTable(
                name: "DxfSetting",
                columns: table => new
                {
                    DxfSettingID = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    TemplateFile = table.Column<string>(type: "TEXT", nullable: true),
                    ClearanceFile = table.Column<string>(type: "TEXT", nullable: true),
                    DynamicClearanceFile = table.Column<string>(type: "TEXT", nullable: true),
                    ClearanceType = table.Column<int>(type: "INTEGER", nullable: false),
                    Customer = table.Column<string>(type: "TEXT", nullable: true),
                    Project = table.Column<string>(type: "TEXT", nullable: true),
                    CoordinateSystem = table.Column<int>(type: "INTEGER", nullable: false),
                    MeasurementDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ExportScanPoints = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The Sqlite:Autoincrement annotation on the key makes SQLite use
                    // AUTOINCREMENT. New ids therefore always exceed any id ever issued, and ids
                    // of deleted rows are not handed out again.
                    table.PrimaryKey("PK_DxfSetting", x => x.DxfSettingID);
                });

            // SettingsID is a plain required INTEGER with no foreign key constraint, so the
            // database accepts any value, including 0 or an id no DxfSetting row has. Type is an
            // integer column with no range check.
            migrationBuilder.CreateTable(
                name: "ExportGroup",
                columns: table => new
                {
                    ExportGroupID = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    SettingsID = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExportGroup", x => x.ExportGroupID);
                });

            // ProfileGroup is the root of the profile tree. Deleting a group cascades through
            // ProfileEntry to metadata, deactivated regions with their points, and every
            // ExportEntry built on those entries.
            migrationBuilder.CreateTable(
                name: "ProfileGroup",
                columns: table => new
                {
                    ProfileGroupID = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    IsStandard = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProfileGroup", x => x.ProfileGroupID);
                });

            // Must come after ProfileGroup because of the foreign key below. SectionMetaDataID
            // carries no constraint; the enforced one-to-one link runs the other way, through
            // SectionMetaData.ProfileEntryID and its unique index.
            migrationBuilder.CreateTable(
                name: "ProfileEntry",
                columns: table => new
                {
                    ProfileEntryID = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SectionFile = table.Column<string>(type: "TEXT", nullable: true),
                    ProfileGroupID = table.Column<long>(type: "INTEGER", nullable: false),
                    SectionMetaDataID = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProfileEntry", x => x.ProfileEntryID);
                    // Required cascade: a ProfileEntry cannot exist without its group, and
                    // removing the group removes its entries in the same statement.
                    table.ForeignKey(
                        name: "FK_ProfileEntry_ProfileGroup_ProfileGroupID",
                        column: x => x.ProfileGroupID,
                        principalTable: "ProfileGroup",
                        principalColumn: "ProfileGroupID",
                        onDelete: ReferentialAction.Cascade);
                });

            // DeactivatedRegion hangs off ProfileEntry. Type is a free integer, and a region's
            // outline is held as separate point rows in DeactivatedRegionsPoint.
            migrationBuilder.CreateTable(
                name: "DeactivatedRegion",
                columns: table => new
                {
                    DeactivatedRegionID = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    ProfileEntryID = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key and the cascading foreign key tie each region to one ProfileEntry;
                    // deleting the entry deletes its regions and, through the next level, their
                    // points.
                    table.PrimaryKey("PK_DeactivatedRegion", x => x.DeactivatedRegionID);
                    table.ForeignKey(
                        name: "FK_DeactivatedRegion_ProfileEntry_ProfileEntryID",
                        column: x => x.ProfileEntryID,
                        principalTable: "ProfileEntry",
                        principalColumn: "ProfileEntryID",
                        onDelete: ReferentialAction.Cascade);
                });

            // ExportEntry has two required parents, ExportGroup and ProfileEntry, and deleting
            // either one deletes the export entry along with its annotations. SettingsID here is,
            // again, an unconstrained INTEGER. Both Vectorization columns are stored as REAL.
            migrationBuilder.CreateTable(
                name: "ExportEntry",
                columns: table => new
                {
                    ExportEntryID = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SettingsID = table.Column<long>(type: "INTEGER", nullable: false),
                    VectorizationFactor = table.Column<double>(type: "REAL", nullable: false),
                    VectorizationAlgorithm = table.Column<double>(type: "REAL", nullable: false),
                    ProfileEntryID = table.Column<long>(type: "INTEGER", nullable: false),
                    ExportGroupID = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The table needs both ExportGroup and ProfileEntry to exist already, so it is
                    // created after both of them.
                    table.PrimaryKey("PK_ExportEntry", x => x.ExportEntryID);
                    table.ForeignKey(
                        name: "FK_ExportEntry_ExportGroup_ExportGroupID",
                        column: x => x.ExportGroupID,
                        principalTable: "ExportGroup",
                        principalColumn: "ExportGroupID",
                        onDelete: ReferentialAction.Cascade);
                    // This cascade crosses the two trees. For example, deleting a ProfileGroup
                    // removes its ProfileEntry rows, and with them every ExportEntry in any
                    // ExportGroup that referenced those entries, even though the ExportGroup
                    // itself remains.
                    table.ForeignKey(
                        name: "FK_ExportEntry_ProfileEntry_ProfileEntryID",
                        column: x => x.ProfileEntryID,
                        principalTable: "ProfileEntry",
                        principalColumn: "ProfileEntryID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each SectionMetaData row belongs to one ProfileEntry, and the unique index created
            // at the end allows at most one row per entry. Unlike DxfSetting, MeasurementDate here
            // is required. The DbStation_ columns are the flattened fields of a required complex
            // property, as the designer model shows.
            migrationBuilder.CreateTable(
                name: "SectionMetaData",
                columns: table => new
                {
                    SectionMetaDataID = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Track = table.Column<string>(type: "TEXT", nullable: true),
                    MeasurementDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ProfileEntryID = table.Column<long>(type: "INTEGER", nullable: false),
                    DbStation_IsOverLength = table.Column<bool>(type: "INTEGER", nullable: false),
                    DbStation_Station = table.Column<double>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    // Deleting the owning ProfileEntry deletes this metadata row through the
                    // cascade below.
                    table.PrimaryKey("PK_SectionMetaData", x => x.SectionMetaDataID);
                    table.ForeignKey(
                        name: "FK_SectionMetaData_ProfileEntry_ProfileEntryID",
                        column: x => x.ProfileEntryID,
                        principalTable: "ProfileEntry",
                        principalColumn: "ProfileEntryID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each point row is one X/Y vertex of a deactivated region. The DbCoordinate_ prefix
            // comes from EF Core flattening the required complex property into two non-null REAL
            // columns. The table holds no ordering column.
            migrationBuilder.CreateTable(
                name: "DeactivatedRegionsPoint",
                columns: table => new
                {
                    DeactivatedRegionsPointID = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    DeactivatedRegionID = table.Column<long>(type: "INTEGER", nullable: false),
                    DbCoordinate_X = table.Column<double>(type: "REAL", nullable: false),
                    DbCoordinate_Y = table.Column<double>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    // Points cascade from their region, so a region deletion never leaves orphan
                    // vertices.
                    table.PrimaryKey("PK_DeactivatedRegionsPoint", x => x.DeactivatedRegionsPointID);
                    table.ForeignKey(
                        name: "FK_DeactivatedRegionsPoint_DeactivatedRegion_DeactivatedRegionID",
                        column: x => x.DeactivatedRegionID,
                        principalTable: "DeactivatedRegion",
                        principalColumn: "DeactivatedRegionID",
                        onDelete: ReferentialAction.Cascade);
                });

            // A dimensioning annotation stores three required coordinate pairs (first point,
            // second point and text position) as six REAL columns, plus free-text Layer and Color.
            // It belongs to one ExportEntry.
            migrationBuilder.CreateTable(
                name: "DimensioningAnnotation",
                columns: table => new
                {
                    DimensioningAnnotationID = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IsOrthogonal = table.Column<bool>(type: "INTEGER", nullable: false),
                    Layer = table.Column<string>(type: "TEXT", nullable: true),
                    Color = table.Column<string>(type: "TEXT", nullable: true),
                    ExportEntryID = table.Column<long>(type: "INTEGER", nullable: false),
                    FirstPointCoordinate_X = table.Column<double>(type: "REAL", nullable: false),
                    FirstPointCoordinate_Y = table.Column<double>(type: "REAL", nullable: false),
                    SecondPointCoordinate_X = table.Column<double>(type: "REAL", nullable: false),
                    SecondPointCoordinate_Y = table.Column<double>(type: "REAL", nullable: false),
                    TextCoordinate_X = table.Column<double>(type: "REAL", nullable: false),
                    TextCoordinate_Y = table.Column<double>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    // Deleting the ExportEntry removes its dimensioning annotations.
                    table.PrimaryKey("PK_DimensioningAnnotation", x => x.DimensioningAnnotationID);
                    table.ForeignKey(
                        name: "FK_DimensioningAnnotation_ExportEntry_ExportEntryID",
                        column: x => x.ExportEntryID,
                        principalTable: "ExportEntry",
                        principalColumn: "ExportEntryID",
                        onDelete: ReferentialAction.Cascade);
                });

            // A polyline annotation carries only style columns and its owner; its geometry lives
            // in PolyLineAnnotationPoint rows.
            migrationBuilder.CreateTable(
                name: "PolyLineAnnotation",
                columns: table => new
                {
                    PolyLineAnnotationID = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Layer = table.Column<string>(type: "TEXT", nullable: true),
                    Color = table.Column<string>(type: "TEXT", nullable: true),
                    ExportEntryID = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Deleting the ExportEntry removes its polyline annotations and, through the
                    // next table's cascade, their points.
                    table.PrimaryKey("PK_PolyLineAnnotation", x => x.PolyLineAnnotationID);
                    table.ForeignKey(
                        name: "FK_PolyLineAnnotation_ExportEntry_ExportEntryID",
                        column: x => x.ExportEntryID,
                        principalTable: "ExportEntry",
                        principalColumn: "ExportEntryID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each vertex row stores its coordinate pair plus a Bulge value as REAL. None of these
            // columns is nullable, so every vertex must supply a bulge.
            migrationBuilder.CreateTable(
                name: "PolyLineAnnotationPoint",
                columns: table => new
                {
                    PolyLineAnnotationPointID = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Bulge = table.Column<double>(type: "REAL", nullable: false),
                    PolyLineAnnotationID = table.Column<long>(type: "INTEGER", nullable: false),
                    Coordinate_X = table.Column<double>(type: "REAL", nullable: false),
                    Coordinate_Y = table.Column<double>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    // Points cascade from their PolyLineAnnotation.
                    table.PrimaryKey("PK_PolyLineAnnotationPoint", x => x.PolyLineAnnotationPointID);
                    table.ForeignKey(
                        name: "FK_PolyLineAnnotationPoint_PolyLineAnnotation_PolyLineAnnotationID",
                        column: x => x.PolyLineAnnotationID,
                        principalTable: "PolyLineAnnotation",
                        principalColumn: "PolyLineAnnotationID",
                        onDelete: ReferentialAction.Cascade);
                });

            // SQLite does not index foreign key columns by itself. These non-unique indexes let
            // child lookups by parent id, and the cascading deletes, avoid scanning the whole
            // child table.
            migrationBuilder.CreateIndex(
                name: "IX_DeactivatedRegion_ProfileEntryID",
                table: "DeactivatedRegion",
                column: "ProfileEntryID");

            migrationBuilder.CreateIndex(
                name: "IX_DeactivatedRegionsPoint_DeactivatedRegionID",
                table: "DeactivatedRegionsPoint",
                column: "DeactivatedRegionID");

            migrationBuilder.CreateIndex(
                name: "IX_DimensioningAnnotation_ExportEntryID",
                table: "DimensioningAnnotation",
                column: "ExportEntryID");

            // ExportEntry gets two indexes, one for each of its parent keys, so it can be found by
            // group or by profile entry.
            migrationBuilder.CreateIndex(
                name: "IX_ExportEntry_ExportGroupID",
                table: "ExportEntry",
                column: "ExportGroupID");

            migrationBuilder.CreateIndex(
                name: "IX_ExportEntry_ProfileEntryID",
                table: "ExportEntry",
                column: "ProfileEntryID");

            migrationBuilder.CreateIndex(
                name: "IX_PolyLineAnnotation_ExportEntryID",
                table: "PolyLineAnnotation",
                column: "ExportEntryID");

            migrationBuilder.CreateIndex(
                name: "IX_PolyLineAnnotationPoint_PolyLineAnnotationID",
                table: "PolyLineAnnotationPoint",
                column: "PolyLineAnnotationID");

            migrationBuilder.CreateIndex(
                name: "IX_ProfileEntry_ProfileGroupID",
                table: "ProfileEntry",
                column: "ProfileGroupID");

            // Because this index is unique, it enforces the one-to-one rule. A second
            // SectionMetaData row with the same ProfileEntryID fails with a constraint error
            // instead of being stored.
            migrationBuilder.CreateIndex(
                name: "IX_SectionMetaData_ProfileEntryID",
                table: "SectionMetaData",
                column: "ProfileEntryID",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops run leaves first, so no table is dropped while another table still holds a
            // foreign key to it. DeactivatedRegionsPoint, DimensioningAnnotation and
            // PolyLineAnnotationPoint have no dependents. DxfSetting has no relations at all, so
            // its position in this order does not matter.
            migrationBuilder.DropTable(
                name: "DeactivatedRegionsPoint");

            migrationBuilder.DropTable(
                name: "DimensioningAnnotation");

            migrationBuilder.DropTable(
                name: "DxfSetting");

            migrationBuilder.DropTable(
                name: "PolyLineAnnotationPoint");

            // SectionMetaData and DeactivatedRegion must go before ProfileEntry, since both
            // reference it.
            migrationBuilder.DropTable(
                name: "SectionMetaData");

            migrationBuilder.DropTable(
                name: "DeactivatedRegion");

            migrationBuilder.DropTable(
                name: "PolyLineAnnotation");

            // ExportEntry is dropped only after both annotation tables, and before its own
            // parents, ExportGroup and ProfileEntry.
            migrationBuilder.DropTable(
                name: "ExportEntry");

            migrationBuilder.DropTable(
                name: "ExportGroup");

            // ProfileEntry is dropped after every table that references it (SectionMetaData,
            // DeactivatedRegion and ExportEntry). ProfileGroup, the last parent, goes after it.
            migrationBuilder.DropTable(
                name: "ProfileEntry");

            migrationBuilder.DropTable(
                name: "ProfileGroup");
        }
    }
}
