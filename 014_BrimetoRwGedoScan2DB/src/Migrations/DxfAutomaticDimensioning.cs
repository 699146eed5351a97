/*
 * Up adds nine non-nullable columns to the DxfSetting table, and Down drops the same nine. Four
 * are REAL values (AngularDistance, HorizontalDistance, ReferenceLevel, VerticalDistance), and
 * five are boolean switches stored as INTEGER. Each new column has a default, so rows that already
 * exist take those values when the migration runs. The partial class's designer half holds the
 * model that results.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Brimeto.Rw.GedoScan2.DB.Migrations
{
    /// <inheritdoc />
    public partial class DxfAutomaticDimensioning : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A non-nullable column added to a table that may already hold rows needs a default,
            // so every existing DxfSetting row reads 0.0 here until the setting is changed.
            migrationBuilder.AddColumn<double>(
                name: "AngularDistance",
                table: "DxfSetting",
                type: "REAL",
                nullable: false,
                defaultValue: 0.0);

            // SQLite has no boolean type, so the bool goes into an INTEGER column and false is
            // written as 0; existing settings start with this dimensioning kind switched off.
            migrationBuilder.AddColumn<bool>(
                name: "ApplyHorizontalDimensioning",
                table: "DxfSetting",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "ApplyNextPointDimensioning",
                table: "DxfSetting",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "ApplyPerpendicularDimensioning",
                table: "DxfSetting",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // Like the other switches, radial dimensioning is off by default for rows created
            // before this migration.
            migrationBuilder.AddColumn<bool>(
                name: "ApplyRadialDimensioning",
                table: "DxfSetting",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "ApplyVerticalDimensioning",
                table: "DxfSetting",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<double>(
                name: "HorizontalDistance",
                table: "DxfSetting",
                type: "REAL",
                nullable: false,
                defaultValue: 0.0);

            // Existing rows get a reference level of 0.0, which the rows keep until they are
            // edited.
            migrationBuilder.AddColumn<double>(
                name: "ReferenceLevel",
                table: "DxfSetting",
                type: "REAL",
                nullable: false,
                defaultValue: 0.0);

            migrationBuilder.AddColumn<double>(
                name: "VerticalDistance",
                table: "DxfSetting",
                type: "REAL",
                nullable: false,
                defaultValue: 0.0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down reverses Up column by column and throws away any values stored in these nine
            // columns.
            migrationBuilder.DropColumn(
                name: "AngularDistance",
                table: "DxfSetting");

            migrationBuilder.DropColumn(
                name: "ApplyHorizontalDimensioning",
                table: "DxfSetting");

            migrationBuilder.DropColumn(
                name: "ApplyNextPointDimensioning",
                table: "DxfSetting");

            migrationBuilder.DropColumn(
                name: "ApplyPerpendicularDimensioning",
                table: "DxfSetting");

            migrationBuilder.DropColumn(
                name: "ApplyRadialDimensioning",
                table: "DxfSetting");

            migrationBuilder.DropColumn(
                name: "ApplyVerticalDimensioning",
                table: "DxfSetting");

            migrationBuilder.DropColumn(
                name: "HorizontalDistance",
                table: "DxfSetting");

            migrationBuilder.DropColumn(
                name: "ReferenceLevel",
                table: "DxfSetting");

            // Once this last drop runs, DxfSetting has the same columns it had before Up.
            migrationBuilder.DropColumn(
                name: "VerticalDistance",
                table: "DxfSetting");
        }
    }
}
