using System.Xml.Linq;
using System.Xml.Schema;

namespace Briremex.Api.Features.Filing;

/// <summary>
/// Prázdne tlačivo podľa XSD schémy FS SR: koreňový element a všetky jeho elementy v poradí schémy
/// (každý aspoň raz, pri výbere prvá možnosť), hodnoty prázdne alebo pevné/predvolené zo schémy.
/// Volajúci doplní hodnoty a výsledok overí <see cref="XsdValidator"/>.
/// </summary>
public static class FilingBlankForm
{
    /// <summary>
    /// Builds the blank root element. Lookups are by schema names, so the catalogue entry's
    /// RootElement must match a global element of its schema.
    /// </summary>
    public static XElement Create(XsdInfo info)
    {
        var set = XsdValidator.SchemaSet(info);
        // Matches on local name only, ignoring namespace; if two global elements share the name,
        // the first one enumerated wins.
        var root = set.GlobalElements.Values.Cast<XmlSchemaElement>()
            .FirstOrDefault(e => e.QualifiedName.Name == info.RootElement)
            ?? throw new InvalidOperationException($"Schéma {info.Form} nemá koreňový element „{info.RootElement}“.");
        return Build(root);
    }

    /// <summary>
    /// Recursive. Text-only and simple types get the schema's fixed value, else its default, else
    /// an empty string.
    /// </summary>
    private static XElement Build(XmlSchemaElement e)
    {
        var el = new XElement(XName.Get(e.QualifiedName.Name, e.QualifiedName.Namespace));
        if (e.ElementSchemaType is XmlSchemaComplexType ct)
        {
            // Only required or fixed attributes are emitted. A required attribute with neither
            // fixed nor default value is written as an empty string for the caller to fill.
            foreach (var a in ct.AttributeUses.Values.Cast<XmlSchemaAttribute>()
                         .Where(a => a.Use == XmlSchemaUse.Required || a.FixedValue != null))
                el.SetAttributeValue(XName.Get(a.QualifiedName.Name, a.QualifiedName.Namespace), a.FixedValue ?? a.DefaultValue ?? "");
            if (ct.ContentType is XmlSchemaContentType.TextOnly)
                el.Value = e.FixedValue ?? e.DefaultValue ?? "";
            else
                Add(el, ct.ContentTypeParticle);
        }
        else
            el.Value = e.FixedValue ?? e.DefaultValue ?? "";
        return el;
    }

    private static void Add(XElement parent, XmlSchemaParticle? particle)
    {
        if (particle is null) return;
        // MinOccurs is a decimal. Optional particles (MinOccurs 0) still get one copy so that
        // every field exists for the caller. MinOccurs 3 yields three copies.
        var count = (int)Math.Max(1m, particle.MinOccurs);
        for (var n = 0; n < count; n++)
        {
            switch (particle)
            {
                case XmlSchemaElement element:
                    parent.Add(Build(element));
                    break;
                case XmlSchemaChoice choice:
                    // Only the first alternative of a choice is built; any other branch must be
                    // created by the caller.
                    Add(parent, choice.Items.OfType<XmlSchemaParticle>().FirstOrDefault());
                    break;
                case XmlSchemaGroupBase group: // sequence, all
                    foreach (var item in group.Items.OfType<XmlSchemaParticle>()) Add(parent, item);
                    break;
            }
        }
    }
}
