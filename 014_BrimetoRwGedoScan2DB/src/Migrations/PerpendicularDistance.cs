/*
 * Adds a required PerpendicularDistance column to the DxfSetting table in Up and removes it in
 * Down, so the migration can be applied and rolled back.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Brimeto.Rw.GedoScan2.DB.Migrations
{
    /// <inheritdoc />
    public partial class PerpendicularDistance : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite rejects a NOT NULL column without a default, so existing rows get 0.0.
            migrationBuilder.AddColumn<double>(
                name: "PerpendicularDistance",
                table: "DxfSetting",
                type: "REAL",
                nullable: false,
                defaultValue: 0.0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards stored values, and reapplying Up resets them to 0.0.
            migrationBuilder.DropColumn(
                name: "PerpendicularDistance",
                table: "DxfSetting");
        }
    }
}
