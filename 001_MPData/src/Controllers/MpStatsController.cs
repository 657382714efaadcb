/*
 * Reads the statistics database through one EF Core context owned by each instance and created
 * from the injected configuration. Lookup methods query entity sets with LINQ, filter by optional
 * search text and cap the row count. The Stat methods run filtered stored procedures through
 * FromSqlRaw with six named parameters and map the rows onto entity types. Every query is
 * materialised with ToList before returning, so no open query outlives the call. ResetController
 * replaces the context with a fresh one built from the same configuration, RollBackEntity reloads
 * changed entities from the database, and Dispose releases the current context.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using MP.Data.DatabaseModels;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MP.Data.Controllers
{
    /// <summary>
    /// Read-side access to the statistics database. Each instance has its own context; only the
    /// logger is shared.
    /// </summary>
    public class MpStatsController : IDisposable
    {
        public List<AzioniUL> ActionsGetAll()
        {
            List<AzioniUL> dbResult = new List<AzioniUL>();

            // No ordering is applied, so rows come back in whatever order the database returns
            // them.
            dbResult = dbCtx
                .DbSetAzioniUL
                .ToList();

            return dbResult;
        }

        public List<AnagArticoli> ArticoliGetSearch(int numRecord, string searchVal = "")
        {
            List<AnagArticoli> dbResult = new List<AnagArticoli>();

            // When searchVal is empty, the IsNullOrEmpty term matches every row, so the call
            // returns the first numRecord articles by code; otherwise a row matches if its code,
            // description or drawing contains the text. Take follows OrderBy, so the cap applies
            // to the sorted set: searchVal "AB" with numRecord 10 yields at most ten matches,
            // lowest codes first, and numRecord 0 yields an empty list.
            dbResult = dbCtx
                .DbSetArticoli
                .Where(x =>
                x.CodArticolo.Contains(searchVal)
                || x.DescArticolo.Contains(searchVal)
                || x.Disegno.Contains(searchVal)
                || string.IsNullOrEmpty(searchVal)
                )
                .OrderBy(x => x.CodArticolo)
                .Take(numRecord)
                .ToList();

            return dbResult;
        }

        public List<ODL> CommesseGetSearch(int numRecord, string searchVal = "")
        {
            List<ODL> dbResult = new List<ODL>();

            // Same search rule as ArticoliGetSearch, but on KeyRichiesta alone: an empty searchVal
            // returns the first numRecord work orders by request key.
            dbResult = dbCtx
                .DbSetODL
                .Where(x =>
                    x.KeyRichiesta.Contains(searchVal)
                    || string.IsNullOrEmpty(searchVal)
                )
                .OrderBy(x => x.KeyRichiesta)
                .Take(numRecord)
                .ToList();

            return dbResult;
        }

        /// <summary>
        /// Disposes this instance's context; other instances keep theirs.
        /// </summary>
        public void Dispose()
        {
            dbCtx.Dispose();
        }

        public List<Macchine> MacchineGetAll()
        {
            List<Macchine> dbResult = new List<Macchine>();

            // Sorted by IdxMacchina, unlike ActionsGetAll, which applies no order.
            dbResult = dbCtx
                .DbSetMacchine
                .OrderBy(x => x.IdxMacchina)
                .ToList();

            return dbResult;
        }

        /// <summary>
        /// Swaps in a new context built from the stored configuration, dropping all tracked
        /// entities. The previous context is disposed.
        /// </summary>
        public void ResetController()
        {
            // The old context is disposed before the replacement is built, so entities read
            // earlier stop being tracked: the new context sees them as Detached, and
            // RollBackEntity then leaves them untouched.
            dbCtx.Dispose();
            dbCtx = new MoonPro_STATSContext(_configuration);
            Log.Info("Effettuato reset MpStatsController");
        }

        public bool RollBackEntity(object item)
        {
            bool answ = false;
            try
            {
                // Only Deleted or Modified entries are reloaded. Reload re-reads the row,
                // overwrites the entity's values and discards the pending change. Added, Unchanged
                // and Detached entities are left as they are.
                if ((dbCtx.Entry(item).State == EntityState.Deleted) || (dbCtx.Entry(item).State == EntityState.Modified))
                {
                    dbCtx.Entry(item).Reload();
                }
            }
            catch (Exception exc)
            {
                Log.Error($"Eccezione in rollBackEntity{Environment.NewLine}{exc}");
            }

            return answ;
        }

        /// <summary>
        /// Runs stp_UI_RC_GetByFilter with the date range and the machine, work order, request key
        /// and article filters; how each filter is applied is decided inside the procedure, not
        /// here.
        /// </summary>
        public List<ResControlli> StatControlliGetAll(DateTime DataStart, DateTime DataEnd, string IdxMacchina, int IdxODL, string KeyRichiesta, string CodArticolo)
        {
            List<ResControlli> dbResult = new List<ResControlli>();
            SqlParameter par01 = new SqlParameter("@dataFrom", DataStart);
            SqlParameter par02 = new SqlParameter("@dataTo", DataEnd);
            SqlParameter par03 = new SqlParameter("@idxMacchina", IdxMacchina);
            SqlParameter par04 = new SqlParameter("@IdxODL", IdxODL);
            SqlParameter par05 = new SqlParameter("@KeyRichiesta", KeyRichiesta);
            SqlParameter par06 = new SqlParameter("@CodArticolo", CodArticolo);

            // Parameters reach the procedure by position in this order; the @ names only bind each
            // placeholder to its SqlParameter, so any edit to this string must keep the
            // procedure's own parameter order.
            string querySql = $"EXEC stp_UI_RC_GetByFilter @dataFrom,@dataTo,@idxMacchina,@IdxODL,@KeyRichiesta,@CodArticolo";

            //resituisco elenco
            dbResult = dbCtx
                .DbSetControlli
                .FromSqlRaw<ResControlli>(querySql, par01, par02, par03, par04, par05, par06)
                .ToList();

            return dbResult;
        }

        /// <summary>
        /// Same parameter set and order as StatControlliGetAll. FromSqlRaw maps each result column
        /// onto DdbTurni by name, so the procedure's column names must match that entity's mapped
        /// properties.
        /// </summary>
        public List<DdbTurni> StatDdbGetAll(DateTime DataStart, DateTime DataEnd, string IdxMacchina, int IdxODL, string KeyRichiesta, string CodArticolo)
        {
            //resituisco elenco
            List<DdbTurni> dbResult = new List<DdbTurni>();
            SqlParameter par01 = new SqlParameter("@dataFrom", DataStart);
            SqlParameter par02 = new SqlParameter("@dataTo", DataEnd);
            SqlParameter par03 = new SqlParameter("@idxMacchina", IdxMacchina);
            SqlParameter par04 = new SqlParameter("@IdxODL", IdxODL);
            SqlParameter par05 = new SqlParameter("@KeyRichiesta", KeyRichiesta);
            SqlParameter par06 = new SqlParameter("@CodArticolo", CodArticolo);

            string querySql = $"EXEC stp_UI_DDBTurni_GetByFilter @dataFrom,@dataTo,@idxMacchina,@IdxODL,@KeyRichiesta,@CodArticolo";

            dbResult = dbCtx
                .DbSetDdbTurni
                .FromSqlRaw<DdbTurni>(querySql, par01, par02, par03, par04, par05, par06)
                .ToList();

            return dbResult;
        }

        /// <summary>
        /// Work orders through stp_UI_Odl_GetByFilter; results come back as tracked ODL entities in
        /// this instance's context.
        /// </summary>
        public List<ODL> StatOdlGetAll(DateTime DataStart, DateTime DataEnd, string IdxMacchina, int IdxODL, string KeyRichiesta, string CodArticolo)
        {
            List<ODL> dbResult = new List<ODL>();
            SqlParameter par01 = new SqlParameter("@dataFrom", DataStart);
            SqlParameter par02 = new SqlParameter("@dataTo", DataEnd);
            SqlParameter par03 = new SqlParameter("@idxMacchina", IdxMacchina);
            SqlParameter par04 = new SqlParameter("@IdxODL", IdxODL);
            SqlParameter par05 = new SqlParameter("@KeyRichiesta", KeyRichiesta);
            SqlParameter par06 = new SqlParameter("@CodArticolo", CodArticolo);

            string querySql = $"EXEC stp_UI_Odl_GetByFilter @dataFrom,@dataTo,@idxMacchina,@IdxODL,@KeyRichiesta,@CodArticolo";

            //resituisco elenco
            dbResult = dbCtx
                .DbSetODL
                .FromSqlRaw<ODL>(querySql, par01, par02, par03, par04, par05, par06)
                .ToList();

            return dbResult;
        }

        /// <summary>
        /// Same pattern as StatControlliGetAll, returning ResScarti rows.
        /// </summary>
        public List<ResScarti> StatScartiGetAll(DateTime DataStart, DateTime DataEnd, string IdxMacchina, int IdxODL, string KeyRichiesta, string CodArticolo)
        {
            List<ResScarti> dbResult = new List<ResScarti>();
            SqlParameter par01 = new SqlParameter("@dataFrom", DataStart);
            SqlParameter par02 = new SqlParameter("@dataTo", DataEnd);
            SqlParameter par03 = new SqlParameter("@idxMacchina", IdxMacchina);
            SqlParameter par04 = new SqlParameter("@IdxODL", IdxODL);
            SqlParameter par05 = new SqlParameter("@KeyRichiesta", KeyRichiesta);
            SqlParameter par06 = new SqlParameter("@CodArticolo", CodArticolo);

            string querySql = $"EXEC stp_UI_RS_GetByFilter @dataFrom,@dataTo,@idxMacchina,@IdxODL,@KeyRichiesta,@CodArticolo";

            //resituisco elenco
            dbResult = dbCtx
                .DbSetScarti
                .FromSqlRaw<ResScarti>(querySql, par01, par02, par03, par04, par05, par06)
                .ToList();

            return dbResult;
        }

        /// <summary>
        /// Same pattern as StatControlliGetAll; the OEE value on each TurniOee row is computed in
        /// that class from TotPeriodo, not read from the procedure.
        /// </summary>
        public List<TurniOee> StatTurniOeeGetAll(DateTime DataStart, DateTime DataEnd, string IdxMacchina, int IdxODL, string KeyRichiesta, string CodArticolo)
        {
            List<TurniOee> dbResult = new List<TurniOee>();
            SqlParameter par01 = new SqlParameter("@dataFrom", DataStart);
            SqlParameter par02 = new SqlParameter("@dataTo", DataEnd);
            SqlParameter par03 = new SqlParameter("@idxMacchina", IdxMacchina);
            SqlParameter par04 = new SqlParameter("@IdxODL", IdxODL);
            SqlParameter par05 = new SqlParameter("@KeyRichiesta", KeyRichiesta);
            SqlParameter par06 = new SqlParameter("@CodArticolo", CodArticolo);

            string querySql = $"EXEC stp_UI_TurniOee_GetByFilter @dataFrom,@dataTo,@idxMacchina,@IdxODL,@KeyRichiesta,@CodArticolo";

            //resituisco elenco
            dbResult = dbCtx
                .DbSetTurniOee
                .FromSqlRaw<TurniOee>(querySql, par01, par02, par03, par04, par05, par06)
                .ToList();

            return dbResult;
        }

        /// <summary>
        /// Same pattern as StatControlliGetAll, mapping stp_UI_UL_GetByFilter rows onto
        /// UserActionLog.
        /// </summary>
        public List<UserActionLog> StatUserLogGetAll(DateTime DataStart, DateTime DataEnd, string IdxMacchina, int IdxODL, string KeyRichiesta, string CodArticolo)
        {
            List<UserActionLog> dbResult = new List<UserActionLog>();
            SqlParameter par01 = new SqlParameter("@dataFrom", DataStart);
            SqlParameter par02 = new SqlParameter("@dataTo", DataEnd);
            SqlParameter par03 = new SqlParameter("@idxMacchina", IdxMacchina);
            SqlParameter par04 = new SqlParameter("@IdxODL", IdxODL);
            SqlParameter par05 = new SqlParameter("@KeyRichiesta", KeyRichiesta);
            SqlParameter par06 = new SqlParameter("@CodArticolo", CodArticolo);

            string querySql = $"EXEC stp_UI_UL_GetByFilter @dataFrom,@dataTo,@idxMacchina,@IdxODL,@KeyRichiesta,@CodArticolo";

            //resituisco elenco
            dbResult = dbCtx
                .DbSetUserLog
                .FromSqlRaw<UserActionLog>(querySql, par01, par02, par03, par04, par05, par06)
                .ToList();

            return dbResult;
        }

        /// <summary>
        /// Istanza del logger NLog
        /// </summary>
        private static Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Kept so that ResetController can build a replacement context with the same settings the
        /// constructor used.
        /// </summary>
        private IConfiguration _configuration;
        /// <summary>
        /// Replaced by ResetController. A DbContext does not support concurrent operations, so one
        /// instance should not serve parallel calls.
        /// </summary>
        private MoonPro_STATSContext dbCtx;

        /// <summary>
        /// Builds this instance's context from the configuration.
        /// </summary>
        public MpStatsController(IConfiguration configuration)
        {
            _configuration = configuration;
            dbCtx = new MoonPro_STATSContext(configuration);
            Log.Info($"Avviata classe MpStatsController");
        }
    }
}
