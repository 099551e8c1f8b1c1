using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace pRoof
{
    /// <summary>
    /// Slot 0 holds the newest copied text; slots 1 to 9 keep older texts and can be typed by
    /// button or Ctrl+digit, and a checked box locks its slot.
    /// </summary>
    public class FunctionBar : Form
    {
        private IntPtr nextClipboardViewer;
        private System.Windows.Forms.GroupBox groupBox1;
        private Microsoft.Office.Interop.Word.Application wordApp;

        private CheckBox[] checkBox_QuickInput;
        private TextBox[] txb_QuickInput;
        private Label[] lab_QuickInput;
        private Button[] but_QuickInput;

        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Rotating cursor over slots 1 to 9, used only when no slot is empty and unlocked; it
        /// starts at 0 so the first pass lands on slot 1.
        /// </summary>
        private int lastCount;

        //create debounce timer
        Stopwatch debounce = new Stopwatch();

        private System.ComponentModel.IContainer components;

        [DllImport("User32.dll")]
        protected static extern int SetClipboardViewer(int hWndNewViewer);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(
                       IntPtr hwnd,
                       int wMsg,
                       IntPtr wParam,
                       IntPtr lParam);

        public FunctionBar()
        {
            wordApp = Globals.ThisAddIn.Application;
            checkBox_QuickInput = new CheckBox[10];
            txb_QuickInput = new TextBox[10];
            lab_QuickInput = new Label[10];
            but_QuickInput = new Button[10];
            components = null;
            
            InitializeComponent();
            ComponentCreate();
            RegistryHotKey();
            // Joining the viewer chain can deliver a clipboard message at once, so the text boxes
            // must exist first; the returned handle is needed to pass messages on.
            nextClipboardViewer = (IntPtr)SetClipboardViewer((int)this.Handle);
            ReadClipboardHistory();
        }

        private void ComponentCreate()
        {
            float dpi;
            Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);
            dpi = graphics.DpiX;
            graphics.Dispose();
            // Layout scales from 96 DPI; at 144 DPI rate is 1.5 and each 30-pixel row becomes 45.
            float rate = (dpi / 96);

            int offset_X=(int)(30*rate);
            int textBox_X=(int)(105*rate);
            int button_width = (int)(60 * rate);
            int textbox_width = (int)(95 * rate);

            int offset_Y = (int)(30 * rate);
            for (int i = 0; i < 10; i++)
            {
                //add check box
                this.checkBox_QuickInput[i] = new CheckBox();
                this.checkBox_QuickInput[i].AutoSize = true;
                this.checkBox_QuickInput[i].Location = new System.Drawing.Point(10, offset_Y+5);
                this.checkBox_QuickInput[i].Name = "checkBox_QuickInput_" + i;
                this.checkBox_QuickInput[i].Size = new Size(77, 16);
                this.checkBox_QuickInput[i].UseVisualStyleBackColor = true;
                groupBox1.Controls.Add(this.checkBox_QuickInput[i]);

                //add button
                this.but_QuickInput[i] = new System.Windows.Forms.Button();
                this.but_QuickInput[i].AutoSize = true;
                this.but_QuickInput[i].AutoSizeMode = AutoSizeMode.GrowOnly;
                this.but_QuickInput[i].Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
                this.but_QuickInput[i].Name = "but_QuickInput_" + i;
                this.but_QuickInput[i].Width = button_width;
                this.but_QuickInput[i].Location = new System.Drawing.Point(offset_X, offset_Y);
                this.but_QuickInput[i].Text = "Ctrl + " + i;
                this.but_QuickInput[i].FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                groupBox1.Controls.Add(but_QuickInput[i]);
                this.but_QuickInput[i].Visible = true;
                // The click handler reads the slot index back from Tag.
                this.but_QuickInput[i].Tag = i;

                //add text box
                this.txb_QuickInput[i] = new System.Windows.Forms.TextBox();
                this.txb_QuickInput[i].BorderStyle = BorderStyle.FixedSingle;
                this.txb_QuickInput[i].Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
                this.txb_QuickInput[i].Name = "textBox_" + i;
                this.txb_QuickInput[i].Width = textbox_width;
                this.txb_QuickInput[i].Location = new System.Drawing.Point(textBox_X, offset_Y);
                this.txb_QuickInput[i].Visible = true;
                this.groupBox1.Controls.Add(this.txb_QuickInput[i]);
                this.but_QuickInput[i].Click += new System.EventHandler(but_QuickInput_Click);
                offset_Y += (int)(30 * rate);
            }

            // Slot 0 always takes the newest copy, so it cannot be locked; no hotkey is registered
            // for it.
            this.checkBox_QuickInput[0].Visible = false;
            this.but_QuickInput[0].Text = "Ctrl + V"; 
            label1.Location = new System.Drawing.Point(3, offset_Y);
            groupBox1.Height = offset_Y +(int)(30*rate);
        }

        private void ReadClipboardHistory()
        {
            DocumentTimer document = Globals.ThisAddIn.documentEditTimes[wordApp.ActiveDocument.Name];
        }
        private void but_QuickInput_Click(object sender, EventArgs e)
        {
            int id = (int)((Button)sender).Tag;

            wordApp.Application.Selection.TypeText(txb_QuickInput[id].Text);

            // Focus goes back to the document so further typing lands there, not in the panel.
            wordApp.ActiveWindow.SetFocus();
        }
        //输入面板加载完成时
        private void FunctionBar_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// New text goes into slot 0 and the text it held moves to a free slot or, failing that, to
        /// the next unlocked slot after lastCount.
        /// </summary>
        private void RefreshClipboard(string data)
        {
            bool empty = true;
            for (int i = 0; i < 10; i++)
            {
                // The first empty, unlocked slot wins; slot 0 qualifies when empty, and then only
                // the new text is written.
                if (txb_QuickInput[i].Text == "" && checkBox_QuickInput[i].Checked == false)
                {
                    txb_QuickInput[i].Text = txb_QuickInput[0].Text;
                    txb_QuickInput[0].Text = data;
                    empty = false;
                    break;
                }
            }

            int count = 0;
            // Only reached when every slot holds text or is locked.
            while (empty)
            {
                lastCount++;
                count++;
                // Wraps from 10 back to 1, so slot 0 is never overwritten here; with lastCount 9
                // the next slot tried is 1.
                if (lastCount == 10)
                    lastCount = 1;
                if (checkBox_QuickInput[lastCount].Checked == false)
                {
                    txb_QuickInput[lastCount].Text = txb_QuickInput[0].Text;
                    txb_QuickInput[0].Text = data;
                    break;
                }
                // After ten tries with all nine slots locked, the new text is dropped and slot 0
                // keeps its value.
                if(count>9)
                {
                    MessageBox.Show("列表已滿", "溫馨小提醒", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return;
                }
            }
            List<string> list = new List<string>();
            for (int i = 0; i < 10; i++)
            {
                list.Add(txb_QuickInput[i].Text);
            }
        }
        //注册快捷键
        public void RegistryHotKey()
        {
            // Ids 201 to 209 stand for Ctrl+1 to Ctrl+9; the handler subtracts 200 to find the
            // slot. A combination already held elsewhere fails to register and its slot stays
            // reachable by button only.
            HotKey.RegisterHotKey(Handle, 201, HotKey.KeyModifiers.Ctrl, Keys.D1);
            HotKey.RegisterHotKey(Handle, 202, HotKey.KeyModifiers.Ctrl, Keys.D2);
            HotKey.RegisterHotKey(Handle, 203, HotKey.KeyModifiers.Ctrl, Keys.D3);
            HotKey.RegisterHotKey(Handle, 204, HotKey.KeyModifiers.Ctrl, Keys.D4);
            HotKey.RegisterHotKey(Handle, 205, HotKey.KeyModifiers.Ctrl, Keys.D5);
            HotKey.RegisterHotKey(Handle, 206, HotKey.KeyModifiers.Ctrl, Keys.D6);
            HotKey.RegisterHotKey(Handle, 207, HotKey.KeyModifiers.Ctrl, Keys.D7);
            HotKey.RegisterHotKey(Handle, 208, HotKey.KeyModifiers.Ctrl, Keys.D8);
            HotKey.RegisterHotKey(Handle, 209, HotKey.KeyModifiers.Ctrl, Keys.D9);
        }

        private delegate void ClipboardDataChange_delegate();

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x308:
                    {
                        // Each viewer must pass the message on so windows after it in the chain
                        // still hear of the change, even one that the panel ignores.
                        SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
                        //防抖動
                        if(debounce.IsRunning && debounce.Elapsed.TotalSeconds<1)
                        {
                            // A second change within one second is passed on but not captured,
                            // and it restarts the window, so copies less than a second apart are
                            // all ignored.
                            debounce.Reset();
                            debounce.Start();
                            break;
                        }
                        debounce.Reset();
                        debounce.Start();
                        // The worker thread only hands off to the UI thread through Invoke in
                        // ClipboardDataChange.
                        Thread thread=new Thread(ClipboardDataChange);
                        thread.Start();
                        break;
                    }
                case 0x30D:
                    // When the window leaving the chain is our next one, link past it; otherwise
                    // pass the notice along.
                    if (m.WParam == nextClipboardViewer)
                        nextClipboardViewer = m.LParam;
                    else
                        SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
                    break;
                case 0x312:
                    {
                        // WParam carries the registered id, so Ctrl+3 arrives as 203 and types
                        // slot 3.
                        wordApp.Selection.TypeText(txb_QuickInput[m.WParam.ToInt32() - 200].Text);
                        break;
                    }
            }
            base.WndProc(ref m);
        }

        private void ClipboardDataChange()
        {
            if (this.InvokeRequired)
            {
                // Clipboard calls need an STA thread, which a plain new Thread is not, so the read
                // reruns on the UI thread.
                this.Invoke(new ClipboardDataChange_delegate(ClipboardDataChange));
            }
            else
            {
                try
                {
                    Type type = typeof(System.Windows.Forms.DataFormats);
                    FieldInfo[] fieldInfos = type.GetFields();
                    foreach (FieldInfo info in fieldInfos)
                    {
                        // Only the Text entry leads to capture, so each change adds the text once;
                        // any exception drops that copy silently.
                        if (System.Windows.Forms.Clipboard.ContainsData(info.Name))
                        {
                            if (info.Name != "Text")
                                continue;

                            RefreshClipboard(System.Windows.Forms.Clipboard.GetText());
                        }
                    }
                }
                catch
                {

                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(6, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(198, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "☆ 核取方塊可鎖定剪貼薄不被推移";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(5, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(260, 423);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "超級剪貼簿";
            // 
            // FunctionBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(269, 947);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FunctionBar";
            this.Text = "FunctionBar";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FunctionBar_FormClosed);
            this.Load += new System.EventHandler(this.FunctionBar_Load);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        private void FunctionBar_FormClosed(object sender, FormClosedEventArgs e)
        {
            ChangeClipboardChain(Handle, nextClipboardViewer);
            for (int id = 201; id <= 209; id++)
                HotKey.UnregisterHotKey(Handle, id);
        }
    }
}
