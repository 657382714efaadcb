/*
 * Holds the four string columns of the keyless v_UI_AnagArticoli view, all of which
 * MoonPro_STATSContext marks as required.
 */
#nullable disable

namespace MP.Data.DatabaseModels
{
    public partial class AnagArticoli
    {
        public string CodArticolo { get; set; }
        public string DescArticolo { get; set; }
        public string Disegno { get; set; }
        public string Tipo { get; set; }
    }
}
