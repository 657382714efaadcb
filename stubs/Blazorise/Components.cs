// Stand-in for the Blazorise component library (no package registry serves it here): only the
// components and members that MP.Stats uses, rendering plain Bootstrap 4 markup.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise
{
    public enum HeadingSize
    {
        Is1 = 1,
        Is2,
        Is3,
        Is4,
        Is5,
        Is6
    }

    public class Heading : ComponentBase
    {
        [Parameter] public HeadingSize Size { get; set; } = HeadingSize.Is1;
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, $"h{(int)Size}");
            builder.AddContent(1, ChildContent);
            builder.CloseElement();
        }
    }

    public class Button : ComponentBase
    {
        /// <summary>
        /// Class replaces the whole class list, so a caller that sets Class loses btn unless it
        /// names it; Blazorise's Button always adds its own btn class and appends Class.
        /// </summary>
        [Parameter] public string Class { get; set; } = "btn";
        [Parameter] public EventCallback Clicked { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", Class);
            builder.AddAttribute(3, "onclick", Clicked);
            builder.AddContent(4, ChildContent);
            builder.CloseElement();
        }
    }

    public class Pagination : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "pagination pagination-sm mb-0");
            builder.AddContent(2, ChildContent);
            builder.CloseElement();
        }
    }

    public class PaginationItem : ComponentBase
    {
        [Parameter] public bool Active { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", Active ? "page-item active" : "page-item");
            builder.AddContent(2, ChildContent);
            builder.CloseElement();
        }
    }

    public class PaginationLink : ComponentBase
    {
        [Parameter] public string Page { get; set; }
        [Parameter] public EventCallback<string> Clicked { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", "page-link");
            builder.AddAttribute(2, "href", "#");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create(this, () => Clicked.InvokeAsync(Page)));
            builder.AddEventPreventDefaultAttribute(4, "onclick", true);
            builder.AddContent(5, ChildContent);
            builder.CloseElement();
        }
    }

    public class Progress : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "progress");
            builder.AddContent(2, ChildContent);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// This stub has no ChildContent parameter, so content placed inside a ProgressBar is an
    /// unknown parameter and Blazor throws; Blazorise's ProgressBar renders its child content
    /// inside the bar.
    /// </summary>
    public class ProgressBar : ComponentBase
    {
        [Parameter] public int? Value { get; set; }
        [Parameter] public bool Striped { get; set; }
        [Parameter] public bool Animated { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "progress-bar" + (Striped ? " progress-bar-striped" : "") + (Animated ? " progress-bar-animated" : ""));
            builder.AddAttribute(2, "role", "progressbar");
            builder.AddAttribute(3, "style", $"width: {Value ?? 0}%");
            builder.AddAttribute(4, "aria-valuenow", Value ?? 0);
            builder.CloseElement();
        }
    }
}
