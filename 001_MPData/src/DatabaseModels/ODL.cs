/*
 * Holds one work-order row as returned by DbSetODL and by stp_UI_Odl_GetByFilter: article and
 * parent article, request key and parent key, machine, dates, piece counters and Tcassegnato. The
 * nullable dates and PzPallet accept database NULLs; the other value types need non-null columns.
 */
using System;

namespace MP.Data.DatabaseModels
{
    public class ODL
    {
        public string CodArticolo { get; set; }

        public string CodArticoloParent { get; set; }

        public DateTime? DataFine { get; set; }

        public DateTime? DataInizio { get; set; }

        public DateTime? DueDate { get; set; }

        public string IdxMacchina { get; set; }

        public int IdxOdl { get; set; }

        public string KeyRichiesta { get; set; }

        public string KeyRichiestaParent { get; set; }

        public int NumPezzi { get; set; }

        public int NumPezziEv { get; set; }

        public int NumPezziRil { get; set; }

        public int NumPezziSca { get; set; }

        public int? PzPallet { get; set; }

        public decimal Tcassegnato { get; set; }
    }
}
