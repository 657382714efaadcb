/*
 * Shared state for pages and layout: the current page name and icon, the search text, whether the
 * search box is shown, and several SelectData filters. Pages write these properties, and
 * subscribers learn of changes through the parameterless Action events. The setters of
 * DetailFilter, PageIcon, PageName, SearchVal and ShowSearch raise their event only when the new
 * value differs from the stored one. Assigning the same value again is therefore silent. The KRE,
 * OEE, DDB and ODL filters are plain auto-properties that raise no event.
 */
using System;

namespace MP.Stats.Data
{
    public class MessageService
    {
        private SelectData _detailFilter = SelectData.Init();
        private string _pageIcon;
        private string _pageName;
        private string _searchVal;
        private bool showSearch;

        public SelectData DetailFilter
        {
            get => _detailFilter;
            set
            {
                // The comparison uses SelectData's != operator, so whether a changed filter object
                // counts as new depends on that type's equality.
                if (_detailFilter != value)
                {
                    _detailFilter = value;
                    EA_FilterUpdated?.Invoke();
                }
            }
        }

        public SelectData KRE_Filter { get; set; } = SelectData.Init();


        public SelectData OEE_Filter { get; set; } = SelectData.Init();

        /// <summary>
        /// Unlike the other filters, this one is built with explicit arguments to SelectData.Init.
        /// </summary>
        public SelectData DDB_Filter { get; set; } = SelectData.Init(5, DateRanges.anno);
        

        public string PageIcon
        {
            get => _pageIcon;
            set
            {
                if (_pageIcon != value)
                {
                    _pageIcon = value;
                    ReportPageUpd();
                }
            }
        }

        public string PageName
        {
            get => _pageName;
            set
            {
                if (_pageName != value)
                {
                    _pageName = value;
                    ReportPageUpd();
                }
            }
        }

        public string SearchVal
        {
            get => _searchVal;
            set
            {
                if (_searchVal != value)
                {
                    _searchVal = value;
                    EA_SearchUpdated?.Invoke();
                }
            }
        }

        /// <summary>
        /// A change raises exactly one of two events: EA_ShowSearch when the value turns true, and
        /// EA_HideSearch when it turns false.
        /// </summary>
        public bool ShowSearch
        {
            get => showSearch;
            set
            {
                if (showSearch != value)
                {
                    showSearch = value;
                    if (showSearch)
                    {
                        EA_ShowSearch?.Invoke();
                    }
                    else
                    {
                        EA_HideSearch?.Invoke();
                    }
                }
            }
        }
        public SelectData ODL_Filter { get; set; } = SelectData.Init();

        public event Action EA_FilterUpdated;

        public event Action EA_HideSearch;

        public event Action EA_PageUpdated;

        public event Action EA_SearchUpdated;

        public event Action EA_ShowSearch;

        private void ReportPageUpd()
        {
            EA_PageUpdated?.Invoke();
        }

        /// <summary>
        /// Raises EA_SearchUpdated without touching SearchVal, so subscribers read whatever value
        /// is already stored.
        /// </summary>
        private void ReportSearch()
        {
            EA_SearchUpdated?.Invoke();
        }
    }
}
