using System;
using System.Threading;
using System.Threading.Tasks;

namespace MP.Stats.Components
{
    /// <summary>
    /// The redraws of a chart panel: its RawData setter asks for one, and the panel draws in
    /// OnAfterRenderAsync, once the render that follows has put the charts on the page and
    /// captured them. The redraws take turns, so one cannot clear a chart between the other's
    /// Clear and Add.
    /// </summary>
    public sealed class ChartRedraws
    {
        private readonly SemaphoreSlim turn = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Set when new data waits to be drawn.
        /// </summary>
        public bool Requested { get; set; }

        public async Task Run(Func<Task> draw)
        {
            await turn.WaitAsync();
            try
            {
                await draw();
            }
            finally
            {
                turn.Release();
            }
        }
    }
}
