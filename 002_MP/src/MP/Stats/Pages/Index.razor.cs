/*
 * Two routed Blazor components, each building its render tree by hand. Index, at "/", writes the
 * page name and icon into the shared MessageService and hides the search box. It then renders a
 * banner and six HomeButton shortcuts. Test, at "/test", renders a heading, a Redraw button and
 * four Blazorise charts, and captures a reference to each chart. After the first render, and on
 * every Redraw click, it fills each chart with six random values under six fixed labels and
 * colours.
 */
using Blazorise;
using Blazorise.Charts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using MP.Stats.Components;
using MP.Stats.Data;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MP.Stats.Pages
{
    [Route("/")]
    public class Index : ComponentBase
    {
        #region Public Methods

        /// <summary>
        /// Injected properties are set before this runs, so MessageService is available. Setting
        /// ShowSearch to false fires EA_HideSearch only if it was true. PageName and PageIcon each
        /// fire EA_PageUpdated only when their value changes, so entering the page can raise that
        /// event zero, one or two times.
        /// </summary>
        protected override Task OnInitializedAsync()
        {
            MessageService.ShowSearch = false;
            MessageService.PageName = "Home";
            MessageService.PageIcon = "oi oi-home";

            return base.OnInitializedAsync();
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames across renders.
        /// Each AddHomeButton call uses four numbers, from sequence to sequence+3. That is why the
        /// buttons start at 7, 12, 17 and so on: the button at 7 uses 7–10, its separator takes 11,
        /// and the next button starts at 12.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"jumbotron\"><div class=\"row\"><div class=\"col-12 col-lg-4\"><h1>MP STATS</h1>\r\n            <div>\r\n                Modulo Statistiche per MoonPro\r\n            </div></div>\r\n        <div class=\"col-12 col-lg-8 text-right\"><div class=\"text-light display-4\"><span class=\"oi oi-book\" aria-hidden=\"true\"></span> | <span class=\"oi oi-document\" aria-hidden=\"true\"></span> | <span class=\"oi oi-beaker\" aria-hidden=\"true\"></span> | <span class=\"oi oi-warning\" aria-hidden=\"true\"></span></div></div></div></div>\r\n");

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "shortcuts mt-2");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col-12");

            AddHomeButton(builder, 7, "oee", "oi oi-monitor", "TRS/OEE %");
            builder.AddMarkupContent(11, "\r\n            ");
            AddHomeButton(builder, 12, "reportodl", "oi oi-book", "Report ODL");
            builder.AddMarkupContent(16, "\r\n            ");
            AddHomeButton(builder, 17, "diario", "oi oi-clipboard", "Diario Produzione");
            builder.AddMarkupContent(21, "\r\n            ");
            AddHomeButton(builder, 22, "userlog", "oi oi-document", "User ActionLog");
            builder.AddMarkupContent(26, "\r\n            ");
            AddHomeButton(builder, 27, "controlli", "oi oi-beaker", "Controlli");
            builder.AddMarkupContent(31, "\r\n            ");
            AddHomeButton(builder, 32, "scarti", "oi oi-warning", "Scarti");

            // These three closes pair, innermost first, with the divs opened for "col-12", "row"
            // and "shortcuts mt-2". Removing one would leave the tree unbalanced.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Emits one HomeButton component and passes NavLink, Icon and Descript as its parameters.
        /// The caller must leave sequence through sequence+3 free for this call.
        /// </summary>
        private static void AddHomeButton(RenderTreeBuilder builder, int sequence, string navLink, string icon, string descript)
        {
            builder.OpenComponent<HomeButton>(sequence);
            builder.AddAttribute(sequence + 1, "NavLink", navLink);
            builder.AddAttribute(sequence + 2, "Icon", icon);
            builder.AddAttribute(sequence + 3, "Descript", descript);
            builder.CloseComponent();
        }

        #endregion Private Methods

        #region Services

        /// <summary>
        /// Filled by dependency injection, so MessageService must be registered in the service
        /// container or the page fails to build.
        /// </summary>
        [Inject]
        private MessageService MessageService { get; set; }

        #endregion
    }

    //------------------------
    // TEST PAGE
    //------------------------
    [Route("/test")]
    public class Test : ComponentBase
    {
        #region Protected Methods

        /// <summary>
        /// The four charts receive the same options object. Their reference captures assign the
        /// chart fields only once the components exist, which is why drawing waits for
        /// OnAfterRenderAsync.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Heading>(0);
            builder.AddAttribute(1, "Size", HeadingSize.Is1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(3, "Test")));
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\r\n\r\n");

            builder.OpenComponent<Button>(5);
            builder.AddAttribute(6, "class", "btn btn-info btn-sm");
            // Because the callback is created with this component as receiver, the page re-renders
            // after HandleRedraw completes.
            builder.AddAttribute(7, "Clicked", EventCallback.Factory.Create(this, HandleRedraw));
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, "Redraw")));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\r\n\r\n");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "row");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col-3");
            builder.OpenComponent<LineChart<double>>(15);
            builder.AddAttribute(16, "OptionsObject", horizontalLineChartOptions);
            builder.AddComponentReferenceCapture(17, chart => lineChart = (LineChart<double>)chart);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n    ");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "col-3");
            builder.OpenComponent<PieChart<double>>(21);
            builder.AddAttribute(22, "OptionsObject", horizontalLineChartOptions);
            builder.AddComponentReferenceCapture(23, chart => pieChart = (PieChart<double>)chart);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n    ");

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "col-3");
            builder.OpenComponent<HorizontalBarChart<double>>(27);
            builder.AddAttribute(28, "OptionsObject", horizontalLineChartOptions);
            builder.AddComponentReferenceCapture(29, chart => barChartHoriz = (HorizontalBarChart<double>)chart);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n    ");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "col-3");
            builder.OpenComponent<BarChart<double>>(33);
            builder.AddAttribute(34, "OptionsObject", horizontalLineChartOptions);
            builder.AddComponentReferenceCapture(35, chart => barChart = (BarChart<double>)chart);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The chart fields are null until the first render has captured them, so data is loaded
        /// only then. Later renders keep whatever data the charts already hold until Redraw is
        /// clicked.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await HandleRedraw();
            }
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Handles each chart in turn: it clears the old data, then adds the shared labels with a
        /// new dataset and updates the chart. Each step is awaited before the next chart starts. If
        /// this ran before the first render, the null chart fields would throw.
        /// </summary>
        private async Task HandleRedraw()
        {
            await pieChart.Clear();
            await pieChart.AddLabelsDatasetsAndUpdate(Labels, GetPieChartDataset());

            await lineChart.Clear();
            await lineChart.AddLabelsDatasetsAndUpdate(Labels, GetLineChartDataset());

            await barChart.Clear();
            await barChart.AddLabelsDatasetsAndUpdate(Labels, GetBarChartDataset());

            await barChartHoriz.Clear();
            await barChartHoriz.AddLabelsDatasetsAndUpdate(Labels, GetHorizBarChartDataset());
        }

        /// <summary>
        /// Every dataset builder calls RandomizeData itself, so the four charts show different
        /// values. All four share the same colour lists.
        /// </summary>
        private PieChartDataset<double> GetPieChartDataset()
        {
            var pieDataset = new PieChartDataset<double>
            {
                Label = "# of randoms",
                Data = RandomizeData(),
                BackgroundColor = backgroundColors,
                BorderColor = borderColors,
            };

            return pieDataset;
        }

        private LineChartDataset<double> GetLineChartDataset()
        {
            // Fill is on and points are drawn with radius 2. BorderDash is set to an empty list.
            var lineDataset = new LineChartDataset<double>
            {
                Label = "# of randoms",
                Data = RandomizeData(),
                BackgroundColor = backgroundColors,
                BorderColor = borderColors,
                Fill = true,
                PointRadius = 2,
                BorderDash = new List<int>()
            };

            return lineDataset;
        }

        private BarChartDataset<double> GetBarChartDataset()
        {
            var barDataset = new BarChartDataset<double>
            {
                Label = "# of randoms",
                Data = RandomizeData(),
                BackgroundColor = backgroundColors,
                BorderColor = borderColors,
                HoverBorderWidth = 5
            };

            return barDataset;
        }

        /// <summary>
        /// Built the same way as the vertical bar dataset; only the chart it is given to differs.
        /// </summary>
        private BarChartDataset<double> GetHorizBarChartDataset()
        {
            var barDataset = new BarChartDataset<double>
            {
                Label = "# of randoms",
                Data = RandomizeData(),
                BackgroundColor = backgroundColors,
                BorderColor = borderColors,
                HoverBorderWidth = 5
            };

            return barDataset;
        }

        /// <summary>
        /// Returns six values, one per label. rnd.Next(3, 30) yields a whole number from 3 to 29,
        /// and NextDouble yields a number in [0, 1). Each product therefore falls in [0, 29); for
        /// example, 10 × 0.5 gives 5.0. A new Random is created on every call.
        /// </summary>
        private List<double> RandomizeData()
        {
            var rnd = new Random();
            return new List<double> { rnd.Next(3, 30) * rnd.NextDouble(), rnd.Next(3, 30) * rnd.NextDouble(), rnd.Next(3, 30) * rnd.NextDouble(), rnd.Next(3, 30) * rnd.NextDouble(), rnd.Next(3, 30) * rnd.NextDouble(), rnd.Next(3, 30) * rnd.NextDouble() };
        }

        /// <summary>
        /// An anonymous object whose property names are passed as given. It is shared by the line,
        /// pie and both bar charts.
        /// </summary>
        object horizontalLineChartOptions = new
        {
            HitMode = new { Mode = "nearest", Intersect = false },
            Hover = new { Mode = "nearest", Intersect = false },
            Legend = new { Position = "top", Reverse = true },
            LineTension = 2.5
        };
        /// <summary>
        /// Set by the reference capture in BuildRenderTree, and null until the first render.
        /// </summary>
        private PieChart<double> pieChart;

        private LineChart<double> lineChart;

        private HorizontalBarChart<double> barChartHoriz;
        private BarChart<double> barChart;

        /// <summary>
        /// Holds six entries, matching the six data values and the six colours, so index i refers
        /// to the same slice or bar in every list.
        /// </summary>
        private string[] Labels = { "Red", "Blue", "Yellow", "Green", "Purple", "Orange" };
        /// <summary>
        /// Each fill colour uses the same RGB as the border colour at the same index. Fills have
        /// alpha 0.2 and borders alpha 1.
        /// </summary>
        private List<string> backgroundColors = new List<string>
                                    {
                                        ChartColor.FromRgba(255,99,132,0.2f),
                                        ChartColor.FromRgba(54, 162, 235, 0.2f),
                                        ChartColor.FromRgba(255, 206, 86, 0.2f),
                                        ChartColor.FromRgba(75, 192, 192, 0.2f),
                                        ChartColor.FromRgba(153, 102, 255, 0.2f),
                                        ChartColor.FromRgba(255, 159, 64, 0.2f)
                                    };
        private List<string> borderColors = new List<string>
                                    {
                                        ChartColor.FromRgba(255,99,132,1f),
                                        ChartColor.FromRgba(54, 162, 235, 1f),
                                        ChartColor.FromRgba(255, 206, 86, 1f),
                                        ChartColor.FromRgba(75, 192, 192, 1f),
                                        ChartColor.FromRgba(153, 102, 255, 1f),
                                        ChartColor.FromRgba(255, 159, 64, 1f)
                                    };

        #endregion Private Methods
    }
}
