/*
 * Renders the Index and Test pages with bUnit over services from TestServices.Create with no
 * connection string, then checks their markup, the page name left on MessageService, and the chart
 * draw calls recorded by the loose JS interop.
 */
using Bunit;
using MP.Stats.Pages;
using System.Linq;
using Xunit;

namespace MP.Stats.Tests
{
    public class PagesTests
    {
        [Fact]
        public void HomeShowsSixShortcutsAndSetsTheHeader()
        {
            using BunitContext ctx = TestServices.Create();
            IRenderedComponent<Index> cut = ctx.Render<Index>();

            // The hrefs are compared in document order, so reordering the shortcuts fails this
            // test.
            string[] links = cut.FindAll(".shortcuts a").Select(a => a.GetAttribute("href")).ToArray();
            Assert.Equal(new[] { "oee", "reportodl", "diario", "userlog", "controlli", "scarti" }, links);
            Assert.Equal("Home", ctx.Services.GetService<Data.MessageService>().PageName);
        }

        [Fact]
        public void TestPageDrawsFourChartsAndRedrawDrawsThemAgain()
        {
            using BunitContext ctx = TestServices.Create();
            IRenderedComponent<Test> cut = ctx.Render<Test>();
            Assert.Equal(4, cut.FindAll("canvas").Count);
            // Draw calls made by the first render, skipped below so only the click's calls remain.
            int drawn = ctx.JSInterop.Invocations["blazoriseCharts.draw"].Count;

            cut.Find("button").Click();

            var redrawn = ctx.JSInterop.Invocations["blazoriseCharts.draw"].Skip(drawn).ToList();
            // The second argument of each call must give these four chart types in this order, and
            // the third must hold six entries.
            Assert.Equal(new[] { "pie", "line", "bar", "horizontalBar" }, redrawn.Select(x => (string)x.Arguments[1]));
            Assert.All(redrawn, x => Assert.Equal(6, ((string[])x.Arguments[2]).Length));
        }
    }
}
