/*
 * Blazor page at /diario that lists production diary rows as a paged table, filtered by the filter
 * and search value kept on the shared MessageService. reloadData fetches the whole filtered set
 * from StatService into SearchRecords and cuts the current page into ListRecords, while totalCount
 * is based on the full set. The SelectionFilter header and DataPager footer call back into
 * DoFilter, ResetFilter, ForceReload and ForceReloadPage, and each of them updates state and
 * reloads. OnInitializedAsync subscribes to the search-updated event so an external search
 * triggers a reload, and Dispose removes that handler.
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
    [Route("/diario")]
    public class Diario : ComponentBase, IDisposable
    {
        #region Private Properties

        /// <summary>
        /// Row picked for editing: checkSelect highlights the row matching its machine, article and
        /// state start, and ResetData passes it to rollBackEdit.
        /// </summary>
        private DdbTurni currRecord = null;

        /// <summary>
        /// Holds only the current page's rows; null makes the body render LoadingData.
        /// </summary>
        private List<DdbTurni> ListRecords = null;
        /// <summary>
        /// Holds the full filtered result that totalCount counts.
        /// </summary>
        private List<DdbTurni> SearchRecords = null;

        /// <summary>
        /// One-based page index: page 1 skips nothing when slicing.
        /// </summary>
        private int currPage { get; set; } = 1;

        /// <summary>
        /// Numero dati x page corrente
        /// </summary>
        private int numRecord { get; set; } = 10;

        /// <summary>
        /// The filter is stored on MessageService.DDB_Filter, so it lives in the service rather
        /// than in this component.
        /// </summary>
        private SelectData currFilter { get => MessageService.DDB_Filter; set => MessageService.DDB_Filter = value; }

        /// <summary>
        /// Set true during the service call and passed to DataPager as showLoading.
        /// </summary>
        private bool isLoading { get; set; } = false;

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
        /// Size of the full result, used by the pager for page count; 0 while SearchRecords is
        /// null.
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

        #region Private Methods

        /// <summary>
        /// Example: with numRecord 25 and currPage 2, Skip(25).Take(25) yields records 26 to 50;
        /// the search text is read from MessageService.SearchVal on every call.
        /// </summary>
        private async Task reloadData()
        {
            isLoading = true;
            SearchRecords = await StatService.StatDdbGetAll(currFilter, MessageService.SearchVal);
            ListRecords = SearchRecords.Skip(numRecord * (currPage - 1)).Take(numRecord).ToList();
            isLoading = false;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Clearing both lists first shows LoadingData until the reload completes. The new result
        /// is shown from page 1.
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
        /// There is no equality check here: every call reloads from page 1, even when the size is
        /// unchanged.
        /// </summary>
        protected async Task ForceReload(int newNum)
        {
            numRecord = newNum;
            currPage = 1;
            await reloadData();
        }

        /// <summary>
        /// Every call reloads, even when the page number is unchanged.
        /// </summary>
        protected async Task ForceReloadPage(int newNum)
        {
            currPage = newNum;
            await reloadData();
        }

        /// <summary>
        /// Fixes the page size at 10, publishes title and icon for the shared header, hides search,
        /// subscribes to search updates (removed in Dispose), then loads once.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // post init 
            numRecord = 10;
            MessageService.ShowSearch = false;
            MessageService.PageName = "Diario Produzione";
            MessageService.PageIcon = "oi oi-clipboard";
            MessageService.EA_SearchUpdated += OnSeachUpdated;
            // eseguo reload vero e proprio
            await reloadData();
        }

        /// <summary>
        /// Annulla modifiche effettuate
        /// </summary>
        protected void ResetData()
        {
            // Hands the selected record to rollBackEdit, then clears the selection so no row stays
            // highlighted.
            StatService.rollBackEdit(currRecord);
            currRecord = null;
        }

        protected async Task ResetFilter(SelectData newFilter)
        {
            // Clears the selection and lists so LoadingData shows, stores SelectData.Init(5, 3) as
            // the shared filter, and reloads from page 1.
            currRecord = null;
            SearchRecords = null;
            ListRecords = null;
            currFilter = SelectData.Init(5, 3);
            currPage = 1;
            await reloadData();
        }

        protected async Task UpdateData()
        {
            // Drops the selection and reloads, keeping page and page size.
            currRecord = null;
            await reloadData();
        }

        /// <summary>
        /// Evidenzia il record selezionato per l'editing, se presente
        /// </summary>
        /// <param name="IdxMacchina"></param>
        /// <returns></returns>
        public string checkSelect(string IdxMacchina, string CodArticolo, DateTime InizioStato)
        {
            // A row counts as selected only when all three fields equal those of currRecord; it
            // then gets "table-info", otherwise an empty class.
            string answ = "";
            if (currRecord != null)
            {
                try
                {
                    answ = currRecord.IdxMacchina == IdxMacchina && currRecord.CodArticolo == CodArticolo && currRecord.InizioStato == InizioStato ? "table-info" : "";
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
        /// This is async void because it is an event handler; InvokeAsync runs the reload and
        /// render on the component's renderer context.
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

        #endregion Public Methods

        #region Render

        /// <summary>
        /// Builds a card with a filter header, a table body and a pager footer; sequence numbers
        /// are constants, so each loop iteration reuses the same ones.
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
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n    ");

            // corpo con tabella
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "card-body py-0 px-1");
            // Checked in order: null lists mean loading, an empty result shows the warning, and
            // otherwise the table is rendered.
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
                builder.AddMarkupContent(19, "<thead><tr><th>Macchina</th>\r\n                                <th>Data</th>\r\n                                <th>ODL/Commessa</th>\r\n                                <th>Articolo</th>\r\n                                <th class=\"text-right\">Stato</th>\r\n                                <th class=\"text-right\">Durata</th>\r\n                                <th class=\"text-right\">Pezzi</th></tr></thead>\r\n                        ");
                builder.OpenElement(20, "tbody");
                foreach (var item in ListRecords)
                {
                    builder.OpenElement(21, "tr");
                    // The composite key passed here must match the fields compared in checkSelect.
                    builder.AddAttribute(22, "class", checkSelect(item.IdxMacchina, item.CodArticolo, item.InizioStato));

                    builder.OpenElement(23, "td");
                    builder.OpenElement(24, "div");
                    // The first cell stacks the machine code over its Idx in small text.
                    builder.AddContent(25, item.CodMacchina);
                    builder.CloseElement();
                    builder.AddMarkupContent(26, "\r\n                                        ");
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "small");
                    builder.AddContent(29, item.IdxMacchina);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(30, "\r\n                                    ");

                    builder.OpenElement(31, "td");
                    builder.OpenElement(32, "div");
                    // The date line uses year.month.day, and the small line below adds the
                    // abbreviated day name and time; day and month names follow the current
                    // culture.
                    builder.AddContent(33, item.InizioPeriodo.ToString("yyyy.MM.dd"));
                    builder.CloseElement();
                    builder.AddMarkupContent(34, "\r\n                                        ");
                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "small");
                    builder.AddContent(37, item.InizioPeriodo.ToString("ddd HH:mm.ss"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(38, "\r\n                                    ");

                    builder.OpenElement(39, "td");
                    builder.AddContent(40, (object)item.IdxOdl);
                    // ODL and request key share one cell, separated by " | ".
                    builder.AddContent(41, " | ");
                    builder.AddContent(42, item.KeyRichiesta);
                    builder.CloseElement();
                    builder.AddMarkupContent(43, "\r\n                                    ");

                    builder.OpenElement(44, "td");
                    builder.AddContent(45, item.CodArticolo);
                    builder.CloseElement();
                    builder.AddMarkupContent(46, "\r\n                                    ");

                    builder.OpenElement(47, "td");
                    builder.AddAttribute(48, "class", "text-right");
                    builder.AddContent(49, item.Descrizione);
                    builder.CloseElement();
                    builder.AddMarkupContent(50, "\r\n                                    ");

                    builder.OpenElement(51, "td");
                    builder.AddAttribute(52, "class", "text-right");
                    builder.AddContent(53, (object)item.DurataPeriodo);
                    builder.CloseElement();
                    builder.AddMarkupContent(54, "\r\n                                    ");

                    builder.OpenElement(55, "td");
                    builder.AddAttribute(56, "class", "text-right");
                    builder.AddContent(57, (object)item.TotPzProd);
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(58, "\r\n    ");

            // piede con paginazione
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "card-footer py-1");
            // The pager reports size and page changes back to ForceReload and ForceReloadPage.
            builder.OpenComponent<DataPager>(61);
            builder.AddAttribute(62, "PageSize", numRecord);
            builder.AddAttribute(63, "currPage", currPage);
            builder.AddAttribute(64, "numRecordChanged", EventCallback.Factory.Create<int>(this, ForceReload));
            builder.AddAttribute(65, "numPageChanged", EventCallback.Factory.Create<int>(this, ForceReloadPage));
            builder.AddAttribute(66, "totalCount", totalCount);
            builder.AddAttribute(67, "showLoading", isLoading);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        #endregion Render
    }
}
