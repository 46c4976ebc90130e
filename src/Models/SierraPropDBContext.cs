/*
 * EF Core context over the Users, PropFirms and PropAccounts tables. Each new instance points at
 * SierraStep.db in the app data folder, so callers create one per unit of work inside a using
 * block.
 */
using Microsoft.EntityFrameworkCore;
using SierraStep.Helpers;
using System.IO;

namespace SierraStep.Models
{
    public class SierraPropDBContext : DbContext
    {
        public DbSet<User> Users { get; set; }
        public DbSet<PropFirm> PropFirms { get; set; }
        public DbSet<PropAccount> PropAccounts { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite($"Data Source={Path.Combine(AppDirectories.AppDataDirectory, "SierraStep.db")}");
        }
    }
}
