/*
 * Serves statistics lists and dropdown choices to callers, reading through a database controller
 * built from configuration. Each Stat* method that takes a SelectData turns the filter into a
 * cache key with getCacheKey. On a hit it returns the list deserialized from the distributed
 * cache's JSON; on a miss it queries the controller, stores the JSON with the cacheOpt expirations
 * and logs the elapsed milliseconds. The dropdown methods build AutocompleteModel lists straight
 * from the controller with no caching. Any database read needs the dbController the constructor
 * creates, which happens only when the Mp.Stats connection string is set.
 */
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MP.Data;
using MP.Data.Controllers;
using MP.Data.DatabaseModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace MP.Stats.Data
{
    /// <summary>
    /// The configuration, logger and connection-string fields are static, so every instance shares
    /// them, and each new instance replaces the shared configuration and logger.
    /// </summary>
    public class MpStatsService
    {
        // Campo statico per la configurazione, impostato tramite DI nel costruttore.
        private static IConfiguration? _configuration;
        // Create a field for the logger service instance
        private static ILogger<MpStatsService> _logger;
        // cache con serializzazione...
        private readonly IDistributedCache distributedCache;

        // altra
        private readonly IMemoryCache memoryCache;

        /// <summary>
        /// Lista azioni Utente Loader (x scope mappa)
        /// </summary>
        private static List<AzioniUL> ActionsList = new List<AzioniUL>();

        /// <summary>
        /// Effettua log pressochè custom verso NLOG
        /// </summary>
        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Controller accessi al DB
        /// </summary>
        public MpStatsController dbController = null!;

        /// <summary>
        /// Stringa connessione al DB
        /// </summary>
        protected static string connStringBBM = "";

        /// <summary>
        /// Stringa connessione a DB per ricavo dati Fatture...
        /// </summary>
        protected static string connStringFatt = "";

        /// <summary>
        /// Tempo in minuti scadenza cache memoria (assoluto)
        /// </summary>
        private int chAbsExp = 15;

        /// <summary>
        /// Tempo in minuti scadenza cache memoria (sliding)
        /// </summary>
        private int chSliExp = 5;

        /// <summary>
        /// Oggetto opzioni di cache...
        /// </summary>
        private DistributedCacheEntryOptions cacheOpt
        {
            get
            {
                // New options are built on every read, so each cache write gets its own deadline:
                // an entry expires 15 minutes after it was written even if it is read every few
                // minutes, and sooner if it goes 5 minutes without a read.
                DistributedCacheEntryOptions cacheOptions = new DistributedCacheEntryOptions()
                    .SetAbsoluteExpiration(DateTime.Now.AddMinutes(chAbsExp)) // timeout Assoluto!
                    .SetSlidingExpiration(TimeSpan.FromMinutes(chSliExp)); // Ultimo accesso...
                return cacheOptions;
            }
        }

        /// <summary>
        /// Init DB controller from configuration
        /// </summary>
        /// <param name="logger"></param>
        public MpStatsService(IConfiguration configuration, ILogger<MpStatsService> logger, IMemoryCache memoryCache, IDistributedCache distributedCache)
        {
            _logger = logger;
            _configuration = configuration;
            this.memoryCache = memoryCache;
            this.distributedCache = distributedCache;

            // When the connection string is empty, only an error is logged and dbController is not
            // assigned.
            string connStr = _configuration.GetConnectionString("Mp.Stats");
            // The connection string is only checked for presence here; the controller is built
            // from the whole configuration, not from connStr.
            if (string.IsNullOrEmpty(connStr))
            {
                _logger.LogError("ConnString empty!");
            }
            else
            {
                // init controller...
                dbController = new MpStatsController(configuration);
                System.Text.StringBuilder source = new System.Text.StringBuilder();
                source.AppendLine("DbController OK");
                _logger.LogInformation(source.ToString());
            }
        }

        /// <summary>
        /// Crea cache key da filtro corrente
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="CurrFilter"></param>
        /// <returns></returns>
        protected string getCacheKey(string TableName, SelectData CurrFilter)
        {
            // Joins the table prefix and each filter field behind fixed tags. For example, a
            // default filter on ODL gives MP:STATS:ODL:M_*:A_*:K_*:O_-999:D_ followed by start and
            // end as yyyyMMddHHmm joined by an underscore. Dates are cut to the minute, so filters
            // that differ only in seconds share one cache entry.
            string source = $"{ TableName }" +
                $":M_{ CurrFilter.IdxMacchina }" +
                $":A_{ CurrFilter.CodArticolo }" +
                $":K_{ CurrFilter.KeyRichiesta }" +
                $":O_{ CurrFilter.IdxOdl }" +
                $":D_{ CurrFilter.DateStart:yyyyMMddHHmm}" +
                $"_{ CurrFilter.DateEnd:yyyyMMddHHmm}";
            return source;
        }

        /// <summary>
        /// Uses one fixed key whatever the caller, so all callers share a single cached copy of the
        /// full action list until it expires.
        /// </summary>
        public async Task<List<AzioniUL>> ActionsGetAll()
        {
            List<AzioniUL> dbResult = new List<AzioniUL>();

            // serializzazione con caching...
            string fatcKey = "MP:STATS:AZIONI_ALL";

            // lettura da cache o se non presente transit
            string? rawRes = await distributedCache.GetStringAsync(fatcKey);
            // A null string means the key is absent or expired. An empty list is stored as its
            // JSON text, so it counts as a hit on later calls.
            if (rawRes != null)
            {
                dbResult = JsonConvert.DeserializeObject<List<AzioniUL>>(rawRes);
            }
            else
            {
                // The timing covers the database read, the serialization and the cache write
                // together.
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                dbResult = dbController.ActionsGetAll();
                rawRes = JsonConvert.SerializeObject(dbResult);
                await distributedCache.SetStringAsync(fatcKey, rawRes, cacheOpt);
                stopWatch.Stop();
                TimeSpan ts = stopWatch.Elapsed;
                Log.Info($"Effettuata lettura da DB + caching per AzioniUL: {ts.TotalMilliseconds} ms");
            }

            return await Task.FromResult(dbResult);
        }

        /// <summary>
        /// The first entry always has value "*", the same value SelectData uses as the default for
        /// its string fields.
        /// </summary>
        public Task<List<AutocompleteModel>> ArticoliGetSearch(int numRecord, string searchVal = "")
        {
            List<AutocompleteModel> result = new List<AutocompleteModel>();
            result.Add(new AutocompleteModel() { LabelField = "--- TUTTE ---", ValueField = "*" });
            // A numRecord below zero skips the database, so only the "*" entry is returned.
            if (numRecord > -1)
            {
                result.AddRange(dbController.ArticoliGetSearch(numRecord, searchVal).Select(x =>
                {
                    AutocompleteModel item = new AutocompleteModel();
                    // The label joins code, description and drawing with spaces, while the value
                    // carries only CodArticolo.
                    item.LabelField = $"{x.CodArticolo} {x.DescArticolo} {x.Disegno}";
                    item.ValueField = x.CodArticolo;
                    return item;
                }).ToList());
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Builds its entries from the machine list, with IdxMacchina as both label and value,
        /// after the same leading "*" entry.
        /// </summary>
        public async Task<List<AutocompleteModel>> ArticoliList(string searchVal)
        {
            List<AutocompleteModel> result = new List<AutocompleteModel>();
            result.Add(new AutocompleteModel() { LabelField = "--- TUTTE ---", ValueField = "*" });
            List<Macchine> source = dbController.MacchineGetAll();
            result.AddRange(source.Select(x => new AutocompleteModel()
            {
                LabelField = x.IdxMacchina,
                ValueField = x.IdxMacchina
            }).ToList());

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Same shape as ArticoliGetSearch: the "*" entry first, then the controller's rows when
        /// numRecord is not below zero.
        /// </summary>
        public Task<List<AutocompleteModel>> CommesseGetSearch(int numRecord, string searchVal = "")
        {
            List<AutocompleteModel> result = new List<AutocompleteModel>();
            result.Add(new AutocompleteModel() { LabelField = "--- TUTTE ---", ValueField = "*" });
            if (numRecord > -1)
            {
                result.AddRange(dbController.CommesseGetSearch(numRecord, searchVal).Select(x =>
                {
                    // The label pairs the article code with KeyRichiesta, and the value is
                    // KeyRichiesta alone.
                    return new AutocompleteModel()
                    {
                        LabelField = $"{x.CodArticolo} | {x.KeyRichiesta}",
                        ValueField = x.KeyRichiesta
                    };
                }).ToList());
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Uncached: every call re-reads the machine list from the controller and copies it into a
        /// new list.
        /// </summary>
        public Task<List<Macchine>> MacchineGetAll()
        {
            return Task.FromResult(dbController.MacchineGetAll().ToList());
        }

        public Task<List<AutocompleteModel>> MachineList()
        {
            List<AutocompleteModel> result = new List<AutocompleteModel>();
            result.Add(new AutocompleteModel() { LabelField = "--- TUTTE ---", ValueField = "*" });
            // The label joins IdxMacchina, Nome and Descrizione and keeps a trailing space. The
            // value is IdxMacchina, matching the field SelectData filters on.
            result.AddRange((from x in dbController.MacchineGetAll()
                             let item = new AutocompleteModel()
                             {
                                 LabelField = $"{x.IdxMacchina} | {x.Nome} {x.Descrizione} ",
                                 ValueField = x.IdxMacchina
                             }
                             select item).ToList());

            return Task.FromResult(result);
        }

        /// <summary>
        /// Hands the object to the controller's RollBackEntity. No cache entry is touched, so
        /// cached Stat* lists keep their earlier contents until they expire.
        /// </summary>
        public void rollBackEdit(object item)
        {
            dbController.RollBackEntity(item);
        }

        /// <summary>
        /// Uses key prefix MP:STATS:CONTROLLI. The filter fields go to the controller in the order
        /// DateStart, DateEnd, IdxMacchina, IdxOdl, KeyRichiesta, CodArticolo, and every Stat*
        /// method below passes them in that same order.
        /// </summary>
        public async Task<List<ResControlli>> StatControlliGetAll(SelectData CurrFilter, string searchVal = "")
        {
            List<ResControlli> dbResult = new List<ResControlli>();

            // serializzazione con caching...
            string fatcKey = getCacheKey("MP:STATS:CONTROLLI", CurrFilter);

            // lettura da cache o se non presente transit
            string? rawRes = await distributedCache.GetStringAsync(fatcKey);
            // On a hit the database is not queried at all, so rows written after caching stay
            // invisible until the entry expires, at most 15 minutes after it was written.
            if (rawRes != null)
            {
                dbResult = JsonConvert.DeserializeObject<List<ResControlli>>(rawRes);
            }
            else
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                dbResult = dbController.StatControlliGetAll(CurrFilter.DateStart, CurrFilter.DateEnd, CurrFilter.IdxMacchina, CurrFilter.IdxOdl, CurrFilter.KeyRichiesta, CurrFilter.CodArticolo);
                rawRes = JsonConvert.SerializeObject(dbResult);
                await distributedCache.SetStringAsync(fatcKey, rawRes, cacheOpt);
                stopWatch.Stop();
                TimeSpan ts = stopWatch.Elapsed;
                Log.Info($"Effettuata lettura da DB + caching per ResControlli: {ts.TotalMilliseconds} ms");
            }

            return await Task.FromResult(dbResult);
        }

        /// <summary>
        /// Uses key prefix MP:STATS:DDBT; otherwise it is the same read-through as
        /// StatControlliGetAll.
        /// </summary>
        public async Task<List<DdbTurni>> StatDdbGetAll(SelectData CurrFilter, string searchVal = "")
        {
            List<DdbTurni> dbResult = new List<DdbTurni>();

            // serializzazione con caching...
            string fatcKey = getCacheKey("MP:STATS:DDBT", CurrFilter);

            // lettura da cache o se non presente transit
            string? rawRes = await distributedCache.GetStringAsync(fatcKey);
            if (rawRes != null)
            {
                dbResult = JsonConvert.DeserializeObject<List<DdbTurni>>(rawRes);
            }
            else
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                // A miss stores whatever list the controller returns, empty included, under this
                // filter's key.
                dbResult = dbController.StatDdbGetAll(CurrFilter.DateStart, CurrFilter.DateEnd, CurrFilter.IdxMacchina, CurrFilter.IdxOdl, CurrFilter.KeyRichiesta, CurrFilter.CodArticolo);
                rawRes = JsonConvert.SerializeObject(dbResult);
                await distributedCache.SetStringAsync(fatcKey, rawRes, cacheOpt);
                stopWatch.Stop();
                TimeSpan ts = stopWatch.Elapsed;
                Log.Info($"Effettuata lettura da DB + caching per DdbTurni: {ts.TotalMilliseconds} ms");
            }

            return await Task.FromResult(dbResult);
        }

        /// <summary>
        /// Uses key prefix MP:STATS:ODL. Two filters with the same fields down to the minute read
        /// the same cached list.
        /// </summary>
        public async Task<List<ODL>> StatOdlGetAll(SelectData CurrFilter, string searchVal = "")
        {
            List<ODL> dbResult = new List<ODL>();

            // serializzazione con caching...
            string fatcKey = getCacheKey("MP:STATS:ODL", CurrFilter);

            // lettura da cache o se non presente transit
            string? rawRes = await distributedCache.GetStringAsync(fatcKey);
            if (rawRes != null)
            {
                dbResult = JsonConvert.DeserializeObject<List<ODL>>(rawRes);
            }
            else
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                dbResult = dbController.StatOdlGetAll(CurrFilter.DateStart, CurrFilter.DateEnd, CurrFilter.IdxMacchina, CurrFilter.IdxOdl, CurrFilter.KeyRichiesta, CurrFilter.CodArticolo);
                rawRes = JsonConvert.SerializeObject(dbResult);
                await distributedCache.SetStringAsync(fatcKey, rawRes, cacheOpt);
                stopWatch.Stop();
                TimeSpan ts = stopWatch.Elapsed;
                Log.Info($"Effettuata lettura da DB + caching per ODL: {ts.TotalMilliseconds} ms");
            }

            return await Task.FromResult(dbResult);
        }

        /// <summary>
        /// Uses key prefix MP:STATS:SCARTI:RAW, so its entries never collide with those of the
        /// other Stat* methods.
        /// </summary>
        public async Task<List<ResScarti>> StatScartiGetAll(SelectData CurrFilter, string searchVal = "")
        {
            List<ResScarti> dbResult = new List<ResScarti>();

            // serializzazione con caching...
            string fatcKey = getCacheKey("MP:STATS:SCARTI:RAW", CurrFilter);

            // lettura da cache o se non presente transit
            string? rawRes = await distributedCache.GetStringAsync(fatcKey);
            if (rawRes != null)
            {
                dbResult = JsonConvert.DeserializeObject<List<ResScarti>>(rawRes);
            }
            else
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                dbResult = dbController.StatScartiGetAll(CurrFilter.DateStart, CurrFilter.DateEnd, CurrFilter.IdxMacchina, CurrFilter.IdxOdl, CurrFilter.KeyRichiesta, CurrFilter.CodArticolo);
                rawRes = JsonConvert.SerializeObject(dbResult);
                await distributedCache.SetStringAsync(fatcKey, rawRes, cacheOpt);
                stopWatch.Stop();
                TimeSpan ts = stopWatch.Elapsed;
                Log.Info($"Effettuata lettura da DB + caching per ResScarti: {ts.TotalMilliseconds} ms");
            }

            return await Task.FromResult(dbResult);
        }

        /// <summary>
        /// Bypasses the cache: the controller query runs to completion on the calling thread before
        /// the finished list is wrapped in a task. It takes the filter fields as separate arguments
        /// instead of a SelectData.
        /// </summary>
        public async Task<List<TurniOee>> StatTurniOeeGetAllAsync(DateTime DataStart, DateTime DataEnd, string IdxMacchina, int IdxODL, string KeyRichiesta, string CodArticolo, string searchVal = "")
        {
            List<TurniOee> dbResult = await Task.FromResult(dbController.StatTurniOeeGetAll(DataStart, DataEnd, IdxMacchina, IdxODL, KeyRichiesta, CodArticolo));
            return dbResult;
        }

        /// <summary>
        /// The cached counterpart of StatTurniOeeGetAllAsync, under key prefix MP:STATS:OEE. It
        /// calls the same controller method, so both return the same rows for the same filter,
        /// apart from the age of the cache entry.
        /// </summary>
        public async Task<List<TurniOee>> StatTurniOeeGetAllCached(SelectData CurrFilter, string searchVal = "")
        {
            List<TurniOee> dbResult = new List<TurniOee>();

            // serializzazione con caching...
            string fatcKey = getCacheKey("MP:STATS:OEE", CurrFilter);

            // lettura da cache o se non presente transit
            string? rawRes = await distributedCache.GetStringAsync(fatcKey);
            if (rawRes != null)
            {
                dbResult = JsonConvert.DeserializeObject<List<TurniOee>>(rawRes);
            }
            else
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                dbResult = dbController.StatTurniOeeGetAll(CurrFilter.DateStart, CurrFilter.DateEnd, CurrFilter.IdxMacchina, CurrFilter.IdxOdl, CurrFilter.KeyRichiesta, CurrFilter.CodArticolo);
                rawRes = JsonConvert.SerializeObject(dbResult);
                await distributedCache.SetStringAsync(fatcKey, rawRes, cacheOpt);
                stopWatch.Stop();
                TimeSpan ts = stopWatch.Elapsed;
                Log.Info($"Effettuata lettura da DB + caching per TurniOee: {ts.TotalMilliseconds} ms");
            }

            return await Task.FromResult(dbResult);
        }

        /// <summary>
        /// Uses key prefix MP:STATS:USRACTLOG, with the same read-through and the same 15-minute
        /// absolute and 5-minute sliding expiry as the other Stat* methods.
        /// </summary>
        public async Task<List<UserActionLog>> StatUserLogGetAll(SelectData CurrFilter, string searchVal = "")
        {
            List<UserActionLog> dbResult = new List<UserActionLog>();

            // serializzazione con caching...
            string fatcKey = getCacheKey("MP:STATS:USRACTLOG", CurrFilter);

            // lettura da cache o se non presente transit
            string? rawRes = await distributedCache.GetStringAsync(fatcKey);
            if (rawRes != null)
            {
                dbResult = JsonConvert.DeserializeObject<List<UserActionLog>>(rawRes);
            }
            else
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                dbResult = dbController.StatUserLogGetAll(CurrFilter.DateStart, CurrFilter.DateEnd, CurrFilter.IdxMacchina, CurrFilter.IdxOdl, CurrFilter.KeyRichiesta, CurrFilter.CodArticolo);
                rawRes = JsonConvert.SerializeObject(dbResult);
                await distributedCache.SetStringAsync(fatcKey, rawRes, cacheOpt);
                stopWatch.Stop();
                TimeSpan ts = stopWatch.Elapsed;
                Log.Info($"Effettuata lettura da DB + caching per UserActionLog: {ts.TotalMilliseconds} ms");
            }

            return await Task.FromResult(dbResult);
        }

    }
}
