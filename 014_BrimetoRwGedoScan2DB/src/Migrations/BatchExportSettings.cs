/*
 * Adds three required integer columns for batch export layout to the DxfSetting table in Up and
 * removes them in Down, so a rollback returns the table to its earlier shape.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Brimeto.Rw.GedoScan2.DB.Migrations
{
    /// <inheritdoc />
    public partial class BatchExportSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get 15 here, because a non-null column added to a table that already
            // holds rows needs a value for every one of them.
            migrationBuilder.AddColumn<int>(
                name: "BatchExportHorizontalOffset",
                table: "DxfSetting",
                type: "INTEGER",
                nullable: false,
                defaultValue: 15);

            // Existing settings rows start with a limit of 5 columns.
            migrationBuilder.AddColumn<int>(
                name: "BatchExportMaxColumns",
                table: "DxfSetting",
                type: "INTEGER",
                nullable: false,
                defaultValue: 5);

            migrationBuilder.AddColumn<int>(
                name: "BatchExportVerticalOffset",
                table: "DxfSetting",
                type: "INTEGER",
                nullable: false,
                defaultValue: 15);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any values that were stored in them.
            migrationBuilder.DropColumn(
                name: "BatchExportHorizontalOffset",
                table: "DxfSetting");

            migrationBuilder.DropColumn(
                name: "BatchExportMaxColumns",
                table: "DxfSetting");

            migrationBuilder.DropColumn(
                name: "BatchExportVerticalOffset",
                table: "DxfSetting");
        }
    }
}
