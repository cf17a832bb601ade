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
}
