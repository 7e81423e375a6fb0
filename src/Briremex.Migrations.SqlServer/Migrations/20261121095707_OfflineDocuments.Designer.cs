using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261121095707_OfflineDocuments")]
    public partial class OfflineDocuments : Migration
    {
                /// <inheritdoc />
                protected override void BuildTargetModel(ModelBuilder modelBuilder)
                {
        #pragma warning disable 612, 618
                    modelBuilder
                        .HasAnnotation("ProductVersion", "10.0.15")
                        .HasAnnotation("Relational:MaxIdentifierLength", 128);

                    SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

                    modelBuilder.Entity("Briremex.Api.Domain.OfflineLease", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("AcquiredAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("DeviceId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("ExpiresAt")
                                .HasColumnType("datetime2");

                            b.Property<long>("LastSeq")
                                .HasColumnType("bigint");

                            b.Property<Guid>("LeaseId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("ReleasedAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid>("UserId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("LeaseId")
                                .IsUnique();

                            b.HasIndex("CompanyId", "ExpiresAt");

                            b.ToTable("OfflineLeases", (string)null);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.OfflineReceipt", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("ClientAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("DeviceId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("DiscardedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateTime?>("EffectiveDate")
                                .HasColumnType("datetime2");

                            b.Property<Guid>("LeaseId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Location")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Path")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime>("ReceivedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("RequestHash")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("nvarchar(64)");

                            b.Property<string>("Response")
                                .HasColumnType("nvarchar(max)");

                            b.Property<long>("Seq")
                                .HasColumnType("bigint");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<Guid>("UserId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "LeaseId", "Seq")
                                .IsUnique();

                            b.ToTable("OfflineReceipts", (string)null);
                        });
        #pragma warning restore 612, 618
                }
    }
}
