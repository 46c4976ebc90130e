/*
 * EF Core's snapshot of the current SierraPropDBContext model, which the migrations tooling
 * compares with the entity classes when it adds a migration and then rewrites. It describes three
 * tables. PropAccounts are each tied to one PropFirm through a required ParentPropFirmId key.
 * PropFirms hold credential and token fields, and Users hold login fields and two flags. A hand
 * edit changes what the next generated migration contains.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using SierraStep.Models;

#nullable disable

namespace SierraStep.Migrations
{
    [DbContext(typeof(SierraPropDBContext))]
    partial class SierraPropDBContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.10");

            modelBuilder.Entity("SierraStep.Models.PropAccount", b =>
                {
                    // Generated on add: the database assigns the key when a row is inserted, so
                    // new entities leave Id at its default of 0.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("ParentPropFirmId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TradingAccountID")
                        .HasColumnType("INTEGER");

                    // IsRequired makes the column NOT NULL; the same holds for each required
                    // string below.
                    b.Property<string>("TradingAccountName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // An index on the foreign key speeds up loading a firm's accounts and cascade
                    // deletes.
                    b.HasIndex("ParentPropFirmId");

                    b.ToTable("PropAccounts");
                });

            modelBuilder.Entity("SierraStep.Models.PropFirm", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Apikey")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("AuthToken")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // DateTime values are stored in a TEXT column here, as are all strings.
                    b.Property<DateTime>("AuthTokenExpiry")
                        .HasColumnType("TEXT");

                    b.Property<string>("PropName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Username")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("PropFirms");
                });

            modelBuilder.Entity("SierraStep.Models.User", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Booleans are stored in INTEGER columns; AutoLogin comes from the
                    // UserAutoLogin migration.
                    b.Property<bool>("AutoLogin")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Email")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Password")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Users");
                });

            modelBuilder.Entity("SierraStep.Models.PropAccount", b =>
                {
                    // Required with cascade: an account cannot exist without its firm, and
                    // deleting a firm deletes its accounts.
                    b.HasOne("SierraStep.Models.PropFirm", "ParentPropFirm")
                        .WithMany("PropAccounts")
                        .HasForeignKey("ParentPropFirmId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Navigations on both ends let queries load a firm from an account and the
                    // accounts from a firm.
                    b.Navigation("ParentPropFirm");
                });

            modelBuilder.Entity("SierraStep.Models.PropFirm", b =>
                {
                    b.Navigation("PropAccounts");
                });
#pragma warning restore 612, 618
        }
    }
}
