using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    public partial class ComplaintNumbering : Migration
    {
                /// <inheritdoc />
                protected override void BuildTargetModel(ModelBuilder modelBuilder)
                {
        #pragma warning disable 612, 618
                    modelBuilder
                        .HasAnnotation("ProductVersion", "10.0.15")
                        .HasAnnotation("Relational:MaxIdentifierLength", 128);

                    SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

                    modelBuilder.Entity("Briremex.Api.Domain.Complaint", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("CreditNoteId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("CreditNoteNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("DeadlineAt")
                                .HasColumnType("date");

                            b.Property<string>("ItemDescription")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Reason")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("ReceivedAt")
                                .HasColumnType("date");

                            b.Property<int?>("Resolution")
                                .HasColumnType("int");

                            b.Property<DateOnly?>("ResolvedAt")
                                .HasColumnType("date");

                            b.Property<int>("Sequence")
                                .HasColumnType("int");

                            b.Property<Guid?>("SourceDocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("SourceDocumentNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<Guid?>("StockItemId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("Year")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("CreditNoteId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("SourceDocumentId");

                            b.HasIndex("StockItemId");

                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.HasIndex("CompanyId", "Year", "Sequence")
                                .IsUnique();

                            b.ToTable("Complaints");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Document", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly?>("AccountingDate")
                                .HasColumnType("date");

                            b.Property<Guid?>("CashRegisterId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ConstantSymbol")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ContractNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("ConvertedToId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ConvertedToNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("CounterAccount")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid?>("CreditedDocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("CreditedDocumentNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("CustomsConfirmed")
                                .HasColumnType("bit");

                            b.Property<DateOnly?>("DeliveryDate")
                                .HasColumnType("date");

                            b.Property<string>("DeliveryNoteNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("DueDate")
                                .HasColumnType("date");

                            b.Property<decimal>("ExchangeRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("ExternalNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ImportKey")
                                .HasColumnType("nvarchar(450)");

                            b.Property<bool>("IsEkasaSummary")
                                .HasColumnType("bit");

                            b.Property<bool>("IsLocked")
                                .HasColumnType("bit");

                            b.Property<bool>("IsOpeningItem")
                                .HasColumnType("bit");

                            b.Property<bool?>("IsSimplifiedInvoice")
                                .HasColumnType("bit");

                            b.Property<DateOnly>("IssueDate")
                                .HasColumnType("date");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<long?>("LegacyId")
                                .HasColumnType("bigint");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<string>("OrderNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("PaidAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("PartnerCity")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerCode")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerCountry")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerDic")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerIcDph")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerIco")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PartnerName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerStreet")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerZip")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("PaymentMethod")
                                .HasColumnType("int");

                            b.Property<Guid?>("PaysDocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PaysDocumentNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("ReceivedDate")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("RevaluedAt")
                                .HasColumnType("date");

                            b.Property<decimal?>("RevaluedRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Rounding")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<string>("SupplierIban")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int?>("SvClosingNo")
                                .HasColumnType("int");

                            b.Property<DateOnly>("TaxDate")
                                .HasColumnType("date");

                            b.Property<string>("TextAbove")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("TextBelow")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("TotalGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("TotalNet")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("TotalVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Transport")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Type")
                                .HasColumnType("int");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("VatApplyDate")
                                .HasColumnType("date");

                            b.Property<int?>("VatClosingNo")
                                .HasColumnType("int");

                            b.Property<bool>("VatLocked")
                                .HasColumnType("bit");

                            b.Property<bool>("VatNotApplied")
                                .HasColumnType("bit");

                            b.Property<bool>("VatOnPayment")
                                .HasColumnType("bit");

                            b.HasKey("Id");

                            b.HasIndex("ConvertedToId");

                            b.HasIndex("CreditedDocumentId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("PaysDocumentId");

                            b.HasIndex("SearchKey");

                            b.HasIndex("CompanyId", "ImportKey");

                            b.HasIndex("CompanyId", "Type", "Number");

                            b.ToTable("Documents");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Partner", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Bic")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("City")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ContactFirstName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ContactLastName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Country")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("DefaultDueDays")
                                .HasColumnType("int");

                            b.Property<string>("Dic")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Email")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Iban")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Iban2")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("IcDph")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Ico")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<bool>("IsNaturalPerson")
                                .HasColumnType("bit");

                            b.Property<bool>("IsVatPayer")
                                .HasColumnType("bit");

                            b.Property<long?>("LegacyId")
                                .HasColumnType("bigint");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Phone")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("PriceLevelId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<string>("ShortName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Street")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Web")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Zip")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("SearchKey");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("Partners");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("AvgPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly?>("CreatedAt")
                                .HasColumnType("date");

                            b.Property<string>("CustomsCode")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("DefaultSupplierId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Ean")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ExpenseAccount")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ForeignName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<int>("Kind")
                                .HasColumnType("int");

                            b.Property<decimal?>("MaxQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("MinQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("PurchasePrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("RevenueAccount")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("ReverseCharge")
                                .HasColumnType("bit");

                            b.Property<decimal>("SalePrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("SalePrice2")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("SalePrice3")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal?>("UsualQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int?>("WarrantyMonths")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("DefaultSupplierId");

                            b.HasIndex("SearchKey");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("StockItems");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Complaint", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("CreditNoteId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("SourceDocumentId");

                            b.HasOne("Briremex.Api.Domain.StockItem", null)
                                .WithMany()
                                .HasForeignKey("StockItemId");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Document", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("ConvertedToId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("CreditedDocumentId")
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

                    modelBuilder.Entity("Briremex.Api.Domain.StockItem", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("DefaultSupplierId")
                                .OnDelete(DeleteBehavior.SetNull);
                        });
        #pragma warning restore 612, 618
                }
    }
}
