using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MP.Stats.Components
{
    /// <summary>
    /// Large shortcut button of the home page: a link to NavLink with an icon and a text.
    /// </summary>
    public class HomeButton : ComponentBase
    {
        [Parameter]
        public string NavLink { get; set; }

        [Parameter]
        public string Icon { get; set; }

        [Parameter]
        public string Descript { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", "btn btn-lg btn-outline-primary m-2");
            builder.AddAttribute(2, "href", NavLink);
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", Icon);
            builder.CloseElement();
            builder.AddContent(5, " ");
            builder.AddContent(6, Descript);
            builder.CloseElement();
        }
    }
}
