/*
 * Renders a paging bar for a record list: a Blazorise pagination with first, previous-block,
 * numbered, next-block and last links, a record count, a page-size select and, while loading, a
 * striped progress bar. The parent passes currPage, PageSize, totalCount and showLoading as
 * parameters. Link clicks and select changes go through the same property setters, which store a
 * value only if it differs and then invoke numPageChanged or numRecordChanged so the parent can
 * reload. The page window, block jumps and last page are recomputed on each render.
 */
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MP.Stats.Services;
using System;
using System.Threading.Tasks;

namespace MP.Stats.Components
{
    public class DataPager : ComponentBase
    {
        /// <summary>
        /// Backing stores for currPage and PageSize; until the parent supplies values, the bar
        /// shows page 1 with 10 rows.
        /// </summary>
        protected int _numPage { get; set; } = 1;
        protected int _numRecord { get; set; } = 10;
        protected bool _showLoading = false;

        public DataPager()
        { }

        private int endPage
        {
            get
            {
                // Ends the window one block past the start of currPage's block, capped at
                // LastPage: with numPages 10, page 7 gives 0*10+10 = 10 and page 15 gives 10+10 =
                // 20.
                int num = (currPage / numPages) * numPages + numPages;
                num = num < LastPage ? num : LastPage;
                return num;
            }
        }

        /// <summary>
        /// Page count rounded up and never below 1: 95 records at 10 per page give ceil(9.5) = 10,
        /// and 0 records still give 1.
        /// </summary>
        private int LastPage =>
            Math.Max((int)Math.Ceiling(totalCount / (double)PageSize), 1);

        private int nextBlock
        {
            get
            {
                // Forward block jump, stopping at LastPage: page 7 of 12 jumps to 12.
                int num = currPage + numPages;
                num = num < LastPage ? num : LastPage;
                return num;
            }
        }

        private int numPages { get; set; } = 10;
        private int prevBlock
        {
            get
            {
                // Backward block jump, floored at 1 so it never points before the first page.
                int num = currPage - numPages;
                num = num > 0 ? num : 1;
                return num;
            }
        }

        private int startPage
        {
            get
            {
                // Integer division rounds currPage down to a multiple of numPages; a zero result
                // (pages 1 to 9) becomes 1, so page 15 starts at 10.
                int num = (currPage / numPages) * numPages;
                num = num > 0 ? num : 1;
                return num;
            }
        }

        [Inject]
        private BlazorTimer Timer { get; set; }

        protected int percLoading { get; set; }

        [Parameter]
        public int currPage
        {
            get => _numPage;
            set
            {
                // Only a real change is stored and reported, so re-setting the same page fires
                // nothing; a new value set by the parent is reported back too.
                if (!_numPage.Equals(value))
                {
                    _numPage = value;
                    reportChangePage();
                }
            }
        }

        [Parameter]
        public EventCallback<int> numPageChanged { get; set; }

        [Parameter]
        public EventCallback<int> numRecordChanged { get; set; }

        [Parameter]
        public int PageSize
        {
            get => _numRecord;
            set
            {
                if (!_numRecord.Equals(value))
                {
                    _numRecord = value;
                    reportChange();
                }
            }
        }

        /// <summary>
        /// viewing data, if true than show progress bar instead of component
        /// </summary>
        [Parameter]
        public bool showLoading
        {
            get => _showLoading;
            set
            {
                // Loading picks a random fill from 30 to 89, since Next excludes the upper bound;
                // not loading resets it to 5.
                if (value)
                {
                    Random rnd = new Random();
                    percLoading = rnd.Next(30, 90);
                }
                else
                    percLoading = 5;
                _showLoading = value;
            }
        }

        /// <summary>
        /// total number of records
        /// </summary>
        [Parameter]
        public int totalCount { get; set; }

        // metodi
        private void reportChange()
        {
            numRecordChanged.InvokeAsync(PageSize);
        }

        private void reportChangePage()
        {
            numPageChanged.InvokeAsync(currPage);
        }

        protected void HandlePaginationItemClick(string page)
        {
            // Every page string comes from an int's ToString in BuildPagination, so the parse
            // succeeds; assigning through currPage runs the change check and notifies the parent.
            currPage = int.Parse(page);
        }

        // override
        protected override async Task OnInitializedAsync()
        {
            // Clearing the loading state at start-up also sets percLoading to 5 through the
            // setter.
            await Task.Run(() => showLoading = false);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-6 col-lg-10 text-left");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-9 small");
            // Pagination and, further down, the page-size select are left out when there are no
            // records.
            if (totalCount > 0)
            {
                builder.OpenComponent<Pagination>(8);
                builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildPagination);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "col-3");
            // While loading, the count is hidden and the progress bar in the next row shows
            // instead.
            if (!showLoading)
            {
                builder.OpenElement(12, "span");
                builder.AddContent(13, totalCount);
                builder.AddContent(14, " records");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "row");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "col-12 small");
            if (showLoading)
            {
                builder.OpenComponent<Progress>(19);
                builder.AddAttribute(20, "ChildContent", (RenderFragment)BuildProgressBar);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "col-6 col-lg-2 text-right");
            if (totalCount > 0)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "input-group input-group-sm");
                builder.AddMarkupContent(25, "row/pag:&nbsp;");
                builder.OpenElement(26, "select");
                builder.AddAttribute(27, "class", "form-control form-control-sm");
                // Manual two-way binding: value shows PageSize, the binder converts the chosen
                // option to int and assigns PageSize, which fires numRecordChanged, and
                // SetUpdatesAttributeName lets the renderer know the browser changes value itself.
                builder.AddAttribute(28, "value", BindConverter.FormatValue(PageSize));
                builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => PageSize = value, PageSize));
                builder.SetUpdatesAttributeName("value");
                // The loop reuses sequence numbers 30 to 32 for each option, which Blazor accepts
                // inside a loop.
                foreach (string size in new[] { "5", "10", "25", "50", "100" })
                {
                    builder.OpenElement(30, "option");
                    builder.AddAttribute(31, "value", size);
                    builder.AddContent(32, size);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildPagination(RenderTreeBuilder builder)
        {
            AddPageItem(builder, "1",
                icon => icon.AddMarkupContent(0, "<i class=\"fas fa-angle-double-left\"></i>"));
            AddPageItem(builder, prevBlock.ToString(),
                icon => icon.AddMarkupContent(0, "<span aria-hidden=\"true\"><i class=\"fas fa-angle-left\"></i></span>"));
            for (int page = startPage; page <= endPage; page++)
            {
                // Each lambda needs its own copy; capturing the shared for variable would label
                // every item endPage+1 when the fragments run later.
                int pageNum = page;
                AddPageItem(builder, pageNum.ToString(),
                    text => text.AddContent(0, pageNum), currPage.Equals(pageNum));
            }
            AddPageItem(builder, nextBlock.ToString(),
                icon => icon.AddMarkupContent(0, "<i class=\"fas fa-angle-right\"></i>"));
            AddPageItem(builder, LastPage.ToString(),
                icon => icon.AddMarkupContent(0, "<i class=\"fas fa-angle-double-right\"></i>"));
        }

        /// <summary>
        /// The link carries the target page as text and routes Clicked to
        /// HandlePaginationItemClick; content supplies the number or icon shown.
        /// </summary>
        private void AddPageItem(RenderTreeBuilder builder, string page, RenderFragment content, bool active = false)
        {
            builder.OpenComponent<PaginationItem>(0);
            builder.AddAttribute(1, "Active", active);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(link =>
            {
                link.OpenComponent<PaginationLink>(0);
                link.AddAttribute(1, "Clicked", EventCallback.Factory.Create<string>(this, HandlePaginationItemClick));
                link.AddAttribute(2, "Page", page);
                link.AddAttribute(3, "ChildContent", content);
                link.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildProgressBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ProgressBar>(0);
            // The fill stays fixed until showLoading is set again.
            builder.AddAttribute(1, "Value", (int?)percLoading);
            builder.AddAttribute(2, "Striped", true);
            builder.AddAttribute(3, "Animated", true);
            builder.CloseComponent();
        }
    }
}
