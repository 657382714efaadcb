/*
 * Builds the root render tree by hand: a Router over this assembly's routes whose Found branch
 * renders the matched page through RouteView with MainLayout as default layout, and whose NotFound
 * branch puts a fixed notice in the same layout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using MP.Stats.Shared;

namespace MP.Stats
{
    /// <summary>
    /// Root component: routes to the [Route] pages of this assembly inside MainLayout.
    /// </summary>
    public class App : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Router>(0);
            builder.AddAttribute(1, "AppAssembly", typeof(App).Assembly);
            // The router calls this fragment with the matched RouteData; the outer lambda takes
            // the route, the inner one the builder that renders it.
            builder.AddAttribute(2, "Found", (RenderFragment<RouteData>)(routeData => found =>
            {
                found.OpenComponent<RouteView>(0);
                found.AddAttribute(1, "RouteData", routeData);
                found.AddAttribute(2, "DefaultLayout", typeof(MainLayout));
                found.CloseComponent();
            }));
            builder.AddAttribute(3, "NotFound", (RenderFragment)(notFound =>
            {
                notFound.OpenComponent<LayoutView>(0);
                notFound.AddAttribute(1, "Layout", typeof(MainLayout));
                // AddMarkupContent inserts the string as raw HTML, not as encoded text.
                notFound.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "<p>Pagina non trovata.</p>")));
                notFound.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
