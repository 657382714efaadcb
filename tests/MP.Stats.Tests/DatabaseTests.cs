/*
 * Runs pages, the filter component and MpStatsService against the seeded TdsServer database shared
 * through the Database collection fixture. Page tests render through RowsOf, which waits for the
 * asynchronously loaded table and returns each row's text. Service tests take MpStatsService from
 * a context's services and call it directly. Rows added by a test (an order, six scrap rows) stay
 * in the shared database for the tests that run after it.
 */
using Bunit;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MP.Data.Controllers;
using MP.Stats.Components;
using MP.Stats.Data;
using MP.Stats.Pages;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace MP.Stats.Tests
{
    [Collection("Database")]
    public class DatabaseTests
    {
        /// <summary>
        /// One fixture instance, built by xUnit, serves every test in the collection.
        /// </summary>
        private readonly DatabaseFixture db;

        public DatabaseTests(DatabaseFixture db)
        {
            this.db = db;
        }

        private string[] RowsOf<TPage>(BunitContext ctx) where TPage : Microsoft.AspNetCore.Components.IComponent
        {
            IRenderedComponent<TPage> cut = ctx.Render<TPage>();
            // Page data arrives after the first render, so this retries until the body has a row.
            // A page with no rows fails here after bUnit's timeout instead of returning an empty
            // array.
            cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("tbody tr")));
            return cut.FindAll("tbody tr").Select(tr => tr.TextContent).ToArray();
        }

        [Fact]
        public void OeePageListsShiftRowsWithOee()
        {
            using BunitContext ctx = db.CreateContext();
            // Both seeded OEE rows fall in the default range; 408 shows as 85.00% on the M01 row
            // and 240 shows as 50.00% on the other.
            string[] rows = RowsOf<Oee>(ctx);
            Assert.Equal(2, rows.Length);
            Assert.Contains("M01", rows[0]);
            Assert.Contains(0.85.ToString("P2"), rows[0]);
            Assert.Contains(0.5.ToString("P2"), rows[1]);
            // Rendering the page also sets PageName on the shared MessageService.
            Assert.Equal("TRS/OEE %", ctx.Services.GetRequiredService<MessageService>().PageName);
        }

        [Fact]
        public void ReportOdlPageListsOrders()
        {
            using BunitContext ctx = db.CreateContext();
            string[] rows = RowsOf<ReportODL>(ctx);
            Assert.Contains(rows, row => row.Contains("K-001"));
            Assert.Contains(rows, row => row.Contains("K-002"));
        }

        [Fact]
        public void DiarioPageShowsTheLastYearByDefault()
        {
            using BunitContext ctx = db.CreateContext();
            // Of the two UI_DDB_Turni rows, only the 100-day-old one is inside the default year.
            string[] rows = RowsOf<Diario>(ctx);
            Assert.Single(rows);
            Assert.Contains("Produzione", rows[0]);
        }

        [Fact]
        public void UserLogPageDecodesActionsFromTheCatalogue()
        {
            using BunitContext ctx = db.CreateContext();
            // The LOGIN row shows its AAUL description; the XYZ row, which has no catalogue entry,
            // shows ND.
            string[] rows = RowsOf<UserLog>(ctx);
            Assert.Equal(2, rows.Length);
            Assert.Contains("Login operatore", rows[0]);
            Assert.Contains("ND", rows[1]);
        }

        [Fact]
        public void ControlliPageListsChecks()
        {
            using BunitContext ctx = db.CreateContext();
            string[] rows = RowsOf<Controlli>(ctx);
            Assert.Equal(2, rows.Length);
            Assert.Contains("Quota ok", rows[0]);
        }

        [Fact]
        public void ScartiPageListsScrap()
        {
            using BunitContext ctx = db.CreateContext();
            // For Single to hold, the 30-day-old scrap rows the paging test may have added must
            // stay out of this default view.
            string[] rows = RowsOf<Scarti>(ctx);
            Assert.Single(rows);
            Assert.Contains("Bava", rows[0]);
        }

        [Fact]
        public async Task MachineFilterNarrowsAndTheAllValuesDoNot()
        {
            using BunitContext ctx = db.CreateContext();
            MpStatsService service = ctx.Services.GetRequiredService<MpStatsService>();
            DateTime from = DatabaseFixture.Today.AddDays(-7);

            // The "*" strings and -999 count as no filter, so both rows of the past week come
            // back; lower-case m02 still matches M02.
            Assert.Equal(2, (await service.StatTurniOeeGetAllAsync(from, DateTime.Now, "*", -999, "*", "*")).Count);
            var narrowed = await service.StatTurniOeeGetAllAsync(from, DateTime.Now, "m02", -999, "*", "*");
            Assert.Equal("M02", Assert.Single(narrowed).IdxMacchina);

            // Only IdxOdl is narrowed, so only check 2, on order 2, remains.
            SelectData byOrder = SelectData.Init();
            byOrder.IdxOdl = 2;
            Assert.Equal(2, Assert.Single(await service.StatControlliGetAll(byOrder)).IdxControllo);
        }

        [Fact]
        public async Task DateBoundsAreInclusive()
        {
            using BunitContext ctx = db.CreateContext();
            MpStatsService service = ctx.Services.GetRequiredService<MpStatsService>();
            DateTime at = DatabaseFixture.Yesterday;

            // A range that starts and ends exactly at the row's DataRif still returns it, so both
            // bounds are inclusive; starting one second later excludes it.
            Assert.Single(await service.StatTurniOeeGetAllAsync(at, at, "*", -999, "*", "*"));
            Assert.Empty(await service.StatTurniOeeGetAllAsync(at.AddSeconds(1), at.AddHours(1), "*", -999, "*", "*"));
        }

        [Fact]
        public async Task StatisticsAreCachedUnderTheFilterKey()
        {
            using BunitContext ctx = db.CreateContext();
            MpStatsService service = ctx.Services.GetRequiredService<MpStatsService>();
            SelectData filter = SelectData.Init();
            // The first call fills the cache for this filter's key.
            int before = (await service.StatOdlGetAll(filter)).Count;

            db.AddOrder(3, "K-003", "A100", "M01", DatabaseFixture.Yesterday);

            // A separately built but equal filter hits the cached list, so the newly added order
            // is not counted.
            Assert.Equal(before, (await service.StatOdlGetAll(SelectData.Init())).Count);
            SelectData otherKey = SelectData.Init();
            // Moving DateEnd by one minute makes a different key, so the database is read again
            // and K-003 appears: before + 1.
            otherKey.DateEnd = otherKey.DateEnd.AddMinutes(1);
            Assert.Equal(before + 1, (await service.StatOdlGetAll(otherKey)).Count);
        }

        [Fact]
        public async Task ArticoliGetSearchMatchesCodeDescriptionOrDrawing()
        {
            using BunitContext ctx = db.CreateContext();
            MpStatsService service = ctx.Services.GetRequiredService<MpStatsService>();

            // Limit 10 returns the "*" entry labelled --- TUTTE --- first, then both articles by
            // code, each labelled with code, description and drawing.
            var all = await service.ArticoliGetSearch(10);
            Assert.Equal(new[] { "*", "A100", "A200" }, all.Select(x => x.ValueField));
            Assert.Equal("--- TUTTE ---", all[0].LabelField);
            Assert.Equal("A100 Flangia D-77", all[1].LabelField);
            // Search text matches the description ignoring case, or the drawing. Index 1 is the
            // first match after the "*" entry.
            Assert.Equal("A100", (await service.ArticoliGetSearch(10, "flang"))[1].ValueField);
            Assert.Equal("A200", (await service.ArticoliGetSearch(10, "D-12"))[1].ValueField);
            // The limit counts matched articles only: limit 1 gives one article plus "*", and a
            // negative limit gives just "*".
            Assert.Equal(2, (await service.ArticoliGetSearch(1)).Count);
            Assert.Equal("*", Assert.Single(await service.ArticoliGetSearch(-1)).ValueField);
        }

        [Fact]
        public async Task CommesseGetSearchAndMachineListHeadWithAll()
        {
            using BunitContext ctx = db.CreateContext();
            MpStatsService service = ctx.Services.GetRequiredService<MpStatsService>();

            // The search for k-002 matches the key regardless of case; the label joins article
            // code and order key with a bar.
            var orders = await service.CommesseGetSearch(10, "k-002");
            Assert.Equal(new[] { "*", "K-002" }, orders.Select(x => x.ValueField));
            Assert.Equal("A200 | K-002", orders[1].LabelField);

            var machines = await service.MachineList();
            Assert.Equal(new[] { "*", "M01", "M02" }, machines.Select(x => x.ValueField));
            // A machine label is index, bar, name and description, ending with a space.
            Assert.Equal("M01 | Pressa 1 Reparto A ", machines[1].LabelField);
        }

        [Fact]
        public async Task EachControllerQueriesAndDisposesItsOwnContext()
        {
            using BunitContext one = db.CreateContext();
            using BunitContext two = db.CreateContext();
            // Each context has its own MpStatsService. Both call MachineList 20 times at once and
            // expect "*" plus two machines every time.
            MpStatsService[] services = { one.Services.GetRequiredService<MpStatsService>(), two.Services.GetRequiredService<MpStatsService>() };

            // Two circuits query at once.
            await Task.WhenAll(services.Select(service => Task.Run(async () =>
            {
                for (int i = 0; i < 20; i++)
                {
                    Assert.Equal(3, (await service.MachineList()).Count);
                }
            })));

            IConfiguration configuration = one.Services.GetRequiredService<IConfiguration>();
            // Two controllers are built from one configuration. Disposing the first must leave the
            // second able to query, and it returns the two machines without a "*" entry.
            MpStatsController disposed = new MpStatsController(configuration);
            using MpStatsController kept = new MpStatsController(configuration);
            disposed.Dispose();
            Assert.Equal(2, kept.MacchineGetAll().Count);
        }

        [Fact]
        public async Task ScartiStartsAgainFromPageOneOnANewPageSizeOrFilter()
        {
            // Six scrap rows an hour apart, 30 days back: the first two on M02 and the other four
            // on M01.
            DateTime day = DatabaseFixture.Today.AddDays(-30);
            for (int i = 0; i < 6; i++)
            {
                db.Execute("INSERT INTO UI_RS (DataOraRif, IdxMacchina, CodMacchina, IdxODL, KeyRichiesta, CodArticolo, Causale, Descrizione, Qta, MatrOpr, Nome, Cognome, Note) VALUES (@p0, @p1, '', 1, 'K-001', 'A100', 'C02', 'Crepa', 1, 11, 'Anna', 'Rossi', '')", day.AddHours(i), i < 2 ? "M02" : "M01");
            }
            using BunitContext ctx = db.CreateContext();
            // The detail filter is set before rendering, so the page starts on a one-day window
            // holding exactly those six rows.
            ctx.Services.GetRequiredService<MessageService>().DetailFilter = new SelectData { DateStart = day, DateEnd = day.AddDays(1) };
            IRenderedComponent<Scarti> cut = ctx.Render<Scarti>();
            cut.WaitForAssertion(() => Assert.Equal(6, cut.FindAll("tbody tr").Count));
            // Finds and uses each element on the renderer's thread (see the pager test).
            Func<Task> toPageTwoOfFive = async () =>
            {
                await cut.InvokeAsync(() => cut.Find(".card-footer select").Change("5"));
                await cut.InvokeAsync(() => cut.FindAll("a.page-link").First(a => a.TextContent == "2").Click());
                Assert.Single(cut.FindAll("tbody tr"));
            };

            // Page size 5 gives pages of 5 and 1 rows, so page two shows one row. Switching back
            // to 10 must return to page one and show all six, since page two of 10 would be empty.
            await toPageTwoOfFive();
            await cut.InvokeAsync(() => cut.Find(".card-footer select").Change("10"));
            Assert.Equal(6, cut.FindAll("tbody tr").Count);

            await toPageTwoOfFive();
            // Picking M02 in the filter's machine select and applying leaves two rows. Seeing both
            // means the pager went back to page one instead of staying on page two.
            await cut.InvokeAsync(() => cut.FindAll("select")[0].Change("M02"));
            await cut.InvokeAsync(() => cut.FindAll("button").First(b => b.TextContent.Contains("Applica")).Click());
            Assert.Equal(2, cut.FindAll("tbody tr").Count);
        }

        [Fact]
        public async Task NullFilterStringFailsTheProcedureCall()
        {
            using BunitContext ctx = db.CreateContext();
            MpStatsService service = ctx.Services.GetRequiredService<MpStatsService>();
            SelectData filter = SelectData.Init();
            filter.IdxMacchina = null;

            // A null machine string is passed on rather than treated as all values, and the
            // procedure call is expected to fail with SqlException.
            await Assert.ThrowsAsync<SqlException>(() => service.StatScartiGetAll(filter));
        }

        [Fact]
        public void SelectionFilterAppliesResetsAndTogglesCharts()
        {
            using BunitContext ctx = db.CreateContext();
            SelectData start = SelectData.Init();
            start.IdxOdl = 7;
            // Set by the callbacks; each stays null until its button is clicked.
            SelectData applied = null, reset = null;
            bool? toggled = null;
            IRenderedComponent<SelectionFilter> cut = ctx.Render<SelectionFilter>(parameters => parameters
                .Add(p => p.SelFilter, start)
                .Add(p => p.filterChanged, (SelectData value) => applied = value)
                .Add(p => p.filterReset, (SelectData value) => reset = value)
                .Add(p => p.chartVisible, false)
                .Add(p => p.chartsToggle, (bool value) => toggled = value)
                .Add(p => p.ChartEnabled, true));

            // The machine options load asynchronously: "*" and the two machines.
            cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll("select")[0].QuerySelectorAll("option").Length));
            cut.FindAll("select")[0].Change("M02");
            cut.FindAll("input[type=search]")[0].Input("flang");
            // Typing flang narrows the article select to "*" plus A100.
            Assert.Equal(2, cut.FindAll("select")[1].QuerySelectorAll("option").Length);
            cut.FindAll("select")[1].Change("A100");
            // The browser hands a datetime-local change over with seconds.
            cut.FindAll("input[type=datetime-local]")[0].Change("2026-12-10T00:00:00");
            cut.FindAll("button").First(b => b.TextContent.Contains("Applica")).Click();

            // Apply sends the edited fields and keeps the rest from the given filter: the order
            // key stays "*", IdxOdl stays 7 and DateEnd is unchanged, while the start becomes
            // midnight of the chosen day.
            Assert.Equal("M02", applied.IdxMacchina);
            Assert.Equal("A100", applied.CodArticolo);
            Assert.Equal("*", applied.KeyRichiesta);
            Assert.Equal(7, applied.IdxOdl);
            Assert.Equal(new DateTime(2026, 12, 10), applied.DateStart);
            Assert.Equal(start.DateEnd, applied.DateEnd);

            cut.FindAll("button").First(b => b.TextContent.Contains("Reset")).Click();
            // Reset hands back a filter equal to a fresh Init().
            Assert.Equal(SelectData.Init(), reset);
            // The page hands the same filter object again: the fields show it again.
            cut.Render(parameters => parameters.Add(p => p.SelFilter, start));
            Assert.Equal("*", cut.FindAll("select")[0].GetAttribute("value"));
            cut.FindAll("button").First(b => b.TextContent.Contains("Grafici")).Click();
            // With chartVisible false, the Grafici button reports true, the opposite state.
            Assert.True(toggled);

            cut.Render(parameters => parameters.Add(p => p.ChartEnabled, false));
            // With ChartEnabled false, the Grafici button is not rendered at all.
            Assert.DoesNotContain(cut.FindAll("button"), b => b.TextContent.Contains("Grafici"));
        }
    }
}
