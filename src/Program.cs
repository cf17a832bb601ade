#region Using Statements
using System;
using System.Windows.Forms;
#endregion

namespace WMClient
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            // Runs the message loop until the main window closes.
            Application.Run(new Form1());
        }
    }
}
