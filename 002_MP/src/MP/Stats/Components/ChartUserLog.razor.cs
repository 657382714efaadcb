/*
 * Turns a list of user action log rows into three views: a ranked list of operators with their
 * action counts, a pie chart of those same counts, and a line chart of actions per day. Setting
 * RawData regroups the rows into ParetoData and TSData and flags a redraw. BuildRenderTree then
 * lays out the list and the two chart components, capturing references to them in PieVC and
 * TimeSerieVC. After that render, OnAfterRenderAsync clears each chart and refills it with labels
 * and a dataset built from the grouped data.
 */
using Blazorise;
using Blazorise.Charts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MP.Data.DatabaseModels;
using MP.Stats.Data;
using MP.Stats.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MP.Stats.Components
{
    /// <summary>
    /// The layout is built by hand in BuildRenderTree, so every element and chart binding is in
    /// this class.
    /// </summary>
    public class ChartUserLog : ComponentBase
    {
        #region Protected Properties

        protected const string EsitoKO = "Esito: Non Passato";
        protected const string EsitoOK = "Esito: OK";

        /// <summary>
        /// MessageService iniettato
        /// </summary>
        [Inject]
        protected MessageService MessageService { get; set; }

        /// <summary>
        /// StatService: recupero dati
        /// </summary>
        [Inject]
        protected MpStatsService StatService { get; set; }

        /// <summary>
        /// Dati raw (tutti)
        /// </summary>
        [Parameter]
        public List<UserActionLog> RawData
        {
            get => _rawData;
            // Recomputes the ranking and the daily series right away, then asks for a redraw
            // after the render that follows. A null value is stored but leaves ParetoData, TSData
            // and the charts as they were.
            set
            {
                _rawData = value;
                if (value != null)
                {
                    // The data is regrouped before the flag is raised, so the redraw that follows
                    // reads ParetoData and TSData already matching the new rows.
                    recalcData();
                    // chiedo il redraw
                    redraws.Requested = true;
                }
            }
        }


        /// <summary>
        /// Setup orizzontale del Chart x serie temporale
        /// </summary>
        protected object lineChartOptions = new
        {
            AspectRatio = 4.9,
            Scales = new
            {
                XAxes = new object[] {
                    new {
                        // The time series keeps both axes visible, while the pie options below
                        // hide theirs.
                        Display = true
                    },
                },
                YAxes = new object[] {
                    new {
                        Display = true,
                        Ticks = new {
                            BeginAtZero = 0
                        }
                    }
                }
            },
            Tooltips = new
            {
                Mode = "nearest",
                Intersect = false
            },
            Hover = new
            {
                Mode = "nearest",
                Intersect = false,
            },
            Responsive = false,
        };

        /// <summary>
        /// Setup Pie chart x UserAction (labels...)
        /// </summary>
        protected object pieChartOptions = new
        {
            Scales = new
            {
                XAxes = new object[]
                {
                        new
                        {
                            // The pie hides its axes and legend, and the Pareto list beside it
                            // pairs each name with its count.
                            Display = false
                        },
                },
                YAxes = new object[] {
                    new {
                        Display = false
                    }
                }
            },
            Legend = new { Display = false },
            Tooltips = new
            {
                Mode = "nearest",
                Intersect = false
            },
            Hover = new
            {
                Mode = "nearest",
                Intersect = false
            },
            Responsive = false,
            AspectRatio = 1,
        };

        /// <summary>
        /// Ref al grafico x barre
        /// </summary>
        protected PieChart<double> PieVC = new PieChart<double>();

        /// <summary>
        /// Ref al grafico z timeserie
        /// </summary>
        protected LineChart<double> TimeSerieVC = new LineChart<double>();


        /// <summary>
        /// Dati correnti x analisi
        /// </summary>
        protected SelectData _currFilter { get; set; } = new SelectData();

        /// <summary>
        /// Dati raw correnti
        /// </summary>
        protected List<UserActionLog> _rawData { get; set; } = new List<UserActionLog>();

        /// <summary>
        /// Dati del grafico Pareto x Barre
        /// </summary>
        protected List<ChartKV> ParetoData { get; set; } = new List<ChartKV>();

        /// <summary>
        /// Dati del grafico serie temporale
        /// </summary>
        protected List<ChartTS> TSData { get; set; } = new List<ChartTS>();

        #endregion Protected Properties

        #region Private Methods

        /// <summary>
        /// Slice values follow ParetoData's order, so slice i matches label i from
        /// GetBarChartLabels. Fill and border use the same colour list, the fill at alpha 0.4 and
        /// the border opaque, each with ParetoData.Count entries.
        /// </summary>
        private PieChartDataset<double> GetBarChartDataset()
        {
            var pie = new PieChartDataset<double>
            {
                Label = "Numero Controlli",
                Data = ParetoData.Select(x => x.value).ToList(),
                BackgroundColor = backgroundColors(ParetoData.Count, 0.4f),
                BorderColor = backgroundColors(ParetoData.Count, 1.0f),
                HoverBorderWidth = 3
            };
            return pie;
        }

        /// <summary>
        /// The labels are in the same order as the pie dataset values, so each name sits on its own
        /// slice.
        /// </summary>
        private List<string> GetBarChartLabels()
        {
            var labels = ParetoData.Select(x => x.label).ToList();
            return labels;
        }

        /// <summary>
        /// The line has a single dataset of daily counts in TSData's date order, drawn with the one
        /// colour from getLineColors.
        /// </summary>
        private LineChartDataset<double> GetLineChartDataset()
        {
            var linea = new LineChartDataset<double>
            {
                Label = "Numero Azioni",
                Data = TSData.Select(x => x.Value).ToList(),
                BorderColor = getLineColors(1.0f),
                Fill = true,
                PointRadius = 2f,
                LineTension = 0,
                BorderDash = new List<int>() { }
            };
            return linea;
        }

        private List<string> GetLineChartLabels()
        {
            // The day-name abbreviation follows the current culture; for example, Monday 3 March
            // gives "Mon 03.03" under an English culture.
            var labels = TSData.Select(x => x.TLabel.ToString("ddd dd.MM")).ToList();
            return labels;
        }

        private void recalcData()
        {
            // With null, both lists keep their previous contents.
            if (RawData != null)
            {
                // creo la versione Pareto di dati e TimeSerie
                ParetoData = RawData.GroupBy(p => p.MatrOpr)
                            .Select(y => new ChartKV()
                            {
                                label = y.First().Cognome + " " + y.First().Nome,
                                value = y.Count()
                            })
                            .OrderByDescending(x => x.value)
                            .ToList();
                // Grouping by the date part drops the time of day. Rows at 3rd 08:00, 3rd 17:30
                // and 5th 09:00 give [3rd:2, 5th:1]. The 4th has no point, so the line joins the
                // 3rd directly to the 5th.
                TSData = RawData.GroupBy(x => x.DataOraRif.Date)
                            .Select(y => new ChartTS()
                            {
                                TLabel = y.First().DataOraRif.Date,
                                Value = y.Count()
                            }).OrderBy(x => x.TLabel)
                            .ToList();
            }
        }
        #endregion Private Methods

        #region Protected Methods

        /// <summary>
        /// Returns one colour string per record. The first third gets the first colour, the second
        /// third the second, and the rest the third. Integer division sets the split: 7 records
        /// give 2, 2 and 3, while 2 records give 0, 0 and 2, all in the third colour. Since
        /// ParetoData is sorted by descending count, the largest entries take the first colour.
        /// </summary>
        protected List<string> backgroundColors(int numRecords, float alpha)
        {
            List<string> retVal = new List<string>();

            for (int i = 0; i < (numRecords / 3); i++)
            {
                retVal.Add(ChartColor.FromRgba(54, 254, 86, alpha));
            }
            for (int i = 0; i < (numRecords / 3); i++)
            {
                retVal.Add(ChartColor.FromRgba(80, 254, 190, alpha));
            }
            // se sono meno di numRecords aggiungo
            while (retVal.Count() < numRecords)
            {
                retVal.Add(ChartColor.FromRgba(180, 180, 35, alpha));
            }
            return retVal;
        }

        /// <summary>
        /// The list holds a single entry because the line chart draws only one dataset.
        /// </summary>
        protected List<string> getLineColors(float alpha)
        {
            List<string> retVal = new List<string>();

            retVal.Add(ChartColor.FromRgba(54, 82, 254, alpha));

            return retVal;
        }

        /// <summary>
        /// Holds the Requested flag, which the RawData setter raises and OnAfterRenderAsync
        /// consumes, and runs the redraw work.
        /// </summary>
        private readonly ChartRedraws redraws = new ChartRedraws();

        /// <summary>
        /// Draws the data that RawData brought, after the render that put the charts on the page;
        /// they are there only when RawData has rows.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The charts exist in the render tree only when RawData has rows. With an empty list,
            // the flag stays raised until a render with rows happens.
            if (redraws.Requested && RawData?.Count > 0)
            {
                // The flag is lowered before awaiting, so a render that completes during the
                // redraw does not start a second one for the same data. New data set meanwhile
                // raises the flag again.
                redraws.Requested = false;
                await HandleRedraw();
            }
        }

        /// <summary>
        /// Esegue refresh dei grafici
        /// </summary>
        /// <returns></returns>
        protected Task HandleRedraw()
        {
            // The chart work is handed to redraws.Run, and the returned task is what
            // OnAfterRenderAsync awaits.
            return redraws.Run(async () =>
            {
                // PieVC starts as a new instance, and the reference capture in BuildRenderTree
                // replaces it with the rendered chart. Each chart is cleared before the add, so
                // the new labels and dataset replace those of the previous draw instead of joining
                // them.
                if (PieVC != null)
                {
                    // prima ripulisco...
                    await PieVC.Clear();

                    // poi aggiungo...
                    await PieVC.AddLabelsDatasetsAndUpdate(GetBarChartLabels(), GetBarChartDataset());
                }

                // This step repeats the clear-then-add for the daily series, after the pie has
                // finished updating.
                if (TimeSerieVC != null)
                {
                    // prima ripulisco...
                    await TimeSerieVC.Clear();

                    // poi aggiungo...
                    await TimeSerieVC.AddLabelsDatasetsAndUpdate(GetLineChartLabels(), GetLineChartDataset());
                }
            });
        }

        /// <summary>
        /// Layout del componente: elenco Pareto, grafico a torta e serie temporale
        /// </summary>
        /// <param name="builder"></param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            // Without rows, only the placeholder is rendered and neither chart component exists,
            // so no chart reference is captured on this render.
            if (RawData == null || RawData.Count == 0)
            {
                builder.AddMarkupContent(2, "<div class=\"col-12\"><div class=\"alert alert-secondary text-center h4\"><span class=\"oi oi-graph\"></span> No Chart Data</div></div>");
            }
            else
            {
                // elenco Pareto
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "col-2");
                builder.AddAttribute(5, "style", "max-height: 10em; overflow:hidden; overflow-y: auto;");
                builder.OpenElement(6, "ul");
                builder.AddAttribute(7, "class", "list-group list-group-sm small");
                // Sequence numbers 8 to 14 repeat on each iteration. The items carry no key, so
                // Blazor matches list entries by position when diffing.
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
                // The captured instance becomes PieVC, which HandleRedraw uses to clear and refill
                // the pie.
                builder.AddComponentReferenceCapture(24, value => PieVC = (PieChart<double>)value);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(25, "\r\n                ");

                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "col-10");
                builder.OpenComponent<LineChart<double>>(28);
                builder.AddAttribute(29, "OptionsObject", lineChartOptions);
                // The captured instance becomes TimeSerieVC, the target of the line chart redraw.
                builder.AddComponentReferenceCapture(30, value => TimeSerieVC = (LineChart<double>)value);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            // This closes the outer row div opened at the top, which both branches share.
            builder.CloseElement();
        }

        #endregion Protected Methods
    }
}
