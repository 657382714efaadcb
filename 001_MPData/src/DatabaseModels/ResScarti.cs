/*
 * One row returned by stp_UI_RS_GetByFilter through DbSetScarti. It has no nullable value types,
 * so Qta, MatrOpr, IdxOdl and DataOraRif must be non-null in every result row or materialisation
 * fails.
 */
using System;

namespace MP.Data.DatabaseModels
{
    public class ResScarti
    {
        public string Causale { get; set; }

        public string CodArticolo { get; set; }

        public string CodMacchina { get; set; }

        public string Cognome { get; set; }

        public DateTime DataOraRif { get; set; }

        public string Descrizione { get; set; }

        public string IdxMacchina { get; set; }

        public int IdxOdl { get; set; }

        public string KeyRichiesta { get; set; }

        public int MatrOpr { get; set; }

        public string Nome { get; set; }

        public string Note { get; set; }

        public int Qta { get; set; }
    }
}
