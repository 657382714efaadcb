/*
 * Holds one row of the AAUL table, which MoonPro_STATSContext keys by Azione.
 */
#nullable disable

namespace MP.Data.DatabaseModels
{
    public partial class AzioniUL
    {
        public string Azione { get; set; }
        public string Class { get; set; }
        public string Descrizione { get; set; }
    }
}
