using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261014072832_IncomeTax")]
    public partial class IncomeTax : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "IncomeTaxReturns",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AdjustmentsJson = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    LossDeduction = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    NonDeductibleAccounts = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PaidAdvances = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Year = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IncomeTaxReturns", x => x.Id);
                });

            migrationBuilder.CreateIndex(
                name: "IX_IncomeTaxReturns_CompanyId_Year",
                table: "IncomeTaxReturns",
                columns: new[] { "CompanyId", "Year" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "IncomeTaxReturns");
        }
                /// <inheritdoc />
                protected override void BuildTargetModel(ModelBuilder modelBuilder)
                {
        #pragma warning disable 612, 618
                    modelBuilder
                        .HasAnnotation("ProductVersion", "10.0.15")
                        .HasAnnotation("Relational:MaxIdentifierLength", 128);

                    SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

                    modelBuilder.Entity("Briremex.Api.Domain.IncomeTaxReturn", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("AdjustmentsJson")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("LossDeduction")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("NonDeductibleAccounts")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("PaidAdvances")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("datetime2");

                            b.Property<int>("Year")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Year")
                                .IsUnique();

                            b.ToTable("IncomeTaxReturns");
                        });
        #pragma warning restore 612, 618
                }
    }
}
