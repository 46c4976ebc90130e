/*
 * Checks the database that TestServices.InitializeDatabase prepares, then saves and reads a
 * remembered user. The first test reads SQLite's own schema to confirm that the Users, PropFirms
 * and PropAccounts tables exist, that Users has an AutoLogin column, and that no migration is
 * still pending. The second test saves a user with AutoLogin set and finds it again with the same
 * flag query in a new context.
 */
using Microsoft.EntityFrameworkCore;
using SierraStep.Models;
using System.Linq;
using Xunit;

namespace SierraStep.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void Migrate_CreatesTheThreeTables_WithAutoLogin()
        {
            TestServices.InitializeDatabase();

            using var db = new SierraPropDBContext();
            // For a scalar type, SqlQueryRaw<string> reads a result column named Value, so the
            // table name is aliased to that; sqlite_master has one row per schema object, and type
            // = 'table' keeps only the tables.
            var tables = db.Database.SqlQueryRaw<string>("SELECT name AS Value FROM sqlite_master WHERE type = 'table'").ToList();
            Assert.Contains("Users", tables);
            Assert.Contains("PropFirms", tables);
            Assert.Contains("PropAccounts", tables);
            Assert.Contains("AutoLogin", db.Database.SqlQueryRaw<string>("SELECT name AS Value FROM pragma_table_info('Users')").ToList());
            Assert.Empty(db.Database.GetPendingMigrations());
        }

        [Fact]
        public void RememberedUser_IsFoundByAutoLogin()
        {
            TestServices.InitializeDatabase();

            // saved as LoginVM saves a remembered user
            using (var db = new SierraPropDBContext())
            {
                db.Users.Add(new User { Email = "trader@example.com", Password = "trader-password", IsActive = true, AutoLogin = true });
                db.SaveChanges();
            }

            // AppVM's query at start
            using (var db = new SierraPropDBContext())
            {
                // This is a second context, so the user is read back from the database file and
                // not from the first context's tracked entities.
                User autoLoginUser = db.Users.FirstOrDefault(u => u.AutoLogin == true);
                Assert.Equal("trader@example.com", autoLoginUser?.Email);
                // This line cannot throw on a null user, because the line above fails first when
                // no user is found.
                Assert.Equal("trader-password", autoLoginUser.Password);
            }
        }
    }
}
