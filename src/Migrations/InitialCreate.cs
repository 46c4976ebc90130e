/*
 * Entity Framework Core migration that builds the SQLite schema for SierraPropDBContext: three
 * tables with autoincrement integer keys, where PropAccounts links to PropFirms through a
 * cascading foreign key. Up creates PropFirms before PropAccounts because the foreign key needs
 * its principal table to exist. Down drops the tables in reverse order, so the dependent table
 * goes first. SQLite has no native date or boolean type, so DateTime columns are stored as TEXT
 * and bool columns as INTEGER.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SierraStep.Models;

#nullable disable

namespace SierraStep.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SierraPropDBContext))]
    [Migration("20260101000000_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every column is NOT NULL, so saving a PropFirm whose Apikey, AuthToken or other
            // string is null makes SaveChanges fail with a constraint error.
            migrationBuilder.CreateTable(
                name: "PropFirms",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PropName = table.Column<string>(type: "TEXT", nullable: false),
                    Username = table.Column<string>(type: "TEXT", nullable: false),
                    Apikey = table.Column<string>(type: "TEXT", nullable: false),
                    AuthToken = table.Column<string>(type: "TEXT", nullable: false),
                    AuthTokenExpiry = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PropFirms", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Email = table.Column<string>(type: "TEXT", nullable: false),
                    Password = table.Column<string>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "PropAccounts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TradingAccountID = table.Column<int>(type: "INTEGER", nullable: false),
                    TradingAccountName = table.Column<string>(type: "TEXT", nullable: false),
                    ParentPropFirmId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PropAccounts", x => x.Id);
                    // With Cascade, deleting a PropFirms row also deletes every PropAccounts row
                    // that points to it.
                    table.ForeignKey(
                        name: "FK_PropAccounts_PropFirms_ParentPropFirmId",
                        column: x => x.ParentPropFirmId,
                        principalTable: "PropFirms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The index on the foreign key speeds up finding a firm's accounts and the lookups
            // done for cascading deletes.
            migrationBuilder.CreateIndex(
                name: "IX_PropAccounts_ParentPropFirmId",
                table: "PropAccounts",
                column: "ParentPropFirmId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The dependent table is dropped first, because dropping PropFirms while PropAccounts
            // still references it would break the foreign key.
            migrationBuilder.DropTable(name: "PropAccounts");
            migrationBuilder.DropTable(name: "Users");
            migrationBuilder.DropTable(name: "PropFirms");
        }
    }
}
