using System;
using System.Threading;
using System.Threading.Tasks;

namespace MP.Stats.Components
{
    /// <summary>
    /// The redraws of a chart panel: the one that its RawData setter starts on the thread pool can
    /// run before the charts are rendered and captured, and then draws on the placeholders or on
    /// the instances of an earlier render, so the panel redraws again after a render that brought
    /// new instances. The redraws take turns, so one cannot clear a chart between the other's
    /// Clear and Add.
    /// </summary>
    public sealed class ChartRedraws
    {
        private readonly SemaphoreSlim turn = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The chart instance that the last redraw met.
        /// </summary>
        private object drawnChart;

        public bool IsNew(object chart)
        {
            return drawnChart != chart;
        }

        public async Task Run(object chart, Func<Task> draw)
        {
            await turn.WaitAsync();
            try
            {
                drawnChart = chart;
                await draw();
            }
            finally
            {
                turn.Release();
            }
        }
    }
}
