/*
 * One row from stp_UI_RC_GetByFilter with time, machine, work order, article, the EsitoOk flag,
 * MatrOpr and notes.
 */
using System;

namespace MP.Data.DatabaseModels
{
    public class ResControlli
    {
        public string CodArticolo { get; set; }

        public DateTime DataOra { get; set; }

        public bool EsitoOk { get; set; }

        public int IdxControllo { get; set; }

        public string IdxMacchina { get; set; }

        public int IdxOdl { get; set; }

        public int MatrOpr { get; set; }

        public string Note { get; set; }
    }
}
