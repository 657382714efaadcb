/*
 * Blazor page at /controlli that shows control records as a paged table, with an optional chart,
 * filtered by the filter and search value held on the shared MessageService. Every reload asks
 * StatService for the whole filtered result, keeps it in SearchRecords, and cuts the current page
 * out of it into ListRecords. totalCount and the chart come from the whole result, and the table
 * shows only the page. The SelectionFilter in the header and the DataPager in the footer call back
 * into DoFilter, ResetFilter, ToggleChart, ForceReload and ForceReloadPage, and each of these
 * changes state and then reloads. The search-updated subscription taken in OnInitializedAsync
 * triggers a reload from outside the render cycle, and Dispose removes it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MP.Data.DatabaseModels;
using MP.Stats.Components;
using MP.Stats.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MP.Stats.Pages
{
    [Route("/controlli")]
    public class Controlli : ComponentBase, IDisposable
    {

        #region Private Properties

        /// <summary>
        /// One-based page index: page 1 skips no records when reloadData slices SearchRecords.
        /// </summary>
        private int _currPage { get; set; } = 1;
        /// <summary>
        /// Setting it does not reload: ForceReloadPage reloads when the page changes.
        /// </summary>
        private int currPage
        {
            get => _currPage;
            set
            {
                _currPage = value;
            }
        }

        /// <summary>
        /// Page size used both for slicing in reloadData and as the PageSize given to DataPager.
        /// </summary>
        private int _numRecord { get; set; } = 10;

        /// <summary>
        /// Same pattern as currPage: ForceReload reloads when the page size changes.
        /// </summary>
        private int numRecord
        {
            get => _numRecord;
            set
            {
                _numRecord = value;
            }
        }

        /// <summary>
        /// Row picked for editing: checkSelect highlights the row whose IdxControllo matches it,
        /// and ResetData hands it to rollBackEdit.
        /// </summary>
        private ResControlli currRecord = null;

        /// <summary>
        /// Holds only the rows of the current page; null is the state in which the body renders
        /// LoadingData.
        /// </summary>
        private List<ResControlli> ListRecords = null;
        /// <summary>
        /// Holds the full filtered result, which feeds totalCount and the chart.
        /// </summary>
        private List<ResControlli> SearchRecords = null;

        /// <summary>
        /// True while reloadData waits on the service; DataPager receives it as showLoading.
        /// </summary>
        private bool isLoading { get; set; }

        /// <summary>
        /// When true, the body renders ChartControlli above the table.
        /// </summary>
        private bool ShowCharts { get; set; }

        #endregion Private Properties

        #region Protected Properties

        [Inject]
        protected IJSRuntime JSRuntime { get; set; } = null;

        [Inject]
        protected MessageService MessageService { get; set; } = null;

        [Inject]
        protected NavigationManager NavManager { get; set; } = null;

        [Inject]
        protected MpStatsService StatService { get; set; } = null;

        /// <summary>
        /// Counts the full filtered result, not the page, so DataPager can work out the number of
        /// pages; it reads 0 while SearchRecords is null.
        /// </summary>
        protected int totalCount
        {
            get
            {
                int answ = 0;
                if (SearchRecords != null)
                {
                    answ = SearchRecords.Count;
                }
                return answ;
            }
        }

        #endregion Protected Properties

        #region Public Properties

        /// <summary>
        /// Reads and writes go to MessageService.DetailFilter, so the filter is kept on the service
        /// rather than in this component, and a value set by a parent is written there too.
        /// </summary>
        [Parameter]
        public SelectData currFilter { get => MessageService.DetailFilter; set => MessageService.DetailFilter = value; }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Fetches the whole filtered set, then pages it in memory; the search text comes from
        /// MessageService.SearchVal on every call.
        /// </summary>
        private async Task reloadData()
        {
            isLoading = true;
            SearchRecords = await StatService.StatControlliGetAll(currFilter, MessageService.SearchVal);
            // Example: numRecord 10 and currPage 3 skip 20 and take 10, giving records 21 to 30; a
            // page past the end gives an empty list while totalCount stays above zero.
            ListRecords = SearchRecords.Skip(numRecord * (currPage - 1)).Take(numRecord).ToList();
            isLoading = false;
        }
        #endregion Private Methods

        /// <summary>
        /// Clearing both lists first makes the body show LoadingData until the reload completes.
        /// The new result is shown from page 1.
        /// </summary>
        protected async Task DoFilter(SelectData newFilter)
        {
            SearchRecords = null;
            ListRecords = null;
            currFilter = newFilter;
            currPage = 1;
            await reloadData();
        }

        /// <summary>
        /// Reloads from page 1, and only when newNum differs.
        /// </summary>
        protected async Task ForceReload(int newNum)
        {
            // The equality check skips a reload when the pager reports the same size again.
            if (numRecord != newNum)
            {
                numRecord = newNum;
                currPage = 1;
                await reloadData();
            }
        }

        /// <summary>
        /// Reloads only when newNum differs.
        /// </summary>
        protected async Task ForceReloadPage(int newNum)
        {
            if (currPage != newNum)
            {
                currPage = newNum;
                await reloadData();
            }
        }

        /// <summary>
        /// Setting numRecord to 10 matches its initial value; the single load is the explicit call
        /// at the end. The search subscription made here must be matched by the removal in Dispose.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // post init 
            numRecord = 10;
            // Sets the shared page header fields and hides the search box for this page.
            MessageService.ShowSearch = false;
            MessageService.PageName = "Registro Controlli";
            MessageService.PageIcon = "oi oi-beaker";
            MessageService.EA_SearchUpdated += OnSeachUpdated;
            // eseguo reload vero e proprio
            await reloadData();
        }

        /// <summary>
        /// Annulla modifiche effettuate
        /// </summary>
        protected void ResetData()
        {
            // The selected record goes to the service's rollBackEdit and the selection is then
            // cleared, so no row stays highlighted.
            StatService.rollBackEdit(currRecord);
            currRecord = null;
        }

        protected async Task ResetFilter(SelectData newFilter)
        {
            // Clears the selection and both lists so LoadingData shows, stores SelectData.Init(5,
            // 7) as the shared filter, and reloads from page 1.
            currRecord = null;
            SearchRecords = null;
            ListRecords = null;
            currFilter = SelectData.Init(5, 7);
            currPage = 1;
            await reloadData();
        }

        protected async Task ToggleChart(bool doShow)
        {
            // The flag is flipped on each call, and a reload runs only when the chart becomes
            // visible, so it draws fresh data; hiding it keeps the current lists.
            ShowCharts = !ShowCharts;
            if(ShowCharts)
            {
                await reloadData();
            }
        }

        protected async Task UpdateData()
        {
            // Drops the selection and reloads, keeping the current page and page size.
            currRecord = null;
            await reloadData();
        }

        /// <summary>
        /// Evidenzia il record selezionato per l'editing, se presente
        /// </summary>
        /// <param name="IdxControllo"></param>
        /// <returns></returns>
        public string checkSelect(int IdxControllo)
        {
            // Returns the CSS class for a row: "table-info" when it matches the selected record,
            // otherwise an empty string, which leaves the row unstyled.
            string answ = "";
            if (currRecord != null)
            {
                try
                {
                    answ = currRecord.IdxControllo == IdxControllo ? "table-info" : "";
                }
                catch { }
            }
            return answ;
        }

        public void Dispose()
        {
            MessageService.EA_SearchUpdated -= OnSeachUpdated;
        }

        /// <summary>
        /// This is async void because it is an event handler. InvokeAsync moves the work onto the
        /// component's renderer context, because the event can be raised outside a render.
        /// </summary>
        public async void OnSeachUpdated()
        {
            // force reload
            await InvokeAsync(async () =>
            {
                // The render follows the reload, so it shows the new results.
                await UpdateData();
                StateHasChanged();
            });
        }

        #region Render

        /// <summary>
        /// Builds a card with a filter header, a body holding the chart and table, and a pager
        /// footer. The sequence numbers are fixed constants, so rows built in the loop reuse the
        /// same numbers for each iteration.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card");

            // intestazione con filtro
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-header table-primary p-1");
            builder.OpenComponent<SelectionFilter>(4);
            builder.AddAttribute(5, "SelFilter", currFilter);
            builder.AddAttribute(6, "filterChanged", EventCallback.Factory.Create<SelectData>(this, DoFilter));
            builder.AddAttribute(7, "filterReset", EventCallback.Factory.Create<SelectData>(this, ResetFilter));
            // The chart state and toggle callback go to the filter bar, so it can show and switch
            // the chart button.
            builder.AddAttribute(8, "chartVisible", ShowCharts);
            builder.AddAttribute(9, "chartsToggle", EventCallback.Factory.Create<bool>(this, ToggleChart));
            builder.AddAttribute(10, "ChartEnabled", true);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n    ");

            // corpo con grafici e tabella
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "card-body py-0 px-1");
            if (ShowCharts)
            {
                builder.OpenComponent<ChartControlli>(14);
                // The chart is given the full filtered set, not just the current page.
                builder.AddAttribute(15, "RawData", SearchRecords);
                builder.CloseComponent();
            }
            // The checks run in order: null lists mean loading, an empty result shows the warning,
            // and anything else renders the table.
            if (ListRecords == null)
            {
                builder.OpenComponent<LoadingData>(16);
                builder.CloseComponent();
            }
            else if (totalCount == 0)
            {
                builder.AddMarkupContent(17, "<div class=\"alert alert-warning text-center display-4\">Nessun record trovato</div>");
            }
            else
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "row");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "col-12");
                builder.OpenElement(22, "table");
                builder.AddAttribute(23, "class", "table table-sm table-striped");
                builder.AddMarkupContent(24, "<thead><tr><th>Macchina</th>\r\n                                <th>Data</th>\r\n                                <th>ODL/Commessa</th>\r\n                                <th>Articolo</th>\r\n                                <th>Esito</th>\r\n                                <th>Note</th>\r\n                                <th>Operatore</th></tr></thead>\r\n                        ");
                builder.OpenElement(25, "tbody");
                // Only the current page's slice is rendered; paging is handled by the footer.
                foreach (var item in ListRecords)
                {
                    builder.OpenElement(26, "tr");
                    // The class attribute comes from checkSelect, so the selected row gets the
                    // highlight.
                    builder.AddAttribute(27, "class", checkSelect(item.IdxControllo));
                    builder.OpenElement(28, "td");
                    builder.AddContent(29, item.IdxMacchina);
                    builder.CloseElement();
                    builder.AddMarkupContent(30, "\r\n                                    ");
                    builder.OpenElement(31, "td");
                    builder.AddContent(32, (object)item.DataOra);
                    builder.CloseElement();
                    builder.AddMarkupContent(33, "\r\n                                    ");
                    builder.OpenElement(34, "td");
                    builder.AddContent(35, (object)item.IdxOdl);
                    builder.CloseElement();
                    builder.AddMarkupContent(36, "\r\n                                    ");
                    builder.OpenElement(37, "td");
                    builder.AddContent(38, item.CodArticolo);
                    builder.CloseElement();
                    builder.AddMarkupContent(39, "\r\n                                    ");
                    builder.OpenElement(40, "td");
                    builder.AddContent(41, (object)item.EsitoOk);
                    builder.CloseElement();
                    builder.AddMarkupContent(42, "\r\n                                    ");
                    builder.OpenElement(43, "td");
                    builder.AddContent(44, item.Note);
                    builder.CloseElement();
                    builder.AddMarkupContent(45, "\r\n                                    ");
                    builder.OpenElement(46, "td");
                    builder.AddContent(47, (object)item.MatrOpr);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n    ");

            // piede con paginazione
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "card-footer py-1");
            // The pager gets page size, current page and total count, and reports changes back
            // through ForceReload and ForceReloadPage.
            builder.OpenComponent<DataPager>(51);
            builder.AddAttribute(52, "PageSize", numRecord);
            builder.AddAttribute(53, "currPage", currPage);
            builder.AddAttribute(54, "numRecordChanged", EventCallback.Factory.Create<int>(this, ForceReload));
            builder.AddAttribute(55, "numPageChanged", EventCallback.Factory.Create<int>(this, ForceReloadPage));
            builder.AddAttribute(56, "totalCount", totalCount);
            builder.AddAttribute(57, "showLoading", isLoading);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        #endregion Render
    }
}
