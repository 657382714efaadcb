/*
 * Holds one row of the keyless v_UI_DDB_Turni view, which describes a machine state inside a shift
 * and period, together with order, article and pallet data. MoonPro_STATSContext maps IdxOdl to
 * the IdxODL column and Pallet to pallet, and stores the date columns as datetime. Because the
 * view has no key, rows are read without change tracking and cannot be saved back. One computed
 * property turns the state duration into minutes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

#nullable disable

namespace MP.Data.DatabaseModels
{
    public partial class DdbTurni
    {
        public int IdxStato { get; set; }
        public string ClasseTempo { get; set; }
        public string CodArticolo { get; set; }
        public string CodMacchina { get; set; }
        public DateTime DataRif { get; set; }
        public DateTime? DataTurnoFine { get; set; }
        public DateTime? DataTurnoInizio { get; set; }
        public string Descrizione { get; set; }
        public long? DurataPeriodo { get; set; }
        /// <summary>
        /// Nullable so that a row without a duration still loads; DurataMin then reports 0 for it.
        /// </summary>
        public long? DurataStato { get; set; }
        public DateTime? FinePeriodo { get; set; }
        public DateTime FineStato { get; set; }
        public string IdxMacchina { get; set; }
        public int? IdxOdl { get; set; }
        public DateTime InizioPeriodo { get; set; }
        public DateTime InizioStato { get; set; }
        public string KeyRichiesta { get; set; }
        public string Pallet { get; set; }
        public int? PzPalletProd { get; set; }
        public decimal? TempoCicloBase { get; set; }
        /// <summary>
        /// Not nullable, so a NULL in this view column fails when the row is materialized.
        /// </summary>
        public int TotPzProd { get; set; }
        public string Turno { get; set; }

        #region Campi calcolati
        /// <summary>
        /// NotMapped keeps EF from looking for a DurataMin column in v_UI_DDB_Turni.
        /// </summary>
        [NotMapped]
        [DisplayFormat(DataFormatString = "{0:N2}", ApplyFormatInEditMode = true)]
        public decimal DurataMin
        {
            // DurataStato is divided by 60,000, which reads it as milliseconds: 150,000 gives 2.5.
            // A null duration gives 0.
            get { return DurataStato != null ? (decimal)DurataStato / 60_000 : 0; }
        }
        #endregion
    }
}
