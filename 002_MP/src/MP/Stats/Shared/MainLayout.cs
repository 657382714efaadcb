/*
 * Subscribes to MessageService's page-updated event on initialization and unsubscribes on
 * disposal; each event schedules a re-render, so the header shows the PageIcon and PageName just
 * stored. MessageService is registered as scoped, so the layout and the pages of one circuit share
 * the same instance.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using MP.Stats.Data;
using System;

namespace MP.Stats.Shared
{
    /// <summary>
    /// Navigation bar and a header with the current page's icon and name, redrawn whenever a page
    /// sets them on MessageService.
    /// </summary>
    public class MainLayout : LayoutComponentBase, IDisposable
    {
        [Inject]
        protected MessageService MessageService { get; set; } = null!;

        protected override void OnInitialized()
        {
            MessageService.EA_PageUpdated += OnPageUpdated;
        }

        public void Dispose()
        {
            // Without this removal the service would keep a reference to the disposed layout and
            // go on calling it.
            MessageService.EA_PageUpdated -= OnPageUpdated;
        }

        private void OnPageUpdated()
        {
            // InvokeAsync runs StateHasChanged on the renderer's sync context, which it needs when
            // the event is raised from another thread; the returned task is discarded, so an error
            // in it is not observed here.
            _ = InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "navbar navbar-expand-lg navbar-dark bg-dark");
            builder.AddMarkupContent(2, "<a class=\"navbar-brand\" href=\"\">MP STATS</a>");
            builder.OpenElement(3, "ul");
            builder.AddAttribute(4, "class", "navbar-nav");
            // Home matches with NavLinkMatch.All, because with Prefix the empty href would match,
            // and highlight, every page.
            AddNavLink(builder, "", "oi oi-home", "Home", NavLinkMatch.All);
            // Relative hrefs resolve against the document's base href; with Prefix, "oee" also
            // stays active on any path below it.
            AddNavLink(builder, "oee", "oi oi-monitor", "TRS/OEE %");
            AddNavLink(builder, "reportodl", "oi oi-book", "Report ODL");
            AddNavLink(builder, "diario", "oi oi-clipboard", "Diario Produzione");
            AddNavLink(builder, "userlog", "oi oi-document", "User ActionLog");
            AddNavLink(builder, "controlli", "oi oi-beaker", "Controlli");
            AddNavLink(builder, "scarti", "oi oi-warning", "Scarti");
            builder.CloseElement();
            builder.CloseElement();

            // Numbers from 20 keep this block above the nav's own, so the diff never mistakes one
            // for the other.
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "container-fluid");
            builder.OpenElement(22, "h4");
            builder.AddAttribute(23, "class", "page-header my-2");
            builder.OpenElement(24, "span");
            // Until a page sets them, PageIcon and PageName may be null; a null attribute is left
            // out and null content renders no text.
            builder.AddAttribute(25, "class", MessageService.PageIcon);
            builder.CloseElement();
            builder.AddContent(26, " ");
            builder.AddContent(27, MessageService.PageName);
            builder.CloseElement();
            // Body is the page that RouteView renders inside this layout, placed under the header.
            builder.AddContent(28, Body);
            builder.CloseElement();
        }

        /// <summary>
        /// Every item reuses the same sequence numbers, as the items of a loop do.
        /// </summary>
        private static void AddNavLink(RenderTreeBuilder builder, string href, string icon, string text, NavLinkMatch match = NavLinkMatch.Prefix)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "nav-item");
            builder.OpenComponent<NavLink>(2);
            builder.AddAttribute(3, "class", "nav-link");
            builder.AddAttribute(4, "href", href);
            builder.AddAttribute(5, "Match", match);
            // The fragment captures icon and text; its sequence numbers start again at 0 because
            // it builds its own frame list.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(0, "span");
                content.AddAttribute(1, "class", icon);
                content.CloseElement();
                content.AddContent(2, " " + text);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
