/*
 * Migration that adds the AutoLogin flag to Users; Down removes it again.
 */
using Microsoft.EntityFrameworkCore.Migrations;


#nullable disable

namespace SierraStep.Migrations
{
    /// <inheritdoc />
    public partial class UserAutoLogin : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable and the table may already hold rows, so existing users
            // get false.
            migrationBuilder.AddColumn<bool>(
                name: "AutoLogin",
                table: "Users",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards each user's stored flag.
            migrationBuilder.DropColumn(
                name: "AutoLogin",
                table: "Users");
        }
    }
}
