/*
 * Checks how SelectData.Init rounds its end and sets its span, that equal SelectData values
 * compare and hash alike, and that MessageService raises EA_FilterUpdated only when DetailFilter
 * is set to an unequal filter.
 */
using MP.Stats.Data;
using System;
using System.Collections.Generic;
using Xunit;

namespace MP.Stats.Tests
{
    public class DataTests
    {
        [Fact]
        public void InitRoundsTheEndDownToTheMinuteStep()
        {
            SelectData filter = SelectData.Init(15, 7);
            Assert.Equal(0, filter.DateEnd.Minute % 15);
            Assert.Equal(0, filter.DateEnd.Second);
            // The end is rounded down, so it lies at most one 15-minute step before now.
            Assert.InRange(DateTime.Now - filter.DateEnd, TimeSpan.Zero, TimeSpan.FromMinutes(15));
            Assert.Equal(filter.DateEnd.AddDays(-7), filter.DateStart);
            // Init() equals Init(5, 7), and equal filters hash alike, since the HashSet lookup
            // finds a separately built one.
            Assert.Equal(SelectData.Init(5, 7), SelectData.Init());
            Assert.Contains(SelectData.Init(), new HashSet<SelectData> { SelectData.Init() });
        }

        [Fact]
        public void InitWithAnnoStartsOneYearBeforeTheRoundedEnd()
        {
            SelectData filter = SelectData.Init(5, DateRanges.anno);
            Assert.Equal(0, filter.DateEnd.Minute % 5);
            Assert.Equal(filter.DateEnd.AddYears(-1), filter.DateStart);
        }

        [Fact]
        public void DetailFilterRaisesUpdatedOnlyForAnUnequalFilter()
        {
            MessageService service = new MessageService();
            int raised = 0;
            service.EA_FilterUpdated += () => raised++;

            // A new service's filter already equals Init(), so this assignment counts as no change
            // and raises nothing.
            service.DetailFilter = SelectData.Init();
            Assert.Equal(0, raised);

            SelectData changed = SelectData.Init();
            changed.KeyRichiesta = "K1";
            service.DetailFilter = changed;
            Assert.Equal(1, raised);
            // The unequal filter is stored as that very object.
            Assert.Same(changed, service.DetailFilter);
        }
    }
}
