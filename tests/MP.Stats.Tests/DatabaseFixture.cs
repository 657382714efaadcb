/*
 * Starts one in-process TdsServer loaded with the MP.Stats.sql schema from the test output
 * directory. It then seeds two machines, two articles, two orders, OEE shifts, UI_DDB_Turni rows,
 * scrap, checks and user-log rows. Dates are offsets from today, so each seeded row falls inside
 * or outside a page's default date range as the database tests expect. Execute opens a fresh
 * connection per statement and binds values by position as @p0, @p1 and so on. AddOrder is public
 * so a test can add orders later, CreateContext hands tests a bUnit context wired to the server's
 * connection string, and Dispose stops the server.
 */
using Bunit;
using Microsoft.Data.SqlClient;
using SqlServerStandIn;
using System;
using System.IO;
using Xunit;

namespace MP.Stats.Tests
{
    /// <summary>
    /// The SQL Server stand-in, started in-process on a free port with the schema, and the rows
    /// the database tests read. Dates are relative to now, as the pages' default filters are.
    /// </summary>
    public sealed class DatabaseFixture : IDisposable
    {
        /// <summary>
        /// Today is read once when the class is initialized, so all relative dates share one base
        /// even if a run crosses midnight.
        /// </summary>
        public static readonly DateTime Today = DateTime.Today;
        /// <summary>
        /// Yesterday at 08:00 and two days ago at 14:00 lie within a week. MonthsAgo (100 days) is
        /// inside a year and YearsAgo (400 days) is outside it, which splits the two UI_DDB_Turni
        /// rows.
        /// </summary>
        public static readonly DateTime Yesterday = Today.AddDays(-1).AddHours(8);
        public static readonly DateTime TwoDaysAgo = Today.AddDays(-2).AddHours(14);
        public static readonly DateTime MonthsAgo = Today.AddDays(-100).AddHours(8);
        public static readonly DateTime YearsAgo = Today.AddDays(-400).AddHours(8);

        /// <summary>
        /// Created with the fixture, before the constructor body seeds it, so every Execute call
        /// has a running server.
        /// </summary>
        public TdsServer Server { get; } = new TdsServer(0, Path.Combine(AppContext.BaseDirectory, "MP.Stats.sql"));

        public DatabaseFixture()
        {
            Execute("INSERT INTO UI_Macchine (IdxMacchina, CodMacchina, Nome, Descrizione) VALUES (@p0, @p1, @p2, @p3)", "M01", "PR1", "Pressa 1", "Reparto A");
            Execute("INSERT INTO UI_Macchine (IdxMacchina, CodMacchina, Nome, Descrizione) VALUES (@p0, @p1, @p2, @p3)", "M02", "TO2", "Tornio 2", "Reparto B");
            Execute("INSERT INTO UI_AnagArticoli (CodArticolo, DescArticolo, Disegno, Tipo) VALUES (@p0, @p1, @p2, @p3)", "A100", "Flangia", "D-77", "PF");
            Execute("INSERT INTO UI_AnagArticoli (CodArticolo, DescArticolo, Disegno, Tipo) VALUES (@p0, @p1, @p2, @p3)", "A200", "Perno", "D-12", "PF");
            AddOrder(1, "K-001", "A100", "M01", Yesterday);
            AddOrder(2, "K-002", "A200", "M02", TwoDaysAgo);
            // Decimal literals make AddWithValue send decimal parameters for totPeriodo; 408 and
            // 240 are the values behind the OEE page's 85% and 50% rows.
            Execute("INSERT INTO UI_OEE_Turni (IdxMacchina, CodMacchina, DataRif, Turno, CodArticolo, DescArticolo, totPeriodo, TotPz) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", "M01", "PR1", Yesterday, "T1", "A100", "Flangia", 408m, 120);
            Execute("INSERT INTO UI_OEE_Turni (IdxMacchina, CodMacchina, DataRif, Turno, CodArticolo, DescArticolo, totPeriodo, TotPz) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", "M02", "TO2", TwoDaysAgo, "T2", "A200", "Perno", 240m, 80);
            // @p3 fills DataRif, InizioPeriodo and InizioStato alike, and FineStato is two hours
            // later. DurataStato 7,200,000 equals those two hours in milliseconds.
            Execute("INSERT INTO UI_DDB_Turni (IdxStato, IdxMacchina, CodMacchina, DataRif, Turno, InizioPeriodo, InizioStato, FineStato, DurataStato, Descrizione, IdxODL, KeyRichiesta, CodArticolo, TotPzProd) VALUES (@p0, @p1, @p2, @p3, @p4, @p3, @p3, @p5, @p6, @p7, @p8, @p9, @p10, @p11)", 1, "M01", "PR1", MonthsAgo, "T1", MonthsAgo.AddHours(2), 7_200_000L, "Produzione", 1, "K-001", "A100", 300);
            Execute("INSERT INTO UI_DDB_Turni (IdxStato, IdxMacchina, CodMacchina, DataRif, Turno, InizioPeriodo, InizioStato, FineStato, DurataStato, Descrizione, IdxODL, KeyRichiesta, CodArticolo, TotPzProd) VALUES (@p0, @p1, @p2, @p3, @p4, @p3, @p3, @p5, @p6, @p7, @p8, @p9, @p10, @p11)", 2, "M02", "TO2", YearsAgo, "T1", YearsAgo.AddHours(2), 7_200_000L, "Fermo", 2, "K-002", "A200", 0);
            Execute("INSERT INTO UI_RS (DataOraRif, IdxMacchina, CodMacchina, IdxODL, KeyRichiesta, CodArticolo, Causale, Descrizione, Qta, MatrOpr, Nome, Cognome, Note) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12)", Yesterday, "M01", "PR1", 1, "K-001", "A100", "C01", "Bava", 4, 11, "Anna", "Rossi", "");
            Execute("INSERT INTO UI_RC (IdxControllo, DataOra, IdxMacchina, IdxODL, CodArticolo, MatrOpr, EsitoOK, Note) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 1, Yesterday, "M01", 1, "A100", 11, true, "Quota ok");
            Execute("INSERT INTO UI_RC (IdxControllo, DataOra, IdxMacchina, IdxODL, CodArticolo, MatrOpr, EsitoOK, Note) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 2, TwoDaysAgo, "M02", 2, "A200", 12, false, "Fuori quota");
            // Only LOGIN is catalogued, so the second log row's XYZ action has no description to
            // look up.
            Execute("INSERT INTO AAUL (Azione, Class, Descrizione) VALUES (@p0, @p1, @p2)", "LOGIN", "oi oi-account-login", "Login operatore");
            AddLog(1, Yesterday, "LOGIN");
            AddLog(2, TwoDaysAgo, "XYZ");
        }

        public void AddOrder(int idxOdl, string keyRichiesta, string codArticolo, string idxMacchina, DateTime dataInizio)
        {
            // Only the order-specific values are parameters. The piece count 500 and TCAssegnato
            // 12.5 are the same for every order, and the other counters are zero.
            Execute("INSERT INTO ODL (IdxODL, KeyRichiesta, CodArticolo, IdxMacchina, DataInizio, NumPezzi, NumPezziEv, NumPezziRil, NumPezziSca, TCAssegnato) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, 0, 0, 0, @p6)", idxOdl, keyRichiesta, codArticolo, idxMacchina, dataInizio, 500, 12.5m);
        }

        private void AddLog(int idxLog, DateTime dataOraRif, string azione)
        {
            // All log rows share the same machine, order and operator; only the index, time and
            // action vary.
            Execute("INSERT INTO UI_UL (IdxLog, DataOraRif, Azione, IdxMacchina, CodMacchina, IdxODL, KeyRichiesta, CodArticolo, MatrOpr, Nome, Cognome, Qta, Valore) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12)", idxLog, dataOraRif, azione, "M01", "PR1", 1, "K-001", "A100", 11, "Anna", "Rossi", 1m, "");
        }

        public void Execute(string sql, params object[] values)
        {
            using SqlConnection connection = new SqlConnection(Server.ConnectionString);
            // Opens a new connection per statement, closed by the using declarations when the
            // method returns.
            connection.Open();
            using SqlCommand command = new SqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue($"@p{i}", values[i]);
            }
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// A test context whose configuration points the app at the stand-in.
        /// </summary>
        public BunitContext CreateContext()
        {
            // Each call builds a separate context and service set on the same database.
            return TestServices.Create(Server.ConnectionString);
        }

        public void Dispose()
        {
            // xUnit disposes a collection fixture once all of its tests have run, so the server
            // stops after the last database test.
            Server.Dispose();
        }
    }

    /// <summary>
    /// The database tests share one stand-in and run one at a time.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
