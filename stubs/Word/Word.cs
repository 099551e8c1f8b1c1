// Stand-in for Microsoft Word's interop assembly, which only Word on Windows has: the document is
// a window holding one multi-line text box, and only the members that the add-in calls are here.
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// C# forbids a member named like its class, so, as in Word's interop, Application keeps its
    /// Application property on this base type.
    /// </summary>
    public class _Application
    {
        public Application Application
        {
            get { return (Application)this; }
        }
    }

    /// <summary>
    /// Word with one new document open, its window shown.
    /// </summary>
    public class Application : _Application
    {
        public Window ActiveWindow { get; private set; }
        public Document ActiveDocument { get; private set; }
        public Selection Selection { get; private set; }

        public Application()
        {
            ActiveDocument = new Document();
            ActiveWindow = new Window(ActiveDocument.Name);
            Selection = new Selection(ActiveWindow.text);
            ActiveWindow.Show();
        }
    }

    public class Document
    {
        public string Name
        {
            get { return "Document1"; }
        }
    }

    /// <summary>
    /// The document's window; its text box is the document's text.
    /// </summary>
    public class Window : Form
    {
        internal readonly TextBox text = new TextBox();

        internal Window(string name)
        {
            Text = name + " - Word";
            // Beside the add-in's panel, which opens at the left.
            StartPosition = FormStartPosition.Manual;
            Bounds = new System.Drawing.Rectangle(330, 22, 640, 480);
            text.Name = name;
            text.Multiline = true;
            text.Dock = DockStyle.Fill;
            Controls.Add(text);
        }

        public void SetFocus()
        {
            Activate();
            text.Focus();
        }
    }

    public class Selection
    {
        private readonly TextBox text;

        internal Selection(TextBox text)
        {
            this.text = text;
        }

        /// <summary>
        /// Inserts at the caret, replacing what is selected, as typing does.
        /// </summary>
        public void TypeText(string Text)
        {
            text.SelectedText = Text;
        }
    }
}
