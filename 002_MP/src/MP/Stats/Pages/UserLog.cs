using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MP.Data.DatabaseModels;
using MP.Stats.Components;
using MP.Stats.Data;

namespace MP.Stats.Pages
{
    /// <summary>
    /// Page listing operators' action log entries. Each reload fetches the action catalogue and the
    /// full search result, and pages are sliced in memory. The filter and search text come from
    /// MessageService, shared with the layout and other pages.
    /// </summary>
    [Route("/userlog")]
    public class UserLog : ComponentBase, IDisposable
    {
        /// <summary>
        /// Catalogue that decodeAction uses to turn an action code into a description and an icon
        /// class. It is fetched again on every reload.
        /// </summary>
        private List<AzioniUL> ActionsList;

        /// <summary>
        /// Oggetto record corrente
        /// </summary>
        private UserActionLog? currRecord;

        /// <summary>
        /// Backing field for currPage. Pages are 1-based, so page 1 skips no records.
        /// </summary>
        private int _currPage { get; set; } = 1;

        /// <summary>
        /// Backing field for numRecord. It starts at 10, the same value OnInitializedAsync assigns.
        /// </summary>
        private int _numRecord { get; set; } = 10;

        /// <summary>
        /// Pagina corrente visibile
        /// </summary>
        private int currPage
        {
            get { return _currPage; }
            set
            {
                // Setting it does not reload: ForceReloadPage reloads when the page changes.
                _currPage = value;
            }
        }

        /// <summary>
        /// Stato ricerca/caricamento dati
        /// </summary>
        private bool isLoading { get; set; } = false;

        /// <summary>
        /// Elenco record visibili (paginati) fissato il limite del componente stesso...
        /// </summary>
        private List<UserActionLog>? ListRecords;

        /// <summary>
        /// Numero record da visualizzare x pagina
        /// </summary>
        private int numRecord
        {
            get { return _numRecord; }
            set
            {
                // Same rule as currPage: ForceReload reloads when the page size changes.
                _numRecord = value;
            }
        }

        /// <summary>
        /// Elenco record risultanti dalla ricerca
        /// </summary>
        private List<UserActionLog>? SearchRecords;

        /// <summary>
        /// forza la mostra dei charts relativi
        /// </summary>
        private bool ShowCharts { get; set; } = false;

        /// <summary>
        /// Gestore JS Iterop
        /// </summary>
        [Inject]
        protected IJSRuntime? JSRuntime { get; set; }

        /// <summary>
        /// Messages service X spostare dati in MainLayout
        /// </summary>
        [Inject]
        protected MessageService? MessageService { get; set; }

        /// <summary>
        /// serivzio NavigationManager
        /// </summary>
        [Inject]
        protected NavigationManager? NavManager { get; set; }

        /// <summary>
        /// servizio accesso database
        /// </summary>
        [Inject]
        protected MpStatsService? StatService { get; set; }

        /// <summary>
        /// Numero totale record corrente
        /// </summary>
        protected int totalCount
        {
            get
            {
                // Counts the full search result, not the visible page. It stays 0 while
                // SearchRecords is null: before the first load and while a filter change is
                // loading.
                int answ = 0;
                if (SearchRecords != null)
                    answ = SearchRecords.Count;
                return answ;
            }
        }

        /// <summary>
        /// Parametro su select dati (senza chiave)
        /// </summary>
        private SelectData currFilter
        {
            get
            {
                // Reads and writes MessageService.DetailFilter, so this page and every other
                // component using the service share one filter.
                return MessageService.DetailFilter;
            }
            set
            {
                MessageService.DetailFilter = value;
            }
        }

        /// <summary>
        /// Routine di aggiornamento dati
        /// </summary>
        /// <returns></returns>
        private async Task reloadData()
        {
            // mostro messaggio di loading...
            isLoading = true;
            // cerco elenco record x filtro corrente...
            ActionsList = await StatService.ActionsGetAll();
            // The catalogue is loaded before the records, and ListRecords is assigned last. Rows
            // render only once ListRecords is non-null, so by then ActionsList is in place for
            // decodeAction.
            SearchRecords = await StatService.StatUserLogGetAll(currFilter, MessageService.SearchVal);
            // Example: numRecord 25 and currPage 2 skip 25 records and show records 26 to 50. A
            // page past the end gives an empty list while totalCount stays above zero.
            ListRecords = SearchRecords.Skip(numRecord * (currPage - 1)).Take(numRecord).ToList();
            isLoading = false;
        }

        /// <summary>
        /// Evento update filtro
        /// </summary>
        /// <returns></returns>
        protected async Task DoFilter(SelectData newFilter)
        {
            // Clearing both lists first makes the render during the await show LoadingData. The
            // pager also gets totalCount 0 until results arrive, shown from page 1.
            SearchRecords = null;
            ListRecords = null;
            currFilter = newFilter;
            currPage = 1;
            await reloadData();
        }

        /// <summary>
        /// Forza numero di record x pagina
        /// </summary>
        /// <param name="newNum"></param>
        protected async Task ForceReload(int newNum)
        {
            // Only a different page size reloads, from page 1.
            if (numRecord != newNum)
            {
                numRecord = newNum;
                currPage = 1;
                await reloadData();
            }
        }

        /// <summary>
        /// Forza il numero di pagina
        /// </summary>
        /// <param name="newNum"></param>
        protected async Task ForceReloadPage(int newNum)
        {
            // Only a different page reloads, so no query runs for an unchanged page.
            if (currPage != newNum)
            {
                currPage = newNum;
                await reloadData();
            }
        }

        /// <summary>
        /// Eseguo inizializzazione
        /// </summary>
        /// <returns></returns>
        protected override async Task OnInitializedAsync()
        {
            // Equal to the initial _numRecord. The single initial load comes from reloadData below.
            numRecord = 10;
            // setup search params
            MessageService.ShowSearch = false;
            MessageService.PageName = "User ActionLog";
            MessageService.PageIcon = "oi oi-document";
            // ripeto ricerca su search event...
            MessageService.EA_SearchUpdated += OnSeachUpdated;
            await reloadData();
        }

        /// <summary>
        /// Routine di rollback modifiche
        /// </summary>
        protected void ResetData()
        {
            // ripristino valori attuali
            StatService.rollBackEdit(currRecord);
            // resetto record corrente...
            currRecord = null;
        }

        /// <summary>
        /// Evento reset filtro
        /// </summary>
        /// <param name="newFilter"></param>
        /// <returns></returns>
        protected async Task ResetFilter(SelectData newFilter)
        {
            // Clears the selection and both lists, so the loading view shows while the shared
            // filter is rebuilt from SelectData.Init(5, 7).
            currRecord = null;
            SearchRecords = null;
            ListRecords = null;
            currFilter = SelectData.Init(5, 7);
            currPage = 1;
            await reloadData();
        }

        /// <summary>
        /// Toggle Chart in visualizzazione
        /// </summary>
        /// <param name="doShow"></param>
        /// <returns></returns>
        protected async Task ToggleChart(bool doShow)
        {
            ShowCharts = !ShowCharts;
            if (ShowCharts)
            {
                // Data is reloaded only when the charts become visible, so the chart gets the
                // current full result. Hiding them needs no query.
                await reloadData();
            }
        }

        /// <summary>
        /// Esegue aggiornamento dati corrente, resettando record selezionato
        /// </summary>
        /// <returns></returns>
        protected async Task UpdateData()
        {
            currRecord = null;
            await reloadData();
        }

        /// <summary>
        /// Routine check tabella x chiave
        /// </summary>
        /// <param name="IdxLog"></param>
        /// <returns></returns>
        public string checkSelect(int IdxLog)
        {
            string answ = "";
            if (currRecord != null)
            {
                try
                {
                    // A row is selected by IdxLog alone. The matching row gets the Bootstrap
                    // "table-info" class; others, and all rows when nothing is selected, get an
                    // empty class.
                    answ = currRecord.IdxLog == IdxLog ? "table-info" : "";
                }
                catch
                { }
            }

            return answ;
        }

        /// <summary>
        /// Decodifica degli stati in enum leggibili x human readable
        /// </summary>
        /// <param name="azione"></param>
        /// <returns></returns>
        public AzioniUL decodeAction(string azione)
        {
            // Takes the first catalogue entry whose Azione equals the code, using ordinal,
            // case-sensitive string equality. An unknown code yields an entry showing "ND" with an
            // empty icon class, so the row still renders. Each call scans the list, and it runs
            // twice per row.
            AzioniUL answ = ActionsList.Where(x => x.Azione == azione).FirstOrDefault() ?? new AzioniUL() { Azione = "ND", Class = "", Descrizione = "ND" };
            return answ;
        }

        #region IDisposable Support

        public void Dispose()
        {
            // Removes the handler from the shared MessageService, so the service no longer reaches
            // this page after disposal.
            MessageService.EA_SearchUpdated -= OnSeachUpdated;
        }

        #endregion IDisposable Support

        /// <summary>
        /// Update componente x gestione seach sent da LayoutMain
        /// </summary>
        /// <returns></returns>
        public async void OnSeachUpdated()
        {
            // The event can be raised outside the renderer's context. InvokeAsync runs the update
            // and the render request there.
            await InvokeAsync(async () =>
            {
                // The render follows the reload, so it shows the new results.
                await UpdateData();
                StateHasChanged();
            });
        }

        /// <summary>
        /// Sequence numbers are fixed literals tied to their place in the source, and Blazor's diff
        /// relies on them staying constant. New elements need new numbers, never computed or
        /// renumbered ones. Numbers repeat on each loop iteration, as expected.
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
            builder.AddAttribute(8, "chartVisible", ShowCharts);
            builder.AddAttribute(9, "chartsToggle", EventCallback.Factory.Create<bool>(this, ToggleChart));
            builder.AddAttribute(10, "ChartEnabled", true);
            builder.CloseComponent();
            builder.CloseElement();

            // corpo
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "card-body py-0 px-1");
            if (ShowCharts)
            {
                // The chart receives the full SearchRecords, not the current page, so it covers
                // every entry found.
                builder.OpenComponent<ChartUserLog>(13);
                builder.AddAttribute(14, "RawData", SearchRecords);
                builder.CloseComponent();
            }
            // Order matters here. A null ListRecords means loading and must be checked before
            // totalCount, which is also 0 while loading.
            if (ListRecords == null)
            {
                builder.OpenComponent<LoadingData>(15);
                builder.CloseComponent();
            }
            else if (totalCount == 0)
            {
                builder.AddMarkupContent(16, "<div class=\"alert alert-warning text-center display-4\">Nessun record trovato</div>");
            }
            else
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "row");
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "col-12");
                builder.OpenElement(21, "table");
                builder.AddAttribute(22, "class", "table table-sm table-striped");
                builder.AddMarkupContent(23,
                    "<thead><tr>" +
                    "<th>Macchina</th>" +
                    "<th>Data</th>" +
                    "<th>ODL/Commessa</th>" +
                    "<th>Articolo</th>" +
                    "<th class=\"text-right\">Descrizione</th>" +
                    "<th class=\"text-right\">Qta</th>" +
                    "<th class=\"text-right\">Operatore</th>" +
                    "</tr></thead>");
                builder.OpenElement(24, "tbody");
                foreach (var item in ListRecords)
                {
                    builder.OpenElement(25, "tr");
                    // The highlight class comes from checkSelect, keyed on IdxLog.
                    builder.AddAttribute(26, "class", checkSelect(item.IdxLog));

                    // macchina
                    builder.OpenElement(27, "td");
                    builder.OpenElement(28, "div");
                    builder.AddContent(29, item.CodMacchina);
                    builder.CloseElement();
                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "small");
                    builder.AddContent(32, item.IdxMacchina);
                    builder.CloseElement();
                    builder.CloseElement();

                    // data
                    builder.OpenElement(33, "td");
                    builder.OpenElement(34, "div");
                    builder.AddContent(35, item.DataOraRif.ToString("yyyy.MM.dd"));
                    builder.CloseElement();
                    builder.OpenElement(36, "div");
                    builder.AddAttribute(37, "class", "small");
                    // The second line shows the current culture's abbreviated weekday and the
                    // time, with minutes and seconds separated by a dot.
                    builder.AddContent(38, item.DataOraRif.ToString("ddd HH:mm.ss"));
                    builder.CloseElement();
                    builder.CloseElement();

                    // ODL/Commessa
                    builder.OpenElement(39, "td");
                    builder.AddContent(40, item.IdxOdl);
                    builder.AddContent(41, " | ");
                    builder.AddContent(42, item.KeyRichiesta);
                    builder.CloseElement();

                    // articolo
                    builder.OpenElement(43, "td");
                    builder.AddContent(44, item.CodArticolo);
                    builder.CloseElement();

                    // descrizione / azione
                    builder.OpenElement(45, "td");
                    builder.AddAttribute(46, "class", "text-right");
                    builder.OpenElement(47, "div");
                    builder.AddContent(48, item.Valore);
                    builder.CloseElement();
                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "small row");
                    builder.OpenElement(51, "div");
                    builder.AddAttribute(52, "class", "col");
                    builder.OpenElement(53, "span");
                    // Icon-only span whose class comes from the action entry. It is hidden from
                    // screen readers because it carries no text.
                    builder.AddAttribute(54, "class", decodeAction(item.Azione).Class);
                    builder.AddAttribute(55, "aria-hidden", "true");
                    builder.CloseElement();
                    builder.AddContent(56, " [");
                    builder.AddContent(57, item.IdxLog);
                    builder.AddContent(58, "]");
                    builder.CloseElement();
                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "col text-right");
                    builder.AddContent(61, decodeAction(item.Azione).Descrizione);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    // quantità
                    builder.OpenElement(62, "td");
                    builder.AddAttribute(63, "class", "text-right");
                    // "N0" uses the current culture's group separator and no decimals. For
                    // example, 12345 shows as 12,345 under an English culture.
                    builder.AddContent(64, item.Qta.ToString("N0"));
                    builder.CloseElement();

                    // operatore
                    builder.OpenElement(65, "td");
                    builder.AddAttribute(66, "class", "text-right");
                    builder.AddContent(67, item.Cognome);
                    builder.AddContent(68, " ");
                    builder.AddContent(69, item.Nome);
                    builder.AddContent(70, " (");
                    builder.AddContent(71, item.MatrOpr);
                    builder.AddContent(72, ")");
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // piede con paginazione
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "card-footer py-1");
            builder.OpenComponent<DataPager>(75);
            // The pager reports changes through ForceReload and ForceReloadPage. These reload
            // only on a real change.
            builder.AddAttribute(76, "PageSize", numRecord);
            builder.AddAttribute(77, "currPage", currPage);
            builder.AddAttribute(78, "numRecordChanged", EventCallback.Factory.Create<int>(this, ForceReload));
            builder.AddAttribute(79, "numPageChanged", EventCallback.Factory.Create<int>(this, ForceReloadPage));
            builder.AddAttribute(80, "totalCount", totalCount);
            builder.AddAttribute(81, "showLoading", isLoading);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
