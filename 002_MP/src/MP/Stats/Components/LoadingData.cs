using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MP.Stats.Components
{
    /// <summary>
    /// Notice shown while a page waits for its records.
    /// </summary>
    public class LoadingData : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"alert alert-info text-center h4 my-2\"><span class=\"oi oi-loop-circular\"></span> Caricamento dati...</div>");
        }
    }
}
