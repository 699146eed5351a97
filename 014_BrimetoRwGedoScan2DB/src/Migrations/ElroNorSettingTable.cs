/*
 * Creates the ElroNorSetting table when this migration is applied and drops it again on rollback.
 * Name and Description sit beside the operator-specific fields because the model maps the shared
 * Setting base type table-per-concrete-type.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Brimeto.Rw.GedoScan2.DB.Migrations;

/// <inheritdoc />
public partial class ElroNorSettingTable : Migration {
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder) {
        // Date is the only non-nullable column besides the key, so every inserted row must supply
        // it.
        migrationBuilder.CreateTable(
            name: "ElroNorSetting",
            columns: table => new
            {
                SettingID = table.Column<long>(type: "INTEGER", nullable: false).Annotation("Sqlite:Autoincrement", true),
                Name = table.Column<string>(type: "TEXT", nullable: true),
                Description = table.Column<string>(type: "TEXT", nullable: true),
                RouteID = table.Column<int>(type: "INTEGER", maxLength: 3, nullable: true),
                Section = table.Column<int>(type: "INTEGER", maxLength: 3, nullable: true),
                TrackNumber = table.Column<int>(type: "INTEGER", maxLength: 3, nullable: true),
                Issuer = table.Column<string>(type: "TEXT", maxLength: 5, nullable: true),
                Date = table.Column<DateTime>(type: "TEXT", nullable: false),
                Code = table.Column<string>(type: "TEXT", maxLength: 3, nullable: true),
                Comment = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
            },
            constraints: table => {
                // The key is an autoincrementing SQLite integer, so new rows get their SettingID
                // from the database.
                table.PrimaryKey("PK_ElroNorSetting", x => x.SettingID);
            });
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder) {
        // Rolling back drops the table and every settings row stored in it.
        migrationBuilder.DropTable(
            name: "ElroNorSetting");
    }
}
