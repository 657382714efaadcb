// Stand-in for Blazorise.Charts (no package registry serves it here): the charts and datasets
// that MP.Stats uses, drawn with Chart.js 2 by wwwroot/charts.js.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Blazorise.Charts
{
    public static class ChartColor
    {
        public static string FromRgba(byte red, byte green, byte blue, float alpha)
        {
            return string.Format(CultureInfo.InvariantCulture, "rgba({0},{1},{2},{3})", red, green, blue, alpha);
        }
    }

    public class ChartDataset<TItem>
    {
        public string Label { get; set; }
        public List<TItem> Data { get; set; }
        public List<string> BackgroundColor { get; set; }
        public List<string> BorderColor { get; set; }
    }

    public class BarChartDataset<TItem> : ChartDataset<TItem>
    {
        public int? HoverBorderWidth { get; set; }
    }

    public class PieChartDataset<TItem> : ChartDataset<TItem>
    {
        public int? HoverBorderWidth { get; set; }
    }

    public class LineChartDataset<TItem> : ChartDataset<TItem>
    {
        public bool? Fill { get; set; }
        public float? PointRadius { get; set; }
        public float? LineTension { get; set; }
        public bool? SteppedLine { get; set; }
        public List<int> BorderDash { get; set; }
    }

    /// <summary>
    /// Keeps its labels and datasets. An instance that is not on a page (no IJSRuntime) only keeps
    /// them; a rendered one draws what it holds at its first render and after every update.
    /// </summary>
    public abstract class ChartBase<TItem, TDataset> : ComponentBase where TDataset : ChartDataset<TItem>
    {
        private ElementReference canvas;
        private bool rendered;

        [Inject] private IJSRuntime JSRuntime { get; set; }

        [Parameter] public object OptionsObject { get; set; }

        private readonly List<string> labels = new List<string>();
        private readonly List<TDataset> datasets = new List<TDataset>();

        protected abstract string ChartType { get; }

        public Task Clear()
        {
            lock (datasets)
            {
                labels.Clear();
                datasets.Clear();
            }
            return Task.CompletedTask;
        }

        public Task AddLabelsDatasetsAndUpdate(IReadOnlyCollection<string> newLabels, params TDataset[] newDatasets)
        {
            lock (datasets)
            {
                labels.AddRange(newLabels);
                datasets.AddRange(newDatasets);
            }
            return Update();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "canvas");
            builder.AddElementReferenceCapture(1, value => canvas = value);
            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                rendered = true;
                await Update();
            }
        }

        private async Task Update()
        {
            if (JSRuntime == null || !rendered)
            {
                return;
            }
            string[] drawLabels;
            TDataset[] drawDatasets;
            lock (datasets)
            {
                drawLabels = labels.ToArray();
                drawDatasets = datasets.ToArray();
            }
            await JSRuntime.InvokeVoidAsync("blazoriseCharts.draw", canvas, ChartType, drawLabels, drawDatasets, OptionsObject);
        }
    }

    public class BarChart<TItem> : ChartBase<TItem, BarChartDataset<TItem>>
    {
        protected override string ChartType => "bar";
    }

    public class HorizontalBarChart<TItem> : ChartBase<TItem, BarChartDataset<TItem>>
    {
        protected override string ChartType => "horizontalBar";
    }

    public class LineChart<TItem> : ChartBase<TItem, LineChartDataset<TItem>>
    {
        protected override string ChartType => "line";
    }

    public class PieChart<TItem> : ChartBase<TItem, PieChartDataset<TItem>>
    {
        protected override string ChartType => "pie";
    }
}
