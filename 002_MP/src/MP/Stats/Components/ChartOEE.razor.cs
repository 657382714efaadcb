/*
 * Shows OEE figures for a list of TurniOee rows as three views: a scrolling list of the average
 * OEE for each machine, a bar chart and a line chart. Assigning RawData regroups the rows into
 * ParetoData (average per IdxMacchina, highest first) and TSData (average per calendar day, oldest
 * first) and sets a redraw flag. BuildRenderTree then emits the two chart components and captures
 * references to them. OnAfterRenderAsync checks the flag and calls HandleRedraw, which clears each
 * chart and loads its labels and dataset. When RawData is null or empty, only a no-data notice is
 * rendered.
 */
using Blazorise.Charts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MP.Data.DatabaseModels;
using MP.Stats.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MP.Stats.Components
{
    public class ChartOEE : ComponentBase
    {
        #region Inject

        [Inject] protected MessageService MessageService { get; set; }
        [Inject] protected MpStatsService StatService { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Assigning a non-null list rebuilds ParetoData and TSData and then asks for a redraw of
        /// both charts.
        /// Assigning null keeps the previous aggregates, but the render shows the no-data notice.
        /// </summary>
        [Parameter]
        public List<TurniOee>? RawData
        {
            get => _rawData;
            set
            {
                // The value is stored before recalcData runs, because recalcData reads it back
                // through the RawData getter.
                _rawData = value;
                // Avviso di avvenuta lettura dati --> calcolo datasets e faccio redraw grafici
                if (value != null)
                {
                    recalcData();
                    // The charts are drawn after the render that follows (OnAfterRenderAsync).
                    redraws.Requested = true;
                }
            }
        }

        /// <summary>
        /// These start as plain instances so they are never null; each render replaces them with
        /// the live components through reference capture.
        /// </summary>
        protected BarChart<double> ParetoGuasti = new();
        protected LineChart<double> NumGuasti = new();
        /// <summary>
        /// It starts as an empty list, so until the parent supplies data the render shows the
        /// no-data notice.
        /// </summary>
        protected List<TurniOee> _rawData { get; set; } = new List<TurniOee>();
        protected SelectData _currFilter { get; set; } = new SelectData();

        /// <summary>
        /// Each entry holds one machine, with its IdxMacchina as label and its mean OEE as value.
        /// The list and the bar chart show the entries in this same order.
        /// </summary>
        protected List<ChartKV> ParetoData { get; set; } = new List<ChartKV>();
        protected List<ChartTS> TSData { get; set; } = new List<ChartTS>();

        #endregion

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per call site, as Blazor's diff expects. The notice
            // branch and the chart branch use different numbers, so switching between them is
            // diffed as a replacement.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            if (RawData == null || RawData.Count == 0)
            {
                builder.AddMarkupContent(2, "<div class=\"col-12\"><div class=\"alert alert-secondary text-center h4\"><span class=\"oi oi-graph\"></span> No Chart Data</div></div>");
            }
            else
            {
                // elenco OEE per macchina
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "col-2");
                builder.AddAttribute(5, "style", "max-height: 10em; overflow:hidden; overflow-y: auto;");
                builder.OpenElement(6, "ul");
                builder.AddAttribute(7, "class", "list-group list-group-sm small");
                // Numbers 8 to 14 repeat on every iteration, which Blazor permits inside a loop.
                // The items follow ParetoData, so the highest OEE is listed first.
                foreach (var item in ParetoData)
                {
                    builder.OpenElement(8, "li");
                    builder.AddAttribute(9, "class", "list-group-item p-1 d-flex justify-content-between align-items-center");
                    builder.AddContent(10, item.label);
                    builder.OpenElement(12, "span");
                    builder.AddAttribute(13, "class", "badge badge-primary badge-pill");
                    // The "P1" format multiplies by 100 and keeps one decimal, so an OEE of 0.8734
                    // shows as about 87.3 %. The exact spacing and symbol depend on the current
                    // culture.
                    builder.AddContent(14, item.value.ToString("P1"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // grafici
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "col-10");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "row");

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "col-6");
                builder.OpenComponent<BarChart<double>>(22);
                builder.AddAttribute(23, "OptionsObject", barChartOptions);
                // The capture runs on every render, so HandleRedraw always talks to the chart
                // component that is currently on the page.
                builder.AddComponentReferenceCapture(24, value => ParetoGuasti = (BarChart<double>)value);
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "col-6");
                builder.OpenComponent<LineChart<double>>(28);
                builder.AddAttribute(29, "OptionsObject", lineChartOptions);
                builder.AddComponentReferenceCapture(30, value => NumGuasti = (LineChart<double>)value);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        #endregion

        #region Private Methods


        private BarChartDataset<double> GetBarChartDataset()
        {
            // The colours are computed from the entry count and follow the descending order of the
            // values. The fill uses 0.4 alpha and the border is opaque.
            var barChartDataset = new BarChartDataset<double>
            {
                Label = $"Pareto OEE Macchine",
                Data = ParetoData.Select(x => x.value).ToList(),
                BackgroundColor = backgroundColors(ParetoData.Count, 0.4f),
                BorderColor = backgroundColors(ParetoData.Count, 1),
                HoverBorderWidth = 5
            };
            return barChartDataset;
        }
        private List<string> GetBarChartLabels()
        {
            // Labels are taken in the same order as the values in GetBarChartDataset, so the label
            // at index i names the bar at index i.
            var lista = ParetoData.Select(x => x.label).ToList();
            return lista;
        }


        private LineChartDataset<double> GetLineChartDataset()
        {
            var barChartDataset = new LineChartDataset<double>
            {
                Label = $"TRS/OEE Periodo",
                Data = TSData.Select(x => x.Value).ToList(),
                BorderColor = backgroundColors(1, 1),
                Fill = true,
                PointRadius = 2,
                LineTension = 0,
                BorderDash = new List<int>()
            };
            return barChartDataset;
        }

        private List<string> GetLineChartLabels()
        {
            // Each day is labelled with its culture-dependent short weekday name, then day and
            // month, for example a weekday abbreviation followed by "05.03".
            var lista = TSData.Select(x => x.TLabel.ToString("ddd dd.MM")).ToList();
            return lista;
        }


        private void recalcData()
        {
            if (RawData != null)
            {
                // The label taken from the first row equals the group key. Every group has at
                // least one row, so Average always has input. For example, two rows of one machine
                // with OEE 0.6 and 0.8 give 0.7.
                ParetoData = RawData
                    .GroupBy(x => x.IdxMacchina)
                    .Select(y => new ChartKV()
                    {
                        label = y.First().IdxMacchina,
                        value = y.Average(c => c.OEE)
                    })
                    .OrderByDescending(x => x.value)
                    .ToList();

                // Grouping on DataRif.Date drops the time of day, so every row of a date is
                // averaged together regardless of machine. Each row counts once in the mean,
                // whatever it covers.
                TSData = RawData
                    .GroupBy(x => x.DataRif.Date)
                    .Select(y => new ChartTS()
                    {
                        TLabel = y.First().DataRif.Date,
                        Value = y.Average(c => c.OEE)
                    })
                    .OrderBy(x => x.TLabel)
                    .ToList();

            }
        }

        /// <summary>
        /// Splits the count into thirds using integer division: the first third is green, the
        /// second yellow, and the remainder red. For 7 records that gives 2 green, 2 yellow and 3
        /// red. A count of 0 yields an empty list.
        /// </summary>
        protected List<string> backgroundColors(int numRecords, float alpha)
        {
            List<string> answ = new List<string>();


            for (int i = 0; i < numRecords / 3; i++)
            {
                answ.Add(ChartColor.FromRgba(54, 235, 82, alpha));
            }
            for (int i = 0; i < numRecords / 3; i++)
            {
                answ.Add(ChartColor.FromRgba(255, 206, 86, alpha));
            }
            while (answ.Count < numRecords)
            {
                answ.Add(ChartColor.FromRgba(255, 99, 132, alpha));
            }
            return answ;
        }

        /// <summary>
        /// This flag is shared between the RawData setter, which raises it, and OnAfterRenderAsync,
        /// which consumes it.
        /// </summary>
        private readonly ChartRedraws redraws = new ChartRedraws();

        /// <summary>
        /// Draws the data that RawData brought, after the render that put the charts on the page;
        /// they are there only when RawData has rows.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // If the new list is empty, no charts were rendered and the flag stays set. The draw
            // then waits for a later render that has rows.
            if (redraws.Requested && RawData?.Count > 0)
            {
                // The flag is cleared before the await, so an after-render pass that runs while
                // the draw is in progress does not start a second one.
                redraws.Requested = false;
                await HandleRedraw();
            }
        }

        protected Task HandleRedraw()
        {
            return redraws.Run(async () =>
            {
                // pareto guasti
                if (ParetoGuasti != null)
                {
                    // Clearing first makes the new labels and dataset replace the previous ones
                    // instead of adding to them.
                    await ParetoGuasti.Clear();
                    await ParetoGuasti.AddLabelsDatasetsAndUpdate(GetBarChartLabels(), GetBarChartDataset());
                }
                // num guasti
                if (NumGuasti != null)
                {
                    await NumGuasti.Clear();
                    await NumGuasti.AddLabelsDatasetsAndUpdate(GetLineChartLabels(), GetLineChartDataset());
                }
            });
        }
        #endregion

        #region graf setting

        /// <summary>
        /// Anonymous option objects are passed to the charts through OptionsObject. The bar chart
        /// hides its x axis, since machine names appear in the list beside it. Both charts start
        /// their y axis at 0 and keep a fixed 3.5 aspect ratio instead of resizing.
        /// </summary>
        protected object barChartOptions =
            new
            {
                Scales = new
                {
                    xAxes = new object[]
                    {
                        new
                        {
                            Display = false,
                        }
                    },
                    yAxes = new object[]
                    {
                        new
                        {
                            Display = true,
                            Ticks = new
                            {
                                Min = 0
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
                    Intersect = false
                },
                Responsive = false,
                AspectRatio = 3.5
            };

        /// <summary>
        /// These match the bar chart options except that the x axis is shown, so the day labels are
        /// visible under the line.
        /// </summary>
        protected object lineChartOptions =
            new
            {
                Scales = new
                {
                    xAxes = new object[]
                    {
                        new
                        {
                            Display = true,
                        }
                    },
                    yAxes = new object[]
                    {
                        new
                        {
                            Display = true,
                            Ticks = new
                            {
                                Min = 0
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
                    Intersect = false
                },
                Responsive = false,
                AspectRatio = 3.5
            };

        #endregion

    }
}
