// Stand-in for Word loading the add-in (Word is a host these machines lack): opens the stand-in
// document, starts the add-in on it, and shuts the add-in down when the document window closes.
using System;
using pRoof;

namespace WordHost
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var word = new Microsoft.Office.Interop.Word.Application();
            var addIn = new ThisAddIn(word);
            addIn.ThisAddIn_Startup(word, EventArgs.Empty);
            System.Windows.Forms.Application.Run(word.ActiveWindow);
            addIn.ThisAddIn_Shutdown(word, EventArgs.Empty);
        }
    }
}
