using System;
using System.Collections.Generic;

namespace pRoof
{
    /// <summary>
    /// The add-in that Word loads: Word creates it on its Application, calls ThisAddIn_Startup,
    /// and ThisAddIn_Shutdown when it closes.
    /// </summary>
    public class ThisAddIn
    {
        internal Microsoft.Office.Interop.Word.Application Application;

        /// <summary>
        /// One entry per open document, keyed by its name.
        /// </summary>
        internal Dictionary<string, DocumentTimer> documentEditTimes = new Dictionary<string, DocumentTimer>();

        private FunctionBar functionBar;

        public ThisAddIn(Microsoft.Office.Interop.Word.Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
        }

        public void ThisAddIn_Startup(object sender, EventArgs e)
        {
            documentEditTimes[Application.ActiveDocument.Name] = new DocumentTimer();
            functionBar = new FunctionBar();
            functionBar.Show();
        }

        public void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            functionBar.Close();
        }
    }

    /// <summary>
    /// What the add-in keeps for each open document.
    /// </summary>
    public class DocumentTimer
    {
    }

    /// <summary>
    /// The add-in's global entry point.
    /// </summary>
    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn;
    }
}
