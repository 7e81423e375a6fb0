using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261027011759_EkasaRegisters")]
    partial class EkasaRegisters
    {

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "EkasaPaidBy",
                table: "Documents",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "EkasaReceiptId",
                table: "Documents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "EkasaRegisterId",
                table: "Documents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "EkasaSentAt",
                table: "Documents",
                type: "TEXT",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "EkasaRegisters",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CashRegisterId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Code = table.Column<string>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    Kind = table.Column<int>(type: "INTEGER", nullable: false),
                    Location = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Note = table.Column<string>(type: "TEXT", nullable: true),
                    CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EkasaRegisters", x => x.Id);
                    table.ForeignKey(
                        name: "FK_EkasaRegisters_CashRegisters_CashRegisterId",
                        column: x => x.CashRegisterId,
                        principalTable: "CashRegisters",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            migrationBuilder.CreateIndex(
                name: "IX_Documents_CompanyId_EkasaRegisterId",
                table: "Documents",
                columns: new[] { "CompanyId", "EkasaRegisterId" });

            migrationBuilder.CreateIndex(
                name: "IX_Documents_EkasaRegisterId",
                table: "Documents",
                column: "EkasaRegisterId");

            migrationBuilder.CreateIndex(
                name: "IX_EkasaRegisters_CashRegisterId",
                table: "EkasaRegisters",
                column: "CashRegisterId");

            migrationBuilder.CreateIndex(
                name: "IX_EkasaRegisters_CompanyId_Code",
                table: "EkasaRegisters",
                columns: new[] { "CompanyId", "Code" },
                unique: true);

            migrationBuilder.AddForeignKey(
                name: "FK_Documents_EkasaRegisters_EkasaRegisterId",
                table: "Documents",
                column: "EkasaRegisterId",
                principalTable: "EkasaRegisters",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Documents_EkasaRegisters_EkasaRegisterId",
                table: "Documents");

            migrationBuilder.DropTable(
                name: "EkasaRegisters");

            migrationBuilder.DropIndex(
                name: "IX_Documents_CompanyId_EkasaRegisterId",
                table: "Documents");

            migrationBuilder.DropIndex(
                name: "IX_Documents_EkasaRegisterId",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "EkasaPaidBy",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "EkasaReceiptId",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "EkasaRegisterId",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "EkasaSentAt",
                table: "Documents");
        }
                /// <inheritdoc />
                protected override void BuildTargetModel(ModelBuilder modelBuilder)
                {
        #pragma warning disable 612, 618
                    modelBuilder.HasAnnotation("ProductVersion", "10.0.15");

                    modelBuilder.Entity("Briremex.Api.Domain.CashRegister", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("RevaluedAt")
                                .HasColumnType("TEXT");

                            b.Property<decimal?>("RevaluedRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<int>("Valuation")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("CashRegisters");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Document", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("AccountingDate")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CashRegisterId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("ConstantSymbol")
                                .HasColumnType("TEXT");

                            b.Property<string>("ContractNumber")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("ConvertedToId")
                                .HasColumnType("TEXT");

                            b.Property<string>("ConvertedToNumber")
                                .HasColumnType("TEXT");

                            b.Property<string>("CounterAccount")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CreditedDocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("CreditedDocumentNumber")
                                .HasColumnType("TEXT");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("CustomsConfirmed")
                                .HasColumnType("INTEGER");

                            b.Property<DateOnly?>("DeliveryDate")
                                .HasColumnType("TEXT");

                            b.Property<string>("DeliveryNoteNumber")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("DueDate")
                                .HasColumnType("TEXT");

                            b.Property<int?>("EkasaPaidBy")
                                .HasColumnType("INTEGER");

                            b.Property<string>("EkasaReceiptId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("EkasaRegisterId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("EkasaSentAt")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("ExchangeRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("ExternalNumber")
                                .HasColumnType("TEXT");

                            b.Property<string>("ImportKey")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsEkasaSummary")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsLocked")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsOpeningItem")
                                .HasColumnType("INTEGER");

                            b.Property<bool?>("IsSimplifiedInvoice")
                                .HasColumnType("INTEGER");

                            b.Property<DateOnly>("IssueDate")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("TEXT");

                            b.Property<long?>("LegacyId")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("OrderNumber")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("PaidAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerCity")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerCode")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerCountry")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerDic")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerIcDph")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerIco")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerName")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerStreet")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerZip")
                                .HasColumnType("TEXT");

                            b.Property<int>("PaymentMethod")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("PaysDocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PaysDocumentNumber")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("ReceivedDate")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("RevaluedAt")
                                .HasColumnType("TEXT");

                            b.Property<decimal?>("RevaluedRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Rounding")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("TEXT");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.Property<string>("SupplierIban")
                                .HasColumnType("TEXT");

                            b.Property<int?>("SvClosingNo")
                                .HasColumnType("INTEGER");

                            b.Property<DateOnly>("TaxDate")
                                .HasColumnType("TEXT");

                            b.Property<string>("TextAbove")
                                .HasColumnType("TEXT");

                            b.Property<string>("TextBelow")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalNet")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Transport")
                                .HasColumnType("TEXT");

                            b.Property<int>("Type")
                                .HasColumnType("INTEGER");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("VatApplyDate")
                                .HasColumnType("TEXT");

                            b.Property<int?>("VatClosingNo")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("VatLocked")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("VatNotApplied")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("VatOnPayment")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("CashRegisterId");

                            b.HasIndex("ConvertedToId");

                            b.HasIndex("CreditedDocumentId");

                            b.HasIndex("EkasaRegisterId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("PaysDocumentId");

                            b.HasIndex("SearchKey");

                            b.HasIndex("CompanyId", "EkasaRegisterId");

                            b.HasIndex("CompanyId", "ImportKey");

                            b.HasIndex("CompanyId", "Type", "Number");

                            b.ToTable("Documents");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.EkasaRegister", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CashRegisterId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<int>("Kind")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Location")
                                .HasColumnType("TEXT");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("CashRegisterId");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("EkasaRegisters");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JournalEntry", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("ApprovedBy")
                                .HasColumnType("TEXT");

                            b.Property<string>("CancelReason")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CancelledByEntryId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("CorrectedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("CorrectedBy")
                                .HasColumnType("TEXT");

                            b.Property<string>("CorrectionReason")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("CreatedBy")
                                .HasColumnType("TEXT");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("ExchangeRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<bool>("ExcludeFromSaldo")
                                .HasColumnType("INTEGER");

                            b.Property<int>("FiscalYear")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsLocked")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsSystem")
                                .HasColumnType("INTEGER");

                            b.Property<int>("Number")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Origin")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerName")
                                .HasColumnType("TEXT");

                            b.Property<int>("Period")
                                .HasColumnType("INTEGER");

                            b.Property<string>("PostedBy")
                                .HasColumnType("TEXT");

                            b.Property<string>("RecordedBy")
                                .HasColumnType("TEXT");

                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("TEXT");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("CancelledByEntryId");

                            b.HasIndex("DocumentId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("CompanyId", "FiscalYear", "Number")
                                .IsUnique()
                                .HasDatabaseName("IX_JournalEntries_CompanyId_FiscalYear_Number");

                            b.ToTable("JournalEntries");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Partner", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Bic")
                                .HasColumnType("TEXT");

                            b.Property<string>("City")
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("ContactFirstName")
                                .HasColumnType("TEXT");

                            b.Property<string>("ContactLastName")
                                .HasColumnType("TEXT");

                            b.Property<string>("Country")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<int>("DefaultDueDays")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Dic")
                                .HasColumnType("TEXT");

                            b.Property<string>("Email")
                                .HasColumnType("TEXT");

                            b.Property<string>("Iban")
                                .HasColumnType("TEXT");

                            b.Property<string>("Iban2")
                                .HasColumnType("TEXT");

                            b.Property<string>("IcDph")
                                .HasColumnType("TEXT");

                            b.Property<string>("Ico")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsNaturalPerson")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsVatPayer")
                                .HasColumnType("INTEGER");

                            b.Property<long?>("LegacyId")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Phone")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PriceLevelId")
                                .HasColumnType("TEXT");

                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("ShortName")
                                .HasColumnType("TEXT");

                            b.Property<string>("Street")
                                .HasColumnType("TEXT");

                            b.Property<string>("Web")
                                .HasColumnType("TEXT");

                            b.Property<string>("Zip")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("SearchKey");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("Partners");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Document", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.CashRegister", null)
                                .WithMany()
                                .HasForeignKey("CashRegisterId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("ConvertedToId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("CreditedDocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.EkasaRegister", null)
                                .WithMany()
                                .HasForeignKey("EkasaRegisterId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Partner", "Partner")
                                .WithMany()
                                .HasForeignKey("PartnerId");

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("PaysDocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.Navigation("Partner");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.EkasaRegister", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.CashRegister", null)
                                .WithMany()
                                .HasForeignKey("CashRegisterId")
                                .OnDelete(DeleteBehavior.SetNull);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JournalEntry", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("CancelledByEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });
        #pragma warning restore 612, 618
                }
    }
}
