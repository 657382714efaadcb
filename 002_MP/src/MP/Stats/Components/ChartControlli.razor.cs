/*
 * Turns a list of ResControlli rows into two summaries and shows them: pass/fail counts as a badge
 * list plus a pie chart, and rows per calendar day as a line chart. Assigning RawData recalculates
 * ParetoData and TSData and sets the redraws.Requested flag. BuildRenderTree then lays out the
 * markup and captures the two chart instances into PieVC and TimeSerieVC. Because those references
 * exist only after rendering, OnAfterRenderAsync clears the flag and pushes labels and datasets
 * into both charts through HandleRedraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazorise.Charts;
using MP.Data.DatabaseModels;
using MP.Stats.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MP.Stats.Components
{
    /// <summary>
    /// visualizzazione grafici
    /// </summary>
    public class ChartControlli : ComponentBase
    {
        /// <summary>
        /// These texts are the pie labels, and getPieColors compares against EsitoOK to pick each
        /// slice colour, so the label and its colour stay matched whatever the wording.
        /// </summary>
        protected const string EsitoKO = "Esito: Non Passato";
        protected const string EsitoOK = "Esito: OK";

        #region Dependency Injection

        [Inject]
        protected MessageService MessageService { get; set; } = null!;

        [Inject]
        protected MpStatsService StatService { get; set; } = null!;


        #endregion


        #region Parametri
        [Parameter]
        public List<ResControlli> RawData
        {
            get => _rawData;
            // A null value is stored but nothing is recalculated, so ParetoData and TSData keep
            // their previous contents; the render still shows "No Chart Data" because it checks
            // RawData itself.
            set
            {
                _rawData = value;
                if (value != null)
                {
                    recalcData();
                    // The charts are drawn after the render that follows (OnAfterRenderAsync).
                    redraws.Requested = true;
            }

            }
        }

        #endregion
        #region Proprietà


        /// <summary>
        /// Passed unchanged as the line chart's OptionsObject in BuildRenderTree; with Responsive
        /// false the chart does not resize to its container.
        /// </summary>
        protected object lineChartOptions = new
        {
            Scales = new
            {
                YAxes = new object[] {
                    new { Display = true }
                },
                XAxes = new object[] {
                    new {
                        Display = true,
                        Ticks = new { MaxRotation = 0 }
                    }
                }
            },
            Hover = new { Mode =  "nearest", Intersect = false },
            Tooltip = new { Mode = "nearest", Intersect = false },
            Responsive = false,
            LineTension = 4.9,
        };
        /// <summary>
        /// Hides the axes and the legend because the badge list beside the pie already shows each
        /// label with its count.
        /// </summary>
        protected object pieChartOptions = new
        {
            Scales = new {
                YAxes = new object[] {
                    new { Display = false }
                },
                XAxes = new object[] {
                    new { Display = false }
                }
            },
            Legend = new { Display = false },
            Hover = new { Mode =  "nearest", Intersect = false },
            Tooltip = new { Mode = "nearest", Intersect = false },
            Responsive = false,
            LineTension = 1,
        };

        protected SelectData _currFilter { get; set; } = new();
        protected List<ResControlli> _rawData { get; set; } = new();


        /// <summary>
        /// Replaced by the instance captured in BuildRenderTree when the chart is rendered;
        /// HandleRedraw draws into whichever instance the field holds at that moment.
        /// </summary>
        protected PieChart<double> PieVC = new();
        protected LineChart<double> TimeSerieVC = new();

        protected List<ChartKV> ParetoData { get; set; } = new();
        protected List<ChartTS> TSData { get; set; } = new();
        #endregion
        #region Metodi

        /// <summary>
        /// calcola dataset BARCHART
        /// </summary>
        private PieChartDataset<double> GetBarChartDataset()
        {
            // Colours are built from ParetoData in the same order as Data, so slice i gets the
            // colour for label i: translucent fill at alpha 0.4 and an opaque border.
            var datasetK = new PieChartDataset<double>()
            {
                Label = "Numero Controlli",
                Data = ParetoData.Select(x => x.value).ToList(),
                BackgroundColor = getPieColors(0.4f),
                BorderColor = getPieColors(1),
                HoverBorderWidth = 3
            };
            PieChartDataset<double> distSerie = datasetK;
            return distSerie;
        }
        /// <summary>
        /// Calcolo etichette BarChart
        /// </summary>
        private List<string> GetBarChartLabels()
        {
            // Same order as the values in GetBarChartDataset, which keeps each label on its own
            // slice.
            List<string> labList = ParetoData.Select(x => x.label)
                .ToList();
            return labList;
        }

        /// <summary>
        /// calcola dataset LINECHART
        /// </summary>
        private LineChartDataset<double> GetLineChartDataset()
        {
            // The colour list holds a single entry, so the whole series uses one colour.
            LineChartDataset<double> dataset = new()
            {
                Label = "Numero controlli",
                Data = TSData.Select(x => x.Value).ToList(),
                BorderColor = getLineColors(1),
                Fill = true,
                PointRadius = 2,
                LineTension = 0,
                BorderDash = new List<int>()
            };
            LineChartDataset<double> TSSerie = dataset;
            return TSSerie;

        }
        /// <summary>
        /// Calcolo etichette LineChart
        /// </summary>
        private List<string> GetLineChartLabels()
        {
            // Format "ddd dd.MM" uses the current culture; in an English culture, 3 March on a
            // Monday becomes "Mon 03.03".
            List<string> labList = TSData.Select(x => x.TLabel.ToString("ddd dd.MM"))
                .ToList();
            return labList;
        }

        /// <summary>
        /// Preparazione dati per chart
        /// </summary>
        private void recalcData()
        {
            // Grouping on the bool gives at most two entries, largest first; for example 7 passed
            // and 3 failed gives [("Esito: OK", 7), ("Esito: Non Passato", 3)]. For the series,
            // grouping on DataOra.Date drops the time: rows at 3 Mar 08:00, 3 Mar 17:00 and 5 Mar
            // give two points, 2 and 1, and 4 Mar gets no point at all.
            if (RawData != null)
            {
                // pareto 
                ParetoData = RawData
                    .GroupBy(p => p.EsitoOk)
                    .Select(y => new ChartKV() { label = y.First().EsitoOk ? EsitoOK : EsitoKO, value = y.Count() })
                    .OrderByDescending(x => x.value)
                    .ToList();

                // TS
                TSData = RawData
                    .GroupBy(x => x.DataOra.Date)
                    .Select(y => new ChartTS() { TLabel = y.First().DataOra.Date, Value = y.Count() })
                    .OrderBy(x => x.TLabel)
                    .ToList();

            }
        }
        

        /// <summary>
        /// colori grafici line
        /// </summary>
        protected List<string> getLineColors(float alpha)
        {
            List<string> colorList = new List<string>();
            colorList.Add(ChartColor.FromRgba(54, 82, 254, alpha));
            return colorList;
        }
        /// <summary>
        /// colori grafici pie
        /// </summary>
        protected List<string> getPieColors(float alpha)
        {
            List<string> colorList = new List<string>();
            // Any label other than EsitoOK gets the red shade, one colour per ParetoData entry.
            foreach (var item in ParetoData)
            {
                if (item.label == EsitoOK)
                {
                    colorList.Add(ChartColor.FromRgba(54, 254, 82, alpha));
                }
                else
                {
                    colorList.Add(ChartColor.FromRgba(254, 82, 65, alpha));
                }
            }
            return colorList;
        }

        /// <summary>
        /// Set by the RawData setter and cleared in OnAfterRenderAsync, so each new data set is
        /// drawn once.
        /// </summary>
        private readonly ChartRedraws redraws = new ChartRedraws();

        /// <summary>
        /// Draws the data that RawData brought, after the render that put the charts on the page;
        /// they are there only when RawData has rows.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // With no rows the charts are not rendered, so the flag is left set. The flag is
            // cleared before awaiting so that a render finishing during the redraw does not start
            // a second one for the same data.
            if (redraws.Requested && RawData?.Count > 0)
            {
                redraws.Requested = false;
                await HandleRedraw();
            }
        }

        protected Task HandleRedraw()
        {
            // The drawing work is handed to redraws.Run, and its task is returned to the caller.
            return redraws.Run(async () =>
            {
                // Clear first so the new labels and dataset replace the old ones instead of being
                // added to them.
                if (PieVC != null)
                {
                    await PieVC.Clear();
                    await PieVC.AddLabelsDatasetsAndUpdate(GetBarChartLabels(), GetBarChartDataset());
                }
                if (TimeSerieVC != null)
                {
                    await TimeSerieVC.Clear();
                    await TimeSerieVC.AddLabelsDatasetsAndUpdate(GetLineChartLabels(), GetLineChartDataset());
                }
            });
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed constants, and the loop reuses 8–14 for each item;
            // Blazor's diffing relies on them staying static.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            // The chart components are not rendered at all in this branch, so PieVC and
            // TimeSerieVC are not recaptured.
            if (RawData == null || RawData.Count == 0)
            {
                builder.AddMarkupContent(2, "<div class=\"col-12\"><div class=\"alert alert-secondary text-center h4\"><span class=\"oi oi-graph\"></span> No Chart Data</div></div>");
            }
            else
            {
                // elenco esiti
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "col-2");
                builder.AddAttribute(5, "style", "max-height: 10em; overflow:hidden; overflow-y: auto;");
                builder.OpenElement(6, "ul");
                builder.AddAttribute(7, "class", "list-group list-group-sm small");
                // Same order as the pie slices, largest count first.
                foreach (var item in ParetoData)
                {
                    builder.OpenElement(8, "li");
                    builder.AddAttribute(9, "class", "list-group-item p-1 d-flex justify-content-between align-items-center");
                    builder.AddContent(10, item.label);
                    builder.AddMarkupContent(11, "\r\n                        ");
                    builder.OpenElement(12, "span");
                    builder.AddAttribute(13, "class", "badge badge-primary badge-pill");
                    builder.AddContent(14, item.value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(15, "\r\n        ");

                // grafici
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "col-10");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "row");

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "col-2");
                builder.OpenComponent<PieChart<double>>(22);
                builder.AddAttribute(23, "OptionsObject", pieChartOptions);
                // The captured instance is available only after this render completes, which is
                // why the data is pushed in OnAfterRenderAsync and not here.
                builder.AddComponentReferenceCapture(24, value => PieVC = (PieChart<double>)value);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(25, "\r\n                ");

                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "col-10");
                builder.OpenComponent<LineChart<double>>(28);
                builder.AddAttribute(29, "OptionsObject", lineChartOptions);
                builder.AddComponentReferenceCapture(30, value => TimeSerieVC = (LineChart<double>)value);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        #endregion
    }
}
