/*
 * One row from stp_UI_UL_GetByFilter via DbSetUserLog: an Azione with its Valore, operator name
 * and MatrOpr, machine, work order, article and time. Its value-type members, DataOraRif, IdxLog,
 * IdxOdl, MatrOpr and Qta, need non-null columns.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MP.Data.DatabaseModels
{
    public class UserActionLog
    {
        public string Azione { get; set; }

        public string CodArticolo { get; set; }

        public string CodMacchina { get; set; }

        public string Cognome { get; set; }

        public DateTime DataOraRif { get; set; }

        public int IdxLog { get; set; }

        public string IdxMacchina { get; set; }

        public int IdxOdl { get; set; }

        public string KeyRichiesta { get; set; }

        public int MatrOpr { get; set; }

        public string Nome { get; set; }

        public decimal Qta { get; set; }

        public string Valore { get; set; }
    }
}
