using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261014224202_OrganizationsAndLoginTokens")]
    public partial class OrganizationsAndLoginTokens : Migration
    {

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<DateTime>(
                name: "EmailConfirmedAt",
                table: "Users",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "LastLoginAt",
                table: "Users",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "OrganizationId",
                table: "Users",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "OrganizationId",
                table: "Companies",
                type: "TEXT",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "LoginTokens",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    UserId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TokenHash = table.Column<string>(type: "TEXT", nullable: false),
                    Purpose = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ExpiresAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UsedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LoginTokens", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LoginTokens_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "Organizations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Organizations", x => x.Id);
                });

            migrationBuilder.CreateIndex(
                name: "IX_Users_OrganizationId",
                table: "Users",
                column: "OrganizationId");

            migrationBuilder.CreateIndex(
                name: "IX_Companies_OrganizationId",
                table: "Companies",
                column: "OrganizationId");

            migrationBuilder.CreateIndex(
                name: "IX_LoginTokens_UserId",
                table: "LoginTokens",
                column: "UserId");

            migrationBuilder.AddForeignKey(
                name: "FK_Companies_Organizations_OrganizationId",
                table: "Companies",
                column: "OrganizationId",
                principalTable: "Organizations",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Users_Organizations_OrganizationId",
                table: "Users",
                column: "OrganizationId",
                principalTable: "Organizations",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Companies_Organizations_OrganizationId",
                table: "Companies");

            migrationBuilder.DropForeignKey(
                name: "FK_Users_Organizations_OrganizationId",
                table: "Users");

            migrationBuilder.DropTable(
                name: "LoginTokens");

            migrationBuilder.DropTable(
                name: "Organizations");

            migrationBuilder.DropIndex(
                name: "IX_Users_OrganizationId",
                table: "Users");

            migrationBuilder.DropIndex(
                name: "IX_Companies_OrganizationId",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "EmailConfirmedAt",
                table: "Users");

            migrationBuilder.DropColumn(
                name: "LastLoginAt",
                table: "Users");

            migrationBuilder.DropColumn(
                name: "OrganizationId",
                table: "Users");

            migrationBuilder.DropColumn(
                name: "OrganizationId",
                table: "Companies");
        }
                /// <inheritdoc />
                protected override void BuildTargetModel(ModelBuilder modelBuilder)
                {
        #pragma warning disable 612, 618
                    modelBuilder.HasAnnotation("ProductVersion", "10.0.15");

                    modelBuilder.Entity("Briremex.Api.Domain.Company", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<int>("AccountingUnitType")
                                .HasColumnType("INTEGER");

                            b.Property<int>("AnalyticDigits")
                                .HasColumnType("INTEGER");

                            b.Property<int>("AssetDepreciationMonths")
                                .HasColumnType("INTEGER");

                            b.Property<int>("AutoPostOnIssue")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("AutoStockIssueOnIssue")
                                .HasColumnType("INTEGER");

                            b.Property<string>("City")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Country")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Dic")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("EInvoiceInfo")
                                .HasColumnType("TEXT");

                            b.Property<string>("Email")
                                .HasColumnType("TEXT");

                            b.Property<int>("FiscalYearStartMonth")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("FxDiffInTaxBase")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Iban")
                                .HasColumnType("TEXT");

                            b.Property<string>("IcDph")
                                .HasColumnType("TEXT");

                            b.Property<string>("Ico")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal?>("IncomeTaxRatePercent")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("InterestRatePerDay")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("InvoiceTextAbove")
                                .HasColumnType("TEXT");

                            b.Property<string>("InvoiceTextBelow")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsDemo")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsVatPayer")
                                .HasColumnType("INTEGER");

                            b.Property<int>("IssuedInvoiceDueDays")
                                .HasColumnType("INTEGER");

                            b.Property<string>("LegalForm")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<byte[]>("Logo")
                                .HasColumnType("BLOB");

                            b.Property<string>("LogoContentType")
                                .HasColumnType("TEXT");

                            b.Property<bool>("ManualDocumentNumbers")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("OrganizationId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Phone")
                                .HasColumnType("TEXT");

                            b.Property<int>("ReceivedInvoiceDueDays")
                                .HasColumnType("INTEGER");

                            b.Property<string>("RegisterEntry")
                                .HasColumnType("TEXT");

                            b.Property<string>("Signature")
                                .HasColumnType("TEXT");

                            b.Property<string>("SkNace")
                                .HasColumnType("TEXT");

                            b.Property<string>("Street")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("TaxOfficeCode")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("VatCoefficient")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<bool>("VatOnPayment")
                                .HasColumnType("INTEGER");

                            b.Property<int>("VatPeriod")
                                .HasColumnType("INTEGER");

                            b.Property<string>("VatRegistration")
                                .HasColumnType("TEXT");

                            b.Property<string>("Web")
                                .HasColumnType("TEXT");

                            b.Property<string>("Zip")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("OrganizationId");

                            b.ToTable("Companies");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Organization", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("Organizations");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.User", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Email")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("EmailConfirmedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("GroupId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("LastLoginAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("OrganizationId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PasswordHash")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<int>("Role")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("Email")
                                .IsUnique();

                            b.HasIndex("GroupId");

                            b.HasIndex("OrganizationId");

                            b.ToTable("Users");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.UserGroup", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Description")
                                .HasColumnType("TEXT");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("PermissionsJson")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("UserGroups");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Company", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Organization", null)
                                .WithMany()
                                .HasForeignKey("OrganizationId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.User", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.UserGroup", null)
                                .WithMany()
                                .HasForeignKey("GroupId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.Organization", null)
                                .WithMany()
                                .HasForeignKey("OrganizationId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });
        #pragma warning restore 612, 618
                }
    }
}
