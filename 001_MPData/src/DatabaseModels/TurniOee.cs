/*
 * One row from stp_UI_TurniOee_GetByFilter, plus an OEE figure computed on read from TotPeriodo;
 * both carry a two-decimal display format for UI binding.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MP.Data.DatabaseModels
{
    public class TurniOee
    {
        public string ClasseTempo { get; set; }

        public string CodArticolo { get; set; }

        public string CodMacchina { get; set; }

        public DateTime DataRif { get; set; }

        public string DescArticolo { get; set; }

        public string IdxMacchina { get; set; }


        [NotMapped, DisplayFormat(DataFormatString = "{0:N2}", ApplyFormatInEditMode = true)]
        public double OEE
        {
            get
            {
                // NotMapped stops EF from expecting an OEE column. The value is TotPeriodo divided
                // by 480: TotPeriodo 360 gives 0.75. It is not clamped, so totals above 480 give
                // more than 1.
                var res = (double)this.TotPeriodo / 480;
                return res;
            }
        }

        [DisplayFormat(DataFormatString = "{0:N2}", ApplyFormatInEditMode = true)]

        public decimal TotPeriodo { get; set; }

        public int? TotPz { get; set; }

        public string Turno { get; set; }
    }
}
