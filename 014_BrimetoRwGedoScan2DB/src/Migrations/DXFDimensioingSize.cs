/*
 * Up adds two non-null integer columns to DxfSetting, each defaulting to 100, and Down drops both
 * again, undoing Up.
 */
#nullable disable
using Microsoft.EntityFrameworkCore.Migrations;

namespace Brimeto.Rw.GedoScan2.DB.Migrations
{
    /// <inheritdoc />
    public partial class DXFDimensioingSize : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Without the default, existing rows would have no value for this non-null column, so
            // each existing row gets 100.
            migrationBuilder.AddColumn<int>(
                name: "DimensioningArrowSize",
                table: "DxfSetting",
                type: "INTEGER",
                nullable: false,
                defaultValue: 100);

            migrationBuilder.AddColumn<int>(
                name: "DimensioningTextSize",
                table: "DxfSetting",
                type: "INTEGER",
                nullable: false,
                defaultValue: 100);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any sizes saved since Up ran, and running Up again restores 100,
            // not the saved values.
            migrationBuilder.DropColumn(
                name: "DimensioningArrowSize",
                table: "DxfSetting");

            migrationBuilder.DropColumn(
                name: "DimensioningTextSize",
                table: "DxfSetting");
        }
    }
}
