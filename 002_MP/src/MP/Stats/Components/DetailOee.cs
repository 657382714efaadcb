/*
 * Renders one shift record as a Bootstrap card: a header line with date, shift and machine, then a
 * row of labelled columns for article, time class, duration, pieces and OEE. Every value is read
 * from currRecord with no null check, so a null currRecord throws at the first read.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MP.Data.DatabaseModels;

namespace MP.Stats.Components
{
    /// <summary>
    /// Card with the fields of the selected OEE shift record.
    /// </summary>
    public class DetailOee : ComponentBase
    {
        [Parameter]
        public TurniOee currRecord { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card my-2");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-header");
            builder.AddContent(4, $"{currRecord.DataRif:yyyy.MM.dd} | Turno {currRecord.Turno} | {currRecord.CodMacchina} ({currRecord.IdxMacchina})");
            builder.CloseElement();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "card-body row");
            AddField(builder, "Articolo", $"{currRecord.CodArticolo} {currRecord.DescArticolo}");
            AddField(builder, "Classe tempo", currRecord.ClasseTempo);
            // N2 gives two decimals with group separators in the current culture, so 7.5 shows as
            // 7.50.
            AddField(builder, "Durata", currRecord.TotPeriodo.ToString("N2"));
            // TotPz is nullable; a null count gives a null string, which AddContent renders as no
            // text.
            AddField(builder, "Pezzi", currRecord.TotPz?.ToString());
            // P2 multiplies by 100 and adds the percent sign, so a stored 0.853 shows as 85.30 %,
            // with spacing set by the culture.
            AddField(builder, "OEE %", currRecord.OEE.ToString("P2"));
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Every field reuses sequence numbers 7 to 10, as the items of a loop do.
        /// </summary>
        private static void AddField(RenderTreeBuilder builder, string label, string value)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "col");
            // The label goes in as raw markup, while the value, through AddContent, is encoded as
            // text.
            builder.AddMarkupContent(9, $"<div class=\"small text-muted\">{label}</div>");
            builder.AddContent(10, value);
            builder.CloseElement();
        }
    }
}
