/*
 * Keeps its own copy of the filter fields, so the user's edits stay local until Apply builds a new
 * SelectData from them and raises filterChanged; the page keeps the applied filter and hands it
 * back through SelFilter. OnParametersSet copies SelFilter into the fields only when another
 * object arrives, which is why Reset forgets shownFilter before it calls filterReset. The machine,
 * article and order lists are loaded once from MpStatsService; typing in the article or order box
 * reloads that list and puts the choice back to "*" when the new matches no longer hold it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MP.Stats.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace MP.Stats.Components
{
    /// <summary>
    /// Filter bar of the data pages: dates, machine, article and order. Apply hands the choices on
    /// as a new SelectData, Reset asks the page for its default filter, and the chart button (only
    /// where ChartEnabled) asks to show or hide the charts.
    /// </summary>
    public class SelectionFilter : ComponentBase
    {
        /// <summary>
        /// Blazor hands a datetime-local change over with seconds.
        /// </summary>
        private const string DateFormat = "yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// How many matches the article and order lists show.
        /// </summary>
        private const int SearchSize = 20;

        [Inject]
        protected MpStatsService StatService { get; set; } = null!;

        [Parameter]
        public SelectData SelFilter { get; set; }

        [Parameter]
        public EventCallback<SelectData> filterChanged { get; set; }

        [Parameter]
        public EventCallback<SelectData> filterReset { get; set; }

        [Parameter]
        public bool chartVisible { get; set; }

        [Parameter]
        public EventCallback<bool> chartsToggle { get; set; }

        [Parameter]
        public bool ChartEnabled { get; set; }

        private SelectData shownFilter;
        /// <summary>
        /// DateTime's default (year 1) until the first SelFilter arrives; Apply sends whatever
        /// these fields hold.
        /// </summary>
        private DateTime dateStart;
        private DateTime dateEnd;
        /// <summary>
        /// "*" is the starting choice, and PickMatch falls back to it when a choice leaves its
        /// list.
        /// </summary>
        private string idxMacchina = "*";
        private string codArticolo = "*";
        private string keyRichiesta = "*";
        /// <summary>
        /// Empty until OnInitializedAsync fills them, so the first render shows empty selects.
        /// </summary>
        private List<AutocompleteModel> machines = new List<AutocompleteModel>();
        private List<AutocompleteModel> articles = new List<AutocompleteModel>();
        private List<AutocompleteModel> orders = new List<AutocompleteModel>();

        /// <summary>
        /// The three loads run one after another; Blazor renders once when the first await yields
        /// and again when the method completes, so all three lists appear together at the end.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            machines = await StatService.MachineList();
            articles = await StatService.ArticoliGetSearch(SearchSize);
            orders = await StatService.CommesseGetSearch(SearchSize);
        }

        /// <summary>
        /// The fields follow SelFilter only when the page hands over another filter, or after Reset,
        /// so a page render does not undo what the user is choosing.
        /// </summary>
        protected override void OnParametersSet()
        {
            // A null SelFilter leaves the fields as they are, and the same object handed back on a
            // parent render is skipped by reference, even if the page changed its properties in
            // place.
            if (SelFilter != null && !ReferenceEquals(SelFilter, shownFilter))
            {
                shownFilter = SelFilter;
                dateStart = SelFilter.DateStart;
                dateEnd = SelFilter.DateEnd;
                idxMacchina = SelFilter.IdxMacchina;
                codArticolo = SelFilter.CodArticolo;
                keyRichiesta = SelFilter.KeyRichiesta;
            }
        }

        protected Task Apply()
        {
            // The new object differs by reference from shownFilter, so when the page passes it
            // back as SelFilter, OnParametersSet copies it into the fields, giving the values the
            // user chose.
            SelectData newFilter = new SelectData()
            {
                DateStart = dateStart,
                DateEnd = dateEnd,
                IdxMacchina = idxMacchina,
                CodArticolo = codArticolo,
                KeyRichiesta = keyRichiesta,
                IdxOdl = SelFilter?.IdxOdl ?? -999
            };
            return filterChanged.InvokeAsync(newFilter);
        }

        protected Task Reset()
        {
            // The page may keep the same filter object; the fields still show it again.
            shownFilter = null;
            // The page decides what to do with the Init() filter; the fields show whatever object
            // it then passes back as SelFilter.
            return filterReset.InvokeAsync(SelectData.Init());
        }

        protected Task ToggleCharts()
        {
            // Sends the opposite of chartVisible without changing it here; the button's look
            // changes only once the page passes the new value back.
            return chartsToggle.InvokeAsync(!chartVisible);
        }

        protected async Task SearchArticles(ChangeEventArgs args)
        {
            // args.Value holds the box's text at each keystroke, and a null value searches with an
            // empty string. The reply replaces the whole list.
            articles = await StatService.ArticoliGetSearch(SearchSize, args.Value?.ToString() ?? "");
            // Example: with codArticolo "A12" and a search for "B" whose matches lack A12, the
            // choice becomes "*"; a search that still lists A12 keeps it.
            codArticolo = PickMatch(articles, codArticolo);
        }

        protected async Task SearchOrders(ChangeEventArgs args)
        {
            orders = await StatService.CommesseGetSearch(SearchSize, args.Value?.ToString() ?? "");
            keyRichiesta = PickMatch(orders, keyRichiesta);
        }

        /// <summary>
        /// Keeps the choice while the list still holds it, else goes back to "*".
        /// </summary>
        private static string PickMatch(List<AutocompleteModel> list, string current)
        {
            // Matching is exact and case-sensitive on ValueField; an empty list always gives "*".
            return list.Any(x => x.ValueField == current) ? current : "*";
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-row align-items-end small");

            // The lambdas write the local fields; the binders built in the helpers call them on
            // change, and handling the event re-renders this component.
            AddDate(builder, "Dal", dateStart, value => dateStart = value);
            AddDate(builder, "Al", dateEnd, value => dateEnd = value);
            AddSelect(builder, "Macchina", machines, idxMacchina, value => idxMacchina = value);
            AddSearch(builder, "Articolo", articles, codArticolo, value => codArticolo = value, SearchArticles);
            AddSearch(builder, "Commessa", orders, keyRichiesta, value => keyRichiesta = value, SearchOrders);

            // A number that no helper uses at this level, where every field column starts at 0, so
            // the diff tells the button block apart from the fields.
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "col-auto");
            AddButton(builder, "btn btn-sm btn-primary", "oi oi-check", "Applica", Apply);
            AddButton(builder, "btn btn-sm btn-secondary ml-1", "oi oi-reload", "Reset", Reset);
            if (ChartEnabled)
            {
                AddButton(builder, chartVisible ? "btn btn-sm btn-info ml-1 active" : "btn btn-sm btn-outline-info ml-1", "oi oi-graph", "Grafici", ToggleCharts);
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Each helper reuses its own sequence numbers, as the items of a loop do.
        /// </summary>
        private void AddDate(RenderTreeBuilder builder, string label, DateTime value, Action<DateTime> setter)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-auto");
            builder.AddMarkupContent(2, $"<label class=\"mb-0\">{label}</label>");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "datetime-local");
            builder.AddAttribute(5, "class", "form-control form-control-sm");
            // Written with seconds in the invariant culture, the same format the binder below
            // parses back.
            builder.AddAttribute(6, "value", BindConverter.FormatValue(value, DateFormat, CultureInfo.InvariantCulture));
            // On change the binder parses the input's text with DateFormat and the invariant
            // culture and hands the DateTime to setter.
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, DateFormat, CultureInfo.InvariantCulture));
            // Tells the renderer that the browser changes value itself, so the attribute stays
            // matched to what the user typed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        private void AddSelect(RenderTreeBuilder builder, string label, List<AutocompleteModel> items, string value, Action<string> setter)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-auto");
            builder.AddMarkupContent(2, $"<label class=\"mb-0\">{label}</label>");
            AddList(builder, items, value, setter);
            builder.CloseElement();
        }

        /// <summary>
        /// A search box above the list of its matches; typing asks for the matches again.
        /// </summary>
        private void AddSearch(RenderTreeBuilder builder, string label, List<AutocompleteModel> items, string value, Action<string> setter, Func<ChangeEventArgs, Task> search)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-auto");
            builder.AddMarkupContent(2, $"<label class=\"mb-0\">{label}</label>");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "search");
            builder.AddAttribute(5, "class", "form-control form-control-sm");
            builder.AddAttribute(6, "placeholder", "cerca...");
            // oninput fires at every keystroke, so each one starts a search with the box's current
            // text; the box's text is bound to no field.
            builder.AddAttribute(7, "oninput", EventCallback.Factory.Create(this, search));
            builder.CloseElement();
            AddList(builder, items, value, setter);
            builder.CloseElement();
        }

        private void AddList(RenderTreeBuilder builder, List<AutocompleteModel> items, string value, Action<string> setter)
        {
            // The select starts at 10 so it does not share numbers with the label and search box
            // (0 to 7) of AddSearch, which have the same parent.
            builder.OpenElement(10, "select");
            builder.AddAttribute(11, "class", "form-control form-control-sm");
            builder.AddAttribute(12, "value", value);
            // The chosen option's ValueField reaches setter as a string; nothing goes to the page
            // until Apply.
            builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            builder.SetUpdatesAttributeName("value");
            // Every option reuses 14 to 16, as loop items do; with no keys, the diff matches
            // options by position when a search replaces the list.
            foreach (AutocompleteModel item in items)
            {
                builder.OpenElement(14, "option");
                builder.AddAttribute(15, "value", item.ValueField);
                builder.AddContent(16, item.LabelField);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void AddButton(RenderTreeBuilder builder, string cssClass, string icon, string text, Func<Task> onClick)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create(this, onClick));
            // icon and text are inserted as raw markup, not as encoded text.
            builder.AddMarkupContent(3, $"<span class=\"{icon}\"></span> {text}");
            builder.CloseElement();
        }
    }
}
