using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using pRoof;
using Xunit;

/// <summary>
/// The add-in as the host starts it: the Word stand-in's document, ThisAddIn's startup and its panel.
/// </summary>
sealed class Session : IDisposable
{
    public readonly Microsoft.Office.Interop.Word.Application Word = new Microsoft.Office.Interop.Word.Application();
    public readonly ThisAddIn AddIn;
    public readonly Form Panel;

    public Session()
    {
        AddIn = new ThisAddIn(Word);
        AddIn.ThisAddIn_Startup(Word, EventArgs.Empty);
        // Single fails if a panel from an earlier test is still open, which is why Dispose waits
        // until no forms remain.
        Panel = Application.OpenForms.OfType<FunctionBar>().Single();
    }

    public T Find<T>(string name) where T : Control
    {
        // Searches nested controls too; Single throws when the name is missing or appears twice.
        return (T)Panel.Controls.Find(name, true).Single();
    }

    public TextBox Slot(int i)
    {
        return Find<TextBox>("textBox_" + i);
    }

    public string Document
    {
        get { return Word.ActiveWindow.Controls[0].Text; }
    }

    /// <summary>
    /// Handles the panel's messages until the condition holds or the time is up.
    /// </summary>
    public static bool Pump(Func<bool> done, int milliseconds = 3000)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < milliseconds)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        // Checks the condition again after the loop, so a timeout returns false instead of
        // throwing; callers that ignore the result rely on their later asserts.
        return done();
    }

    public static void Run(string program, string arguments)
    {
        // Waits for the tool to exit so its keystrokes have been sent before the caller starts
        // pumping.
        Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }).WaitForExit();
    }

    /// <summary>
    /// Copies text, as a person does, and waits until the panel has taken the change in.
    /// </summary>
    public void Copy(string text)
    {
        Clipboard.SetText(text);
        // Nothing is asserted here; a refused or ignored copy leaves slot 0 unchanged and lets the
        // test's own asserts catch it.
        Pump(() => Slot(0).Text == text, 1200);
    }

    public void Dispose()
    {
        AddIn.ThisAddIn_Shutdown(Word, EventArgs.Empty);
        Word.ActiveWindow.Close();
        // Waits until every form has closed, so the next Session finds exactly one panel.
        Pump(() => Application.OpenForms.Count == 0);
    }
}

/// <summary>
/// A window that joins the clipboard viewer chain through FunctionBar's own call before the panel
/// does, so it is the panel's next viewer, and counts the notices passed on to it.
/// </summary>
class Chain : FunctionBar
{
    public sealed class Viewer : Form
    {
        public int Notices;
        private readonly IntPtr next;

        public Viewer()
        {
            // The viewer is created before the session, so the panel joins the chain after it and
            // passes notices on to it. The returned handle is kept so the chain can be restored.
            next = (IntPtr)SetClipboardViewer((int)Handle);
        }

        protected override void WndProc(ref Message m)
        {
            // 0x308 is WM_DRAWCLIPBOARD, the clipboard-change notice.
            if (m.Msg == 0x308)
                Notices++;
            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            // Unlinks this window and relinks the one after it, so later tests keep a whole chain.
            ChangeClipboardChain(Handle, next);
            base.Dispose(disposing);
        }
    }
}

/// <summary>
/// Calls the hook procedure as Windows does for a key press.
/// </summary>
class KeyPress : KeyboardHook
{
    public int Down(Keys key)
    {
        var pressed = new keyboardHookStruct { vkCode = (int)key };
        // Code 0 with 0x100 (WM_KEYDOWN) is an ordinary key-down; a nonzero result means the key
        // was swallowed.
        return hookProc(0, 0x100, ref pressed);
    }
}

public class AddInTests
{
    [Fact]
    public void StartupOpensPanelOfTenSlots()
    {
        using (var session = new Session())
        {
            Assert.True(session.Panel.Visible);
            for (int i = 0; i < 10; i++)
                Assert.Equal("", session.Slot(i).Text);
            Assert.Equal("Ctrl + V", session.Find<Button>("but_QuickInput_0").Text);
            Assert.Equal("Ctrl + 9", session.Find<Button>("but_QuickInput_9").Text);
            // Slot 0 has no lock box, so it can never be locked.
            Assert.False(session.Find<CheckBox>("checkBox_QuickInput_0").Visible);
            Assert.True(session.Find<CheckBox>("checkBox_QuickInput_1").Visible);
        }
    }

    [Fact]
    public void SlotButtonTypesItsTextAtTheCaret()
    {
        using (var session = new Session())
        {
            var document = (TextBox)session.Word.ActiveWindow.Controls[0];
            document.Text = "ab";
            document.SelectionStart = 1;
            session.Slot(3).Text = "X";
            session.Find<Button>("but_QuickInput_3").PerformClick();
            Assert.Equal("aXb", session.Document);
        }
    }

    [Fact]
    public void CopiesGoToSlotZeroAndPushOlderTextsDown()
    {
        using (var session = new Session())
        {
            session.Find<CheckBox>("checkBox_QuickInput_1").Checked = true;
            session.Copy("one");
            // Copies less than a second apart are ignored, so each copy waits 1.1 s.
            Thread.Sleep(1100);
            session.Copy("two");
            Thread.Sleep(1100);
            session.Copy("three");
            // Text pushed out of slot 0 goes to the next unlocked slot in turn: "one" lands in
            // slot 2, "two" in slot 3, and locked slot 1 stays empty.
            Assert.Equal(new[] { "three", "", "one", "two" }, Enumerable.Range(0, 4).Select(i => session.Slot(i).Text));
        }
    }

    [Fact]
    public void FullSlotsTakeTurnsSkippingLockedOnes()
    {
        using (var session = new Session())
        {
            for (int i = 0; i < 10; i++)
                session.Slot(i).Text = "old" + i;
            session.Find<CheckBox>("checkBox_QuickInput_1").Checked = true;
            session.Copy("new1");
            Thread.Sleep(1100);
            session.Copy("new2");
            // old0 overwrites slot 2 and new1 overwrites slot 3, so old2 and old3 are lost while
            // old4 is untouched.
            Assert.Equal(new[] { "new2", "old1", "old0", "new1", "old4" }, Enumerable.Range(0, 5).Select(i => session.Slot(i).Text));
        }
    }

    [Fact]
    public void CopyIsRefusedWhenAllSlotsAreLocked()
    {
        using (var session = new Session())
        {
            session.Slot(0).Text = "kept";
            for (int i = 1; i < 10; i++)
            {
                session.Slot(i).Text = "locked" + i;
                session.Find<CheckBox>("checkBox_QuickInput_" + i).Checked = true;
            }
            var boxes = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // ToList comes first because closing a form changes OpenForms during the loop.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Text == "溫馨小提醒").ToList())
                {
                    boxes.Add(box.Text);
                    box.Close();
                }
            };
            timer.Start();
            // Calls SetText directly because slot 0 is expected to stay unchanged, so Copy would
            // only wait out its timeout.
            Clipboard.SetText("refused");
            Session.Pump(() => boxes.Count > 0);
            timer.Dispose();
            Assert.Single(boxes);
            Assert.Equal("kept", session.Slot(0).Text);
            Assert.Equal("locked1", session.Slot(1).Text);
        }
    }

    [Fact]
    public void CopyWithinASecondOfAnotherIsIgnoredButPassedOn()
    {
        using (var next = new Chain.Viewer())
        using (var session = new Session())
        {
            session.Copy("first");
            // Takes the count only after the first notice has been forwarded.
            Session.Pump(() => next.Notices > 0);
            int heard = next.Notices;
            Clipboard.SetText("second");
            // Only processes messages for a second; the copy is still within a second of the
            // first.
            Session.Pump(() => false, 1000);
            Assert.Equal("first", session.Slot(0).Text);
            Assert.Equal("", session.Slot(1).Text);
            Assert.True(next.Notices > heard);
        }
    }

    [Fact]
    public void CtrlDigitTypesThatSlot()
    {
        using (var session = new Session())
        {
            session.Slot(4).Text = "four";
            Session.Run("xdotool", "key ctrl+4");
            Assert.True(Session.Pump(() => session.Document == "four"));
        }
    }

    [Fact]
    public void ShutdownFreesTheHotkeysAndClipboardForTheNextPanel()
    {
        // The second panel can take the hotkeys and join the clipboard chain only if the first
        // shutdown let them go.
        new Session().Dispose();
        using (var session = new Session())
        {
            session.Slot(2).Text = "two";
            Session.Run("xdotool", "key ctrl+2");
            Assert.True(Session.Pump(() => session.Document == "two"));
            session.Copy("again");
            Assert.Equal("again", session.Slot(0).Text);
        }
    }

    [Fact]
    public void KeyboardHookReportsKeysUntilUnhooked()
    {
        var keys = new List<string>();
        var hook = new KeyboardHook();
        hook.KeyDown += (sender, e) => { lock (keys) keys.Add("down " + e.KeyCode); };
        hook.KeyUp += (sender, e) => { lock (keys) keys.Add("up " + e.KeyCode); };
        hook.hook();
        // Hooking twice is refused.
        Assert.Throws<InvalidOperationException>(() => hook.hook());
        Session.Run("xdotool", "key a");
        Session.Pump(() => { lock (keys) return keys.Count >= 2; });
        hook.unhook();
        Session.Run("xdotool", "key b");
        // Gives a stray event from the key pressed after unhooking time to arrive.
        Thread.Sleep(300);
        lock (keys)
            Assert.Equal(new[] { "down A", "up A" }, keys);

        var blocking = new KeyPress();
        blocking.KeyDown += (sender, e) => e.Handled = true;
        // Setting Handled makes the hook return nonzero, so the key is blocked.
        Assert.NotEqual(0, blocking.Down(Keys.A));
    }
}
