/*
 * Shows a paged table of ODL records fetched from StatService for the filter in
 * MessageService.ODL_Filter and the shared search text. reloadData fetches the full filtered list
 * into SearchRecords and cuts the current page into ListRecords. Filter changes, pager changes and
 * the search-updated event from MessageService all go through it. Rendering picks between a
 * loading placeholder, a no-records notice and the table, and the footer pager is driven by the
 * size of the whole result.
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
    /// Reached at /reportodl; all markup comes from BuildRenderTree below.
    /// </summary>
    [Route("/reportodl")]
    public class ReportODL : ComponentBase, IDisposable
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
        /// Kept in MessageService.ODL_Filter, so the page opens with the filter the shared service
        /// already holds.
        /// </summary>
        private SelectData currFilter
        {
            get
            {
                return MessageService.ODL_Filter;
            }

            set
            {
                MessageService.ODL_Filter = value;
            }
        }

        /// <summary>
        /// One-based; reloadData skips (currPage - 1) pages.
        /// </summary>
        private int currPage { get; set; } = 1;

        /// <summary>
        /// Only used to highlight a matching row through checkSelect and for ResetData; UpdateData,
        /// ResetFilter and ResetData clear it.
        /// </summary>
        private ODL? currRecord { get; set; } = null;

        /// <summary>
        /// Current page slice; null makes the body render LoadingData.
        /// </summary>
        private List<ODL>? ListRecords { get; set; } = null;
        private int numRecord { get; set; } = 10;

        private List<ODL>? SearchRecords { get; set; } = null;
        /// <summary>
        /// Size of the whole filtered result, or 0 while SearchRecords is null; the pager uses it,
        /// not the page slice.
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
            // Queries with the current filter and the search text held in MessageService.
            SearchRecords = await StatService.StatOdlGetAll(currFilter, MessageService.SearchVal);
            // Example: numRecord 25 and currPage 2 skip 25 and take 25, giving records 26 to 50.
            ListRecords = SearchRecords.Skip(numRecord * (currPage - 1)).Take(numRecord).ToList();
        }

        /// <summary>
        /// Clearing both lists first shows LoadingData while the new query runs. The new result is
        /// shown from page 1.
        /// </summary>
        protected async System.Threading.Tasks.Task DoFilter(SelectData newFilter)
        {
            SearchRecords = null;
            ListRecords = null;
            currFilter = newFilter;
            currPage = 1;
            await reloadData();
        }

        /// <summary>
        /// A new page size starts again from page 1.
        /// </summary>
        protected async System.Threading.Tasks.Task ForceReload(int newNum)
        {
            // Runs the query even when newNum equals the current size.
            numRecord = newNum;
            currPage = 1;
            await reloadData();
        }

        protected async System.Threading.Tasks.Task ForceReloadPage(int newNum)
        {
            // The page number is taken as given; a page past the end gives an empty ListRecords
            // and an empty table body.
            currPage = newNum;
            await reloadData();
        }

        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            // direct set data...
            numRecord = 10;
            // Writes this page's search-box flag, title and icon into the shared MessageService.
            MessageService.ShowSearch = false;
            MessageService.PageName = "Report ODL/Comm.";
            MessageService.PageIcon = "oi oi-book";
            // Paired with the unsubscribe in Dispose, so the service's event does not keep this
            // component alive.
            MessageService.EA_SearchUpdated += OnSeachUpdated;
            await reloadData();
        }

        protected void ResetData()
        {
            // Passes the selected record to StatService.rollBackEdit and then drops the selection;
            // currRecord is taken as non-null.
            StatService.rollBackEdit(currRecord!);
            currRecord = null;
        }

        protected async System.Threading.Tasks.Task ResetFilter(SelectData newFilter)
        {
            currRecord = null;
            SearchRecords = null;
            ListRecords = null;
            // Restores the filter built by SelectData.Init(5, 7) and reloads from the first page.
            currFilter = SelectData.Init(5, 7);
            currPage = 1;
            await reloadData();
        }

        protected async System.Threading.Tasks.Task UpdateData()
        {
            // Drops the highlight before the reload so no row stays marked from the old result.
            currRecord = null;
            await reloadData();
        }

        public string checkSelect(int IdxODL)
        {
            string answ = "";
            if (currRecord != null)
            {
                try
                {
                    // Rows match on IdxOdl alone.
                    answ = (currRecord.IdxOdl == IdxODL) ? "table-info" : "";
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
            // Marshals the reload onto the renderer's context and forces a render, since this
            // event comes from outside any UI callback.
            await InvokeAsync(async () =>
            {
                // rimuovo HL attuale
                await UpdateData();
                StateHasChanged();
            });
        }

        /// <summary>
        /// Literal sequence numbers let the renderer match elements between renders; each row in
        /// the loop reuses the same numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-header table-primary p-1");
            builder.OpenComponent<SelectionFilter>(4);
            builder.AddAttribute(5, "SelFilter", currFilter);
            // Callbacks created with this as receiver re-render the page once DoFilter or
            // ResetFilter completes.
            builder.AddAttribute(6, "filterChanged", EventCallback.Factory.Create<SelectData>(this, DoFilter));
            builder.AddAttribute(7, "filterReset", EventCallback.Factory.Create<SelectData>(this, ResetFilter));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "card-body py-0 px-1");
            // A null list shows the placeholder, an empty result shows the warning, and anything
            // else shows the current page.
            if (ListRecords == null)
            {
                builder.OpenComponent<LoadingData>(11);
                builder.CloseComponent();
            }
            else if (totalCount == 0)
            {
                builder.AddMarkupContent(12, "<div class=\"alert alert-warning text-center display-4\">Nessun record trovato</div>");
            }
            else
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "row");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "col-12");
                builder.OpenElement(17, "table");
                builder.AddAttribute(18, "class", "table table-sm table-striped");
                builder.AddMarkupContent(19, "<thead><tr><th>Macchina</th><th>ODL/Commessa</th><th>Articolo</th><th>Inizio</th><th>Fine</th><th class=\"text-right\">Pezzi Rich</th><th class=\"text-right\">Pezzi Evasi</th><th class=\"text-right\">Pezzi Scarti</th><th class=\"text-right\">Pezzi Rilav</th></tr></thead>");
                builder.OpenElement(20, "tbody");
                foreach (var item in ListRecords)
                {
                    builder.OpenElement(21, "tr");
                    builder.AddAttribute(22, "class", checkSelect(item.IdxOdl));

                    builder.OpenElement(23, "td");
                    builder.AddContent(24, item.IdxMacchina);
                    builder.CloseElement();

                    builder.OpenElement(26, "td");
                    // The ODL index and the request key share one cell, separated by a bar.
                    builder.AddContent(27, item.IdxOdl);
                    builder.AddContent(28, " | ");
                    builder.AddContent(29, item.KeyRichiesta);
                    builder.CloseElement();

                    builder.OpenElement(31, "td");
                    builder.AddContent(32, item.CodArticolo);
                    builder.CloseElement();

                    builder.OpenElement(34, "td");
                    // Start and end values are written without a format string, so their default
                    // text form is shown.
                    builder.AddContent(35, item.DataInizio);
                    builder.CloseElement();

                    builder.OpenElement(37, "td");
                    builder.AddContent(38, item.DataFine);
                    builder.CloseElement();

                    builder.OpenElement(40, "td");
                    builder.AddAttribute(41, "class", "text-right");
                    builder.AddContent(42, item.NumPezzi);
                    builder.CloseElement();

                    builder.OpenElement(44, "td");
                    builder.AddAttribute(45, "class", "text-right");
                    builder.AddContent(46, item.NumPezziEv);
                    builder.CloseElement();

                    builder.OpenElement(48, "td");
                    builder.AddAttribute(49, "class", "text-right");
                    builder.AddContent(50, item.NumPezziSca);
                    builder.CloseElement();

                    builder.OpenElement(52, "td");
                    builder.AddAttribute(53, "class", "text-right");
                    builder.AddContent(54, item.NumPezziRil);
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "card-footer py-1");
            builder.OpenComponent<DataPager>(58);
            // The pager gets the page size, the current page and the total of all matches, and
            // reports changes back to ForceReload and ForceReloadPage.
            builder.AddAttribute(59, "PageSize", numRecord);
            builder.AddAttribute(60, "currPage", currPage);
            builder.AddAttribute(61, "numRecordChanged", EventCallback.Factory.Create<int>(this, ForceReload));
            builder.AddAttribute(62, "numPageChanged", EventCallback.Factory.Create<int>(this, ForceReloadPage));
            builder.AddAttribute(63, "totalCount", totalCount);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
