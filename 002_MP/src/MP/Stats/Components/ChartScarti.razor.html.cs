/*
 * Holds the injected services, chart option objects, chart references and data lists of the
 * ChartScarti component, and builds its markup. When RawData is null or empty it renders only a
 * "No Chart Data" alert; otherwise it renders a scrollable list of causes with their summed
 * quantities beside a bar chart and a line chart. The two chart components are captured into
 * ParetoGuasti and NumGuasti during this render, and OnAfterRenderAsync then fills them through
 * HandleRedraw. The charts therefore receive data only after a render has put them on the page.
 * ParetoData and TSData, read here, are recalculated whenever RawData is set to a non-null list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazorise;
using Blazorise.Charts;
using MP.Stats.Data;
using MP.Data.DatabaseModels;
using System.Collections.Generic;

namespace MP.Stats.Components
{
    public partial class ChartScarti : ComponentBase
    {
        /// <summary>
        /// riferimento servizio messaggi
        /// </summary>
        [Inject]
        protected MessageService MessageService { get; set; }

        /// <summary>
        /// Riferimento al servizio
        /// </summary>
        [Inject]
        protected MpStatsService StatService { get; set; }

        /// <summary>
        /// Passed to the bar chart as OptionsObject; legend and tooltips use the nearest item
        /// without needing to intersect it, and animation is off.
        /// </summary>
        protected object barChartOptions = new
        {
            Scales = new
            {
                YAxes = new object[]
                {
                    new
                    {
                        // The bar Y axis is not forced to start at zero, so it can fit the range
                        // of the Pareto totals.
                        BeginAtZero = false
                    }
                },
                XAxes = new object[]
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
            Legend = new
            {
                Mode = "nearest",
                Intersect = false
            },
            Tooltips = new
            {
                Mode = "nearest",
                Intersect = false
            },
            IsAnimationEnabled = false,
            BarThickness = 3.5
        };

        /// <summary>
        /// Same shape as the bar options; only the Y axis setting differs.
        /// </summary>
        protected object lineChartOptions = new
        {
            Scales = new
            {
                YAxes = new object[]
                {
                    new
                    {
                        // Daily scrap counts are drawn from a zero baseline.
                        BeginAtZero = true
                    }
                },
                XAxes = new object[]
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
            Legend = new
            {
                Mode = "nearest",
                Intersect = false
            },
            Tooltips = new
            {
                Mode = "nearest",
                Intersect = false
            },
            IsAnimationEnabled = false,
            BarThickness = 3.5
        };

        /// <summary>
        /// filtro correntemente in uso
        /// </summary>
        protected SelectData _currFilter { get; set; } = new SelectData();

        /// <summary>
        /// Replaced in BuildRenderTree by the rendered line chart through reference capture; the
        /// starting instance only keeps the field non-null before that.
        /// </summary>
        protected LineChart<double> NumGuasti = new LineChart<double>();

        /// <summary>
        /// Replaced in BuildRenderTree by the rendered bar chart through reference capture.
        /// </summary>
        protected BarChart<double> ParetoGuasti = new BarChart<double>();

        /// <summary>
        /// oggetto valori
        /// </summary>
        protected List<ResScarti> _rawData { get; set; } = new List<ResScarti>();

        /// <summary>
        /// pareto causali
        /// </summary>
        protected List<ChartKV> ParetoData { get; set; } = new List<ChartKV>();

        /// <summary>
        /// View dati trend temporale
        /// </summary>
        protected List<ChartTS> TSData { get; set; } = new List<ChartTS>();

        /// <summary>
        /// Sequence numbers are fixed per position and are not reused across branches, so the
        /// renderer can diff the no-data and chart branches between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {

            #region Wrapper

            // The outer row div is opened here in both branches and closed at the end of the
            // method.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "row");

            #endregion Wrapper

            // The charts exist only in the other branch, which matches the RawData?.Count > 0 test
            // in OnAfterRenderAsync, so a redraw is never run against charts that are not on the
            // page.
            if (RawData == null || RawData.Count == 0)
            {

                #region No Data

                __builder.AddMarkupContent(2, "<div class=\"col-12\"><div class=\"alert alert-secondary text-center h4\"><span class=\"oi oi-graph\"></span> No Chart Data</div></div>");

                #endregion No Data

            }
            else
            {

                #region Chart Data

                #region Breakdown

                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "col-2");
                // Height is capped at 10em with vertical scrolling, so a long list of causes does
                // not stretch the row.
                __builder.AddAttribute(5, "style", "max-height: 10em; overflow:hidden; overflow-y: auto;");
                __builder.OpenElement(6, "ul");
                __builder.AddAttribute(7, "class", "list-group list-group-sm small");

                // ParetoData is sorted by descending total, so the largest cause comes first; for
                // example totals A=5 and B=12 are listed as B 12, then A 5.
                foreach (ChartKV record in ParetoData)
                {

                    __builder.OpenElement(8, "li");
                    __builder.AddAttribute(9, "class", "list-group-item p-1 d-flex justify-content-between align-items-center");
                    // The label is the Descrizione of the first row in each Causale group.
                    __builder.AddContent(10, record.label);

                    __builder.AddMarkupContent(11, "\r\n                        ");

                    __builder.OpenElement(12, "span");
                    __builder.AddAttribute(13, "class", "badge badge-primary badge-pill");
                    // The summed Qta of all rows with this cause.
                    __builder.AddContent(14, record.value);
                    __builder.CloseElement();

                    __builder.CloseElement();

                }

                __builder.CloseElement();
                __builder.CloseElement();


                #endregion Breakdown

                __builder.AddMarkupContent(15, "\r\n        ");

                #region ChartPlot

                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", "col-10");

                #region PlotRiga

                __builder.OpenElement(18, "div");
                __builder.AddAttribute(19, "class", "row");

                #region ParetoGuasti

                __builder.OpenElement(20, "div");
                __builder.AddAttribute(21, "class", "col-6");
                __builder.OpenComponent<Blazorise.Charts.BarChart<double>>(22);
                __builder.AddAttribute(23, "OptionsObject", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(barChartOptions));
                // After this render the field points to the live bar chart, which HandleRedraw
                // clears and refills.
                __builder.AddComponentReferenceCapture(24, (__value) => { ParetoGuasti = (Blazorise.Charts.BarChart<double>)__value; });
                __builder.CloseComponent();
                __builder.CloseElement();

                #endregion ParetoGuasti

                __builder.AddMarkupContent(25, "\r\n                ");

                #region NumGuasti

                __builder.OpenElement(26, "div");
                __builder.AddAttribute(27, "class", "col-6");
                __builder.OpenComponent<Blazorise.Charts.LineChart<double>>(28);
                __builder.AddAttribute(29, "OptionsObject", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(lineChartOptions));
                // After this render the field points to the live line chart, which HandleRedraw
                // clears and refills with the daily totals.
                __builder.AddComponentReferenceCapture(30, (__value) => { NumGuasti = (Blazorise.Charts.LineChart<double>)__value; });
                __builder.CloseComponent();
                __builder.CloseElement();

                #endregion NumGuasti

                // Closes the inner row div that holds the two charts.
                __builder.CloseElement();

                #endregion PlotRiga

                __builder.CloseElement();

                #endregion ChartPlot

                #endregion Chart Data

            }

            #region CloseWrapper

            // Closes the outer row div in both branches.
            __builder.CloseElement();

            #endregion CloseWrapper

        }
    }
}
