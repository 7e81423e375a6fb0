/*
 * Maps the EInvoicePayload entity to the EInvoicePayloads table, caps its text columns and ties
 * each payload to a Document. One index limits each document to one payload per company, and
 * another finds payloads by content hash.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Briremex.Api.Domain;

namespace Briremex.Api.Data.Configurations;

public sealed class EInvoicePayloadConfiguration : IEntityTypeConfiguration<EInvoicePayload>
{
    public void Configure(EntityTypeBuilder<EInvoicePayload> builder)
    {
        builder.ToTable("EInvoicePayloads");
        builder.Property(x => x.FileName).HasMaxLength(260);
        builder.Property(x => x.RootElement).HasMaxLength(20);
        builder.Property(x => x.SupplierDocumentNumber).HasMaxLength(100);
        builder.Property(x => x.SupplierPeppolId).HasMaxLength(60);
        builder.Property(x => x.Sha256).HasMaxLength(64);
        // Deleting the document also deletes its payload row.
        builder.HasOne<Document>().WithMany().HasForeignKey(x => x.DocumentId).OnDelete(DeleteBehavior.Cascade);
        // A company can hold at most one payload for a given document.
        builder.HasIndex(x => new { x.CompanyId, x.DocumentId }).IsUnique();
        // This index is not unique, so identical content may be stored more than once within a
        // company and still be found by hash.
        builder.HasIndex(x => new { x.CompanyId, x.Sha256 });
    }
}
