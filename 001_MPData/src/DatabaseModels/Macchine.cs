/*
 * Holds the four string columns of the keyless v_UI_Macchine view, where only IdxMacchina is
 * required.
 */
#nullable disable

namespace MP.Data.DatabaseModels
{
    public partial class Macchine
    {
        public string CodMacchina { get; set; }
        public string Descrizione { get; set; }
        public string IdxMacchina { get; set; }
        public string Nome { get; set; }
    }
}
