/*
 * Shows a paged table of per-shift OEE records, with an optional chart and a detail panel for a
 * selected row. Every data change goes through reloadData. It fetches the whole filtered set from
 * StatService into SearchRecords and then cuts the current page into ListRecords. Pager callbacks,
 * filter callbacks, the chart toggle and the search-updated event from MessageService all end in
 * that call. The filter is kept in MessageService, not in the component. Rendering first checks
 * ListRecords and then the size of SearchRecords to choose between a loading placeholder, an
 * empty-result notice and the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MP.Data.DatabaseModels;
using MP.Stats.Components;
using MP.Stats.Data;

namespace MP.Stats.Pages
{
    /// <summary>
    /// Reached at /oee; all markup is produced by hand in BuildRenderTree below.
    /// </summary>
    [Route("/oee")]
    public class Oee : ComponentBase, IDisposable
    {
        [Inject]
        protected IJSRuntime JSRuntime { get; set; } = null!;

        [Inject]
        protected MessageService MessageService { get; set; } = null!;

        [Inject]
        protected NavigationManager NavManager { get; set; } = null!;

        [Inject]
        protected MpStatsService StatService { get; set; } = null!;

        /// <summary>
        /// Reads and writes MessageService.OEE_Filter rather than a field, so the page starts with
        /// whatever filter the shared service already holds, and any change made here is seen by
        /// other users of that service.
        /// </summary>
        private SelectData currFilter
        {
            get
            {
                return MessageService.OEE_Filter;
            }

            set
            {
                MessageService.OEE_Filter = value;
            }
        }

        /// <summary>
        /// Backing value for currPage; 1 is the first page, matching the (currPage - 1) offset in
        /// reloadData.
        /// </summary>
        private int _currPage { get; set; } = 1;

        /// <summary>
        /// One-based page number. Setting it does not reload: ForceReloadPage reloads when the page
        /// changes.
        /// </summary>
        private int currPage
        {
            get
            {
                return _currPage;
            }

            set
            {
                _currPage = value;
            }
        }

        /// <summary>
        /// Row chosen with Select. It drives the DetailOee panel and the table-info row highlight,
        /// and is cleared by UpdateData, DoFilter, ResetFilter and ResetData.
        /// </summary>
        private TurniOee? currRecord { get; set; } = null;
        /// <summary>
        /// True only while reloadData is running; passed to DataPager as showLoading.
        /// </summary>
        private bool isLoading { get; set; }

        /// <summary>
        /// Slice of SearchRecords for the current page; null means a load is pending and makes the
        /// body render LoadingData.
        /// </summary>
        private List<TurniOee>? ListRecords { get; set; } = null;
        private int numRecord { get; set; } = 10;

        /// <summary>
        /// Page size follows the same rule as currPage: ForceReload reloads when it changes.
        /// reloadData and the pager read numRecord directly.
        /// </summary>
        private int _numRecord
        {
            get
            {
                return numRecord;
            }

            set
            {
                numRecord = value;
            }
        }

        private bool ShowCharts { get; set; }

        /// <summary>
        /// Full filtered result across all pages; it feeds totalCount and ChartOEE.
        /// </summary>
        private List<TurniOee>? SearchRecords { get; set; } = null;
        /// <summary>
        /// Counts every matching record, not just the shown page. It is 0 while SearchRecords is
        /// null, so the pager sees no records during a filter change.
        /// </summary>
        protected int totalCount
        {
            get
            {
                int curr = 0;
                if (SearchRecords != null)
                {
                    curr = SearchRecords.Count;
                }

                return curr;
            }
        }

        private async System.Threading.Tasks.Task reloadData()
        {
            isLoading = true;
            // Uses the current filter plus the search text held in MessageService; the whole
            // result is kept so the pager and the chart can use it.
            SearchRecords = await StatService.StatTurniOeeGetAllCached(currFilter, MessageService.SearchVal);
            // Example: numRecord 10 and currPage 3 skip 20 and take 10, giving records 21 to 30. A
            // page past the end gives an empty list, which renders an empty table body because
            // totalCount is still above zero.
            ListRecords = SearchRecords.Skip(numRecord * (currPage - 1)).Take(numRecord).ToList();
            isLoading = false;
        }

        /// <summary>
        /// Nulling both lists makes the render after the first await show LoadingData instead of
        /// old rows. The selection is dropped because it may not be in the new result, and the
        /// new result is shown from its first page.
        /// </summary>
        protected async System.Threading.Tasks.Task DoFilter(SelectData newFilter)
        {
            currRecord = null;
            SearchRecords = null;
            ListRecords = null;
            currFilter = newFilter;
            currPage = 1;
            await reloadData();
        }

        /// <summary>
        /// A new page size starts again from the first page.
        /// </summary>
        protected async System.Threading.Tasks.Task ForceReload(int newNum)
        {
            // Picking the size already in use does nothing, so no query is made.
            if (_numRecord != newNum)
            {
                _numRecord = newNum;
                currPage = 1;
                await reloadData();
            }
        }

        protected async System.Threading.Tasks.Task ForceReloadPage(int newNum)
        {
            // Clicking the page already shown does not query again.
            if (currPage != newNum)
            {
                currPage = newNum;
                await reloadData();
            }
        }

        /// <summary>
        /// _numRecord already holds 10. The awaited reloadData at the end is the first load.
        /// </summary>
        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            // direct set data...
            _numRecord = 10;
            // Writes this page's search-box flag, title and icon into the shared MessageService.
            MessageService.ShowSearch = false;
            MessageService.PageName = "TRS/OEE %";
            MessageService.PageIcon = "oi oi-monitor";
            // Pairs with the unsubscribe in Dispose; without that, the service's event would keep
            // a reference to this component after it is gone.
            MessageService.EA_SearchUpdated += OnSeachUpdated;
            await reloadData();
        }

        protected void ResetData()
        {
            // Hands the selected record to StatService.rollBackEdit before dropping the selection;
            // currRecord is taken as non-null here.
            StatService.rollBackEdit(currRecord!);
            currRecord = null;
        }

        protected async System.Threading.Tasks.Task ResetFilter(SelectData newFilter)
        {
            currRecord = null;
            SearchRecords = null;
            ListRecords = null;
            // Restores the filter built by SelectData.Init(5, 7) and reloads from the first page
            // with no selection.
            currFilter = SelectData.Init(5, 7);
            currPage = 1;
            await reloadData();
        }

        protected void Select(TurniOee selRecord)
        {
            currRecord = selRecord;
        }

        protected async System.Threading.Tasks.Task ToggleChart(bool doShow)
        {
            // Data is reloaded only when the chart becomes visible, so ChartOEE gets a fresh
            // SearchRecords; hiding the chart only re-renders.
            ShowCharts = !ShowCharts;
            if (ShowCharts)
            {
                await reloadData();
            }
        }

        protected async System.Threading.Tasks.Task UpdateData()
        {
            currRecord = null;
            await reloadData();
        }

        public string checkSelect(DateTime DataRif, string Turno, string IdxMacchina)
        {
            string answ = "";
            if (currRecord != null)
            {
                try
                {
                    // Gives the table-info class only to the row whose machine, shift and
                    // reference date all match the selection; every other row, and every row when
                    // nothing is selected, gets an empty class.
                    answ = (currRecord.IdxMacchina == IdxMacchina && currRecord.Turno == Turno && currRecord.DataRif == DataRif) ? "table-info" : "";
                }
                catch
                { }
            }
            return answ;
        }

        public void Dispose()
        {
            MessageService.EA_SearchUpdated -= OnSeachUpdated;
        }

        public async void OnSeachUpdated()
        {
            // The event can be raised outside the renderer's context, so the reload runs through
            // InvokeAsync. StateHasChanged is called explicitly because nothing on this path
            // triggers a render by itself.
            await InvokeAsync(async () =>
            {
                // rimuovo HL attuale
                await UpdateData();
                StateHasChanged();
            });
        }

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match elements between renders;
        /// the row loop reuses the same numbers for every record.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-header table-primary p-1");
            builder.OpenComponent<SelectionFilter>(4);
            builder.AddAttribute(5, "SelFilter", currFilter);
            // Callbacks are created with this as receiver, so the page re-renders after DoFilter,
            // ResetFilter or ToggleChart finishes.
            builder.AddAttribute(6, "filterChanged", EventCallback.Factory.Create<SelectData>(this, DoFilter));
            builder.AddAttribute(7, "filterReset", EventCallback.Factory.Create<SelectData>(this, ResetFilter));
            builder.AddAttribute(8, "chartVisible", ShowCharts);
            builder.AddAttribute(9, "chartsToggle", EventCallback.Factory.Create<bool>(this, ToggleChart));
            builder.AddAttribute(10, "ChartEnabled", true);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "card-body py-0 px-1");
            if (ShowCharts)
            {
                builder.OpenComponent<ChartOEE>(14);
                // The chart gets the whole filtered result, not the current page.
                builder.AddAttribute(15, "RawData", SearchRecords);
                builder.CloseComponent();
            }
            if (currRecord != null)
            {
                builder.OpenComponent<DetailOee>(16);
                builder.AddAttribute(17, "currRecord", currRecord);
                builder.CloseComponent();
            }
            // Order matters: a null list shows the placeholder, an empty result shows the warning,
            // and anything else shows the table for the current page.
            if (ListRecords == null)
            {
                builder.OpenComponent<LoadingData>(18);
                builder.CloseComponent();
            }
            else if (totalCount == 0)
            {
                builder.AddMarkupContent(19, "<div class=\"alert alert-warning text-center display-4\">Nessun record trovato</div>");
            }
            else
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "row");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "col-12");
                builder.OpenElement(24, "table");
                builder.AddAttribute(25, "class", "table table-sm table-striped");
                builder.AddMarkupContent(26, "<thead><tr><th>Data</th><th>Turno</th><th>Macchina</th><th>Articolo</th><th class=\"text-right\">Durata</th><th class=\"text-right\">Pezzi</th><th class=\"text-right\">OEE %</th></tr></thead>");
                builder.OpenElement(27, "tbody");
                foreach (var item in ListRecords)
                {
                    builder.OpenElement(28, "tr");
                    builder.AddAttribute(29, "class", checkSelect(item.DataRif, item.Turno, item.IdxMacchina));

                    builder.OpenElement(30, "td");
                    builder.OpenElement(31, "div");
                    // Date on the first line and weekday name below it; dddd takes the name from
                    // the current culture.
                    builder.AddContent(32, item.DataRif.ToString("yyyy.MM.dd"));
                    builder.CloseElement();
                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "class", "small");
                    builder.AddContent(36, item.DataRif.ToString("dddd"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(38, "td");
                    builder.AddContent(39, item.Turno);
                    builder.CloseElement();

                    builder.OpenElement(41, "td");
                    builder.OpenElement(42, "div");
                    builder.AddContent(43, item.CodMacchina);
                    builder.CloseElement();
                    builder.OpenElement(45, "div");
                    builder.AddAttribute(46, "class", "small");
                    builder.AddContent(47, item.IdxMacchina);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(49, "td");
                    builder.AddContent(50, item.CodArticolo);
                    builder.CloseElement();

                    builder.OpenElement(52, "td");
                    builder.AddAttribute(53, "class", "text-right");
                    // N2 gives two decimals with group separators.
                    builder.AddContent(54, item.TotPeriodo.ToString("N2"));
                    builder.CloseElement();

                    builder.OpenElement(56, "td");
                    builder.AddAttribute(57, "class", "text-right");
                    builder.AddContent(58, item.TotPz);
                    builder.CloseElement();

                    builder.OpenElement(60, "td");
                    builder.AddAttribute(61, "class", "text-right");
                    // P2 multiplies by 100 and adds the culture's percent sign, so an OEE of 0.853
                    // shows as 85.30 with that sign.
                    builder.AddContent(62, item.OEE.ToString("P2"));
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "card-footer py-1");
            builder.OpenComponent<DataPager>(66);
            // The pager gets the page size, the one-based page and the count of all matches; its
            // two callbacks lead back to ForceReload and ForceReloadPage.
            builder.AddAttribute(67, "PageSize", numRecord);
            builder.AddAttribute(68, "currPage", currPage);
            builder.AddAttribute(69, "numRecordChanged", EventCallback.Factory.Create<int>(this, ForceReload));
            builder.AddAttribute(70, "numPageChanged", EventCallback.Factory.Create<int>(this, ForceReloadPage));
            builder.AddAttribute(71, "totalCount", totalCount);
            builder.AddAttribute(72, "showLoading", isLoading);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
