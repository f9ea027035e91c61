/*
 * Exercises the library's WinForms helpers through real message and dialog paths instead of their
 * internals. Full-width input is fed as character messages to boxes registered with SBC2DBC. A
 * dlgBaseFrm subclass runs under Application.Run while a timer presses Enter. An MDI parent and
 * its children exercise MsgHandler's fan-out. Grid export is answered by a timer that finds the
 * save dialog by its title and clicks its buttons. Each timer helper must be started before the
 * blocking call it answers, because only that call's message loop fires its ticks.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;
using ZalneNex.MelbeTor;

public class FormTests
{
    /// <summary>
    /// Mono's X11 keyboard drops full-width characters, so each one reaches the box as the WM_CHAR
    /// message that a keyboard or input method sends, through the box's own WndProc.
    /// </summary>
    class TypedBox : TextBox
    {
        /// <summary>
        /// Sends one message per char, with wParam holding its UTF-16 code and lParam zero; reading
        /// Handle creates the native window if it does not exist yet.
        /// </summary>
        public void Type(string text)
        {
            foreach (char c in text)
            {
                Message m = Message.Create(Handle, 0x0102, (IntPtr)c, IntPtr.Zero);
                WndProc(ref m);
            }
        }
    }

    [Fact]
    public void FullWidthDigitsBecomeAsciiAndOtherKeysAreSwallowed()
    {
        using (Form form = new Form())
        {
            TypedBox price = new TypedBox();
            TypedBox amount = new TypedBox { Top = 40 };
            form.Controls.Add(price);
            form.Controls.Add(amount);
            form.Show();

            SBC2DBC sbc = new SBC2DBC();
            // Registering the box is what turns on the parent form's KeyPreview, as the next
            // assert checks.
            sbc.AddControl(price);
            Assert.True(form.KeyPreview);
            // Traced: full-width digits become ASCII, the ideographic stop becomes '.', the letter
            // is swallowed, and both the ASCII and the full-width minus arrive as '-', giving
            // "12.5--".
            price.Type("１２。５a-－");
            Assert.Equal("12.5--", price.Text);

            // With false passed, "－3-４" gives "34": digits of either width stay, and minus signs
            // of either width are dropped.
            sbc.AddControl(amount, false);
            amount.Type("－3-４");
            Assert.Equal("34", amount.Text);
        }
    }

    /// <summary>
    /// A dialog that, once the window manager has made it active, has Enter pressed in its first box.
    /// </summary>
    class EnterDialog : dlgBaseFrm
    {
        public readonly TextBox First = new TextBox();
        public readonly TextBox Second = new TextBox { Top = 40 };
        public bool EnterSent, SecondFocused;

        /// <summary>
        /// The timer polls every 200 ms and sends Enter only once this dialog is active and First
        /// has focus, so the key lands in First. On the next tick it records Second's focus and
        /// closes, which ends Application.Run. The ticks &gt; 25 bound closes the dialog after
        /// about 5.2 s if activation never comes, so the test fails on EnterSent instead of
        /// hanging.
        /// </summary>
        public EnterDialog(bool autoSenKey)
        {
            Controls.Add(First);
            Controls.Add(Second);
            AutoSenKey = autoSenKey;
            Timer timer = new Timer { Interval = 200 };
            int ticks = 0;
            timer.Tick += delegate
            {
                ticks++;
                if (!EnterSent && ActiveForm == this && First.Focused)
                {
                    SendKeys.Send("{ENTER}");
                    EnterSent = true;
                    return;
                }
                if (EnterSent || ticks > 25)
                {
                    SecondFocused = Second.Focused;
                    timer.Stop();
                    Close();
                }
            };
            // Focus and polling wait for Shown, so they start only once the window is on screen.
            Shown += delegate { First.Focus(); timer.Start(); };
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void EnterMovesTheFocusOnlyWithAutoSenKey(bool autoSenKey)
    {
        EnterDialog dialog = new EnterDialog(autoSenKey);
        Application.Run(dialog);
        Assert.True(dialog.EnterSent);
        Assert.Equal(autoSenKey, dialog.SecondFocused);
    }

    class MainForm : Form, IMsgServer
    {
        public event EventHandler Msg;

        public MainForm()
        {
            IsMdiContainer = true;
        }

        public void Send()
        {
            // Msg is raised without a null check, so it needs at least one subscriber; the test
            // calls CreateHandler before any Send.
            Msg(this, EventArgs.Empty);
        }
    }

    class ChildForm : Form, IMsgClient
    {
        public int Received;

        public void AcceptMsg(object sender, EventArgs e)
        {
            Received++;
        }
    }

    [Fact]
    public void MessagesReachTheChildrenAndAnAddedClientUntilItCloses()
    {
        using (MainForm main = new MainForm())
        {
            ChildForm first = new ChildForm { MdiParent = main };
            ChildForm second = new ChildForm { MdiParent = main };
            main.Show();
            first.Show();
            second.Show();

            // Children shown before CreateHandler receive messages without AddClient; a child
            // added later needs AddClient.
            MsgHandler handler = MsgHandler.CreateHandler(main, main);
            main.Send();
            Assert.Equal(1, first.Received);
            Assert.Equal(1, second.Received);

            ChildForm later = new ChildForm { MdiParent = main };
            later.Show();
            handler.AddClient(later);
            main.Send();
            Assert.Equal(1, later.Received);
            Assert.Equal(2, first.Received);

            // Once a form closes it stops receiving: later stays at 1 while the open children keep
            // counting.
            later.Close();
            main.Send();
            Assert.Equal(1, later.Received);
            Assert.Equal(3, second.Received);

            // first's count stays at the 3 it had before closing, while second reaches 4.
            first.Close();
            main.Send();
            Assert.Equal(3, first.Received);
            Assert.Equal(4, second.Received);
        }
    }

    /// <summary>
    /// Searches depth-first and tests the parent before its children. It returns the first control
    /// whose Text matches exactly, or null if none does.
    /// </summary>
    static Control Find(Control parent, string text)
    {
        if (parent.Text == text)
            return parent;
        foreach (Control child in parent.Controls)
        {
            Control found = Find(child, text);
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>
    /// Answers the export's SaveFileDialog through its own controls, as a user would: a file name
    /// typed in and Save, or Cancel where path is null.
    /// </summary>
    static void AnswerSaveDialog(string path)
    {
        // Polls every 200 ms until an open form has the export dialog's title; the file-name box
        // is found by its default text.
        Timer timer = new Timer { Interval = 200 };
        timer.Tick += delegate
        {
            Form dialog = null;
            foreach (Form form in Application.OpenForms)
                if (form.Text == "Export Excel File To")
                    dialog = form;
            if (dialog == null)
                return;
            // The timer stops before clicking, so a later tick cannot act on the dialog a second
            // time.
            timer.Stop();
            if (path != null)
                Find(dialog, "book1.xls").Text = path;
            ((Button)Find(dialog, path != null ? "Save" : "Cancel")).PerformClick();
        };
        timer.Start();
    }

    [Fact]
    public void GridExportsItsVisibleColumnsTabSeparated()
    {
        using (Form form = new Form())
        {
            DataGridView grid = new DataGridView { AllowUserToAddRows = false };
            grid.Columns.Add("name", "Name");
            grid.Columns.Add("password", "Password");
            grid.Columns.Add("city", "City");
            // The hidden column is left out of the export, and the header row uses header text,
            // not column names.
            grid.Columns["password"].Visible = false;
            grid.Rows.Add("Li", "secret", "Beijing");
            grid.Rows.Add("Wang", null, null);
            form.Controls.Add(grid);
            form.Show();

            // A GUID-based name keeps runs from colliding on the temp file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
            AnswerSaveDialog(path);
            Assert.True(ZalneNex.Export.Export.Export_DagaGridView(grid));
            // The null cells of the second row export as an empty field after the tab.
            Assert.Equal(new[] { "Name\tCity", "Li\tBeijing", "Wang\t" }, File.ReadAllLines(path));
            File.Delete(path);

            // Cancel makes the export return false and write no file.
            AnswerSaveDialog(null);
            Assert.False(ZalneNex.Export.Export.Export_DagaGridView(grid));
            Assert.False(File.Exists(path));
        }
    }
}
