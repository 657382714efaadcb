/*
 * Renders the statistics components with bUnit and checks what they show or report: the pager's
 * page and page-size callbacks, and each chart panel's ranking built from hand-made rows. The
 * chart tests pass rows through the RawData parameter, either through RenderChart or a parameter
 * builder. Ranking reads the result back as ordered "label=badge" strings. The OEE test also reads
 * the labels sent to the bar chart, via the JS interop calls bUnit recorded, through
 * LastBarLabels.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using MP.Data.DatabaseModels;
using MP.Stats.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace MP.Stats.Tests
{
    public class ComponentsTests
    {
        /// <summary>
        /// A fixed instant, so the chart rows and their grouping don't depend on when the tests
        /// run.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 10, 8, 0, 0);

        /// <summary>
        /// The chart panels' ranking list as "label=badge" items, in order.
        /// </summary>
        private static string[] Ranking<TChart>(IRenderedComponent<TChart> cut) where TChart : IComponent
        {
            // Each item's first child holds the label and its span.badge holds the figure; the
            // order of the items is kept, so the assertions also check the ranking order.
            return cut.FindAll("li.list-group-item")
                .Select(li => $"{li.FirstChild.TextContent.Trim()}={li.QuerySelector("span.badge").TextContent}")
                .ToArray();
        }

        private static string[] LastBarLabels(BunitContext ctx)
        {
            // Keeps the last recorded blazoriseCharts.draw call whose second argument is "bar" and
            // casts its third argument to the label array; Last throws if no bar chart was drawn.
            return (string[])ctx.JSInterop.Invocations["blazoriseCharts.draw"].Last(call => (string)call.Arguments[1] == "bar").Arguments[2];
        }

        private static IRenderedComponent<TChart> RenderChart<TChart, TRow>(List<TRow> rows, BunitContext ctx = null) where TChart : IComponent
        {
            // Uses the given context or a new one. RawData is added by name through a render
            // fragment because the chart type is generic here, so any component with a RawData
            // parameter taking the row list works.
            return (ctx ?? TestServices.Create()).Render<TChart>(builder =>
            {
                builder.OpenComponent<TChart>(0);
                builder.AddAttribute(1, "RawData", rows);
                builder.CloseComponent();
            });
        }

        [Fact]
        public async Task DataPagerReportsTheClickedPageAndTheChosenPageSize()
        {
            using BunitContext ctx = TestServices.Create();
            int? page = null, size = null;
            // With PageSize 10 and 95 records, the pager shows the total and page links, and page
            // 3 is clicked below.
            IRenderedComponent<DataPager> cut = ctx.Render<DataPager>(parameters => parameters
                .Add(p => p.PageSize, 10)
                .Add(p => p.currPage, 1)
                .Add(p => p.totalCount, 95)
                .Add(p => p.numPageChanged, (int value) => page = value)
                .Add(p => p.numRecordChanged, (int value) => size = value));

            Assert.Contains("95 records", cut.Markup);
            // OnInitializedAsync may render once more after its Task.Run, with new event handlers,
            // so each element is found and used in one step on the renderer's thread.
            await cut.InvokeAsync(() => cut.FindAll("a.page-link").First(a => a.TextContent == "3").Click());
            // numPageChanged received the number of the clicked link, and that link's item now
            // carries the active class.
            Assert.Equal(3, page);
            Assert.Contains("active", cut.FindAll("li.page-item").First(li => li.TextContent == "3").ClassName);

            // Choosing 25 in the page-size select is reported through numRecordChanged, not
            // numPageChanged.
            await cut.InvokeAsync(() => cut.Find("select").Change("25"));
            Assert.Equal(25, size);
        }

        [Fact]
        public void ChartOeeRanksMachinesByMeanOee()
        {
            // The asserted percentages equal each row's TotPeriodo over 480, averaged per machine:
            // M1 gives (240/480 + 480/480) / 2 = 0.75 and M2 gives 432/480 = 0.9, so M2 ranks
            // first.
            var rows = new List<TurniOee>
            {
                new TurniOee { IdxMacchina = "M1", DataRif = Day, TotPeriodo = 240 },
                new TurniOee { IdxMacchina = "M1", DataRif = Day, TotPeriodo = 480 },
                new TurniOee { IdxMacchina = "M2", DataRif = Day.AddDays(1), TotPeriodo = 432 },
            };
            using BunitContext ctx = TestServices.Create();
            // First no rows, so the charts are rendered anew when the rows come.
            IRenderedComponent<ChartOEE> cut = ctx.Render<ChartOEE>(parameters => parameters.Add(p => p.RawData, new List<TurniOee>()));
            cut.Render(parameters => parameters.Add(p => p.RawData, rows));
            // Expected strings use the current culture's P1 format, so the comparison holds under
            // any locale.
            Assert.Equal(new[] { $"M2={0.9.ToString("P1")}", $"M1={0.75.ToString("P1")}" }, Ranking(cut));

            // Each new RawData is drawn on the rendered bar chart by the time its render ends.
            Assert.Equal(new[] { "M2", "M1" }, LastBarLabels(ctx));
            // The same list instance is changed in place and passed again, so the bar chart must
            // follow the list's content rather than a new reference; dropping M2 leaves only M1.
            rows.RemoveAt(2);
            cut.Render(parameters => parameters.Add(p => p.RawData, rows));
            Assert.Equal(new[] { "M1" }, LastBarLabels(ctx));
        }

        [Fact]
        public void ChartScartiSumsQuantitiesByCause()
        {
            // C1 sums 2 + 3 = 5 across two days and C2 has 9, so causes are ranked by summed Qta,
            // largest first, and labelled with Descrizione.
            var rows = new List<ResScarti>
            {
                new ResScarti { Causale = "C1", Descrizione = "Bava", Qta = 2, DataOraRif = Day },
                new ResScarti { Causale = "C2", Descrizione = "Rottura", Qta = 9, DataOraRif = Day },
                new ResScarti { Causale = "C1", Descrizione = "Bava", Qta = 3, DataOraRif = Day.AddDays(1) },
            };
            Assert.Equal(new[] { "Rottura=9", "Bava=5" }, Ranking(RenderChart<ChartScarti, ResScarti>(rows)));
        }

        [Fact]
        public void ChartControlliCountsPassedAndFailedChecks()
        {
            var rows = new List<ResControlli>
            {
                new ResControlli { EsitoOk = false, DataOra = Day },
                new ResControlli { EsitoOk = true, DataOra = Day },
                new ResControlli { EsitoOk = false, DataOra = Day },
            };
            // Two failed checks against one passed: the failed group comes first with count 2.
            Assert.Equal(new[] { "Esito: Non Passato=2", "Esito: OK=1" }, Ranking(RenderChart<ChartControlli, ResControlli>(rows)));
        }

        [Fact]
        public void ChartUserLogCountsActionsPerOperator()
        {
            // Operator 2 has two actions and operator 1 has one; labels are surname then first
            // name.
            var rows = new List<UserActionLog>
            {
                new UserActionLog { MatrOpr = 1, Cognome = "Rossi", Nome = "Anna", DataOraRif = Day },
                new UserActionLog { MatrOpr = 2, Cognome = "Bianchi", Nome = "Luca", DataOraRif = Day },
                new UserActionLog { MatrOpr = 2, Cognome = "Bianchi", Nome = "Luca", DataOraRif = Day },
            };
            Assert.Equal(new[] { "Bianchi Luca=2", "Rossi Anna=1" }, Ranking(RenderChart<ChartUserLog, UserActionLog>(rows)));
        }
    }
}
