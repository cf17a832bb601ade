#region Using Statements
using System;
#endregion

namespace WMClient
{
    /// <summary>
    /// Carries a search response string to handlers.
    /// </summary>
    public class SearchEventArgs : EventArgs
    {
        public string SearchStringRespond;
        public SearchEventArgs(string SearchString)
        {
            SearchStringRespond=SearchString;
        }
    }

    /// <summary>
    /// Handler of FormSearch.Postback: receives the search term.
    /// </summary>
    public delegate void SearchPostbackEvent(object sender, SearchEventArgs e);
}
