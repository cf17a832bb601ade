/*
 * Event data that holds one response string, stored unchanged by the constructor in a public
 * field.
 */
#region Using Statements
using System;
#endregion

namespace WMClient
{
    public class LoadCompleteEventArgs : EventArgs
    {
        public string SearchStringRespond;
        public LoadCompleteEventArgs(string SearchString)
        {
            SearchStringRespond=SearchString;
        }
    }
}
