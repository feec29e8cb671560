/*
 * The harness builds the terminal's main form once, on a background STA thread that runs its
 * message loop, and OnTerminal runs each test's steps on that thread and rethrows their failure on
 * the test thread. Before steps that open a modal dialog, tests arm Answer, a UI-thread timer that
 * answers each newly opened modal form in order. Control lookup walks the control tree depth
 * first. Clicks and answers find buttons by their visible text. The tests in this class check the
 * exit unlock code, the login form's validation, and working bulk and regular jobs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using GenLib.Forms;
using RMSLib.App;
using RMSLib.AppData;
using RMSLib.AppData.Checklist;
using RMSLib.AppUI;
using Xunit;

namespace RMSLib.Tests
{
    /// <summary>
    /// The terminal's main form as uiMain builds it (bulk), with the run of Data/stops.xml; the touch
    /// dialogs it opens are answered as a driver would.
    /// </summary>
    public class TerminalTests
    {
        /// <summary>
        /// Static, so every test class that imports these helpers shares one form for the whole
        /// test process.
        /// </summary>
        static Form s_main;
        /// <summary>
        /// The panel that held the job tiles when the form was built, used to detect a job list
        /// rebound elsewhere.
        /// </summary>
        static Control s_tilePanel;

        /// <summary>
        /// The form and its screens are built once, on one thread that keeps running their message
        /// loop; each test runs its steps there (at most a minute).
        /// </summary>
        internal static void OnTerminal(Action<Form> steps)
        {
            // The form is built only on the first call.
            if (s_main == null)
            {
                // Set once the form is shown; the caller waits at most 60 s for it.
                var ready = new System.Threading.ManualResetEvent(false);
                var ui = new System.Threading.Thread(() =>
                {
                    AppConfig.AppType = AppConfig.AppTypeEnum.Bulk;
                    // A tile painted while another test class reloads the run under it must not end the
                    // form's message loop for the tests after it.
                    Application.ThreadException += (s, e) => Console.WriteLine("Terminal: " + e.Exception.Message);
                    // A run an earlier test process saved is not resumed here.
                    aSession.Clear(true);
                    s_main = uiMain.CreateMainForm();
                    s_main.Shown += (s, e) => ready.Set();
                    Application.Run(s_main);
                });
                // Background, so the test process can end while Application.Run is still looping;
                // WinForms needs an STA thread.
                ui.IsBackground = true;
                ui.SetApartmentState(System.Threading.ApartmentState.STA);
                ui.Start();
                Assert.True(ready.WaitOne(60000), "main form shown");
                // Each tile's grandparent is the panel that lays out the tiles.
                s_tilePanel = AppVars.BStopsList._TBList[0].Parent.Parent;
            }
            Exception error = null;
            // BeginInvoke runs the steps on the form's thread. Their exception is caught there and
            // rethrown below, because otherwise it would reach the form's ThreadException handler
            // instead of failing the test.
            IAsyncResult done = s_main.BeginInvoke(new MethodInvoker(() =>
            {
                try
                {
                    // Another test class may have bound the job list to tiles of its own: bind it to the
                    // terminal's tiles again, as the host does.
                    if (AppVars.BStopsList._TBList[0].Parent.Parent != s_tilePanel)
                    {
                        s_tilePanel.Controls.Clear();
                        AppVars.BStopsList.InitialiseList(s_tilePanel, 3, 2, s_tilePanel.Font);
                    }
                    // Each test starts logged off, on the login screen.
                    uiMain.FireLogOff(false);
                    steps(s_main);
                }
                catch (Exception ex) { error = ex; }
            }));
            Assert.True(done.AsyncWaitHandle.WaitOne(60000), "steps finished");
            // The exception is wrapped so its original is kept as the inner exception.
            if (error != null) throw new Exception(error.Message, error);
        }

        /// <summary>
        /// Answers the next modal dialogs, one action each, in the order they open.
        /// </summary>
        internal static Timer Answer(params Action<Form>[] answers)
        {
            // The answers are used up in order, one per newly seen dialog.
            var queue = new Queue<Action<Form>>(answers);
            // Remembers forms already answered, so a dialog still open on the next tick is not
            // answered twice.
            var seen = new HashSet<Form>();
            // A WinForms timer ticks on the UI thread every 100 ms, even while a modal dialog runs
            // its own loop.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The first visible modal form not yet answered.
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x.Modal && !seen.Contains(x));
                if (f == null) return;
                seen.Add(f);
                queue.Dequeue()(f);
                // The timer stops after the last answer. If fewer dialogs open than there are
                // answers, it keeps ticking, which is why it is returned.
                if (queue.Count == 0) timer.Stop();
            };
            timer.Start();
            return timer;
        }

        internal static Control Find(Control parent, Func<Control, bool> match)
        {
            // Depth-first and pre-order: a control is tested before its children. Returns the
            // first match, or null if none.
            foreach (Control c in parent.Controls)
            {
                if (match(c)) return c;
                Control inner = Find(c, match);
                if (inner != null) return inner;
            }
            return null;
        }

        internal static void Click(Form f, string text)
        {
            // DoEvents lets pending layout and visibility changes apply before the search. Only a
            // visible button with exactly this text is clicked, and if there is none, the cast
            // gives null and PerformClick throws.
            Application.DoEvents();
            ((Button)Find(f, c => c is Button && c.Text == text && c.Visible)).PerformClick();
        }

        internal static string Texts(Form f)
        {
            // The form's caption, then every control's text, joined with spaces, so a message can
            // be matched as one string.
            return string.Join(" ", new[] { f.Text }.Concat(AllControls(f).Select(c => c.Text)));
        }

        internal static IEnumerable<Control> AllControls(Control parent)
        {
            // Yields lazily in the same pre-order as Find.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control inner in AllControls(c)) yield return inner;
            }
        }

        internal static Action<Form> Message(List<string> shown)
        {
            // Records the dialog's whole text, then closes it with OK.
            return f => { shown.Add(Texts(f)); Click(f, "OK"); };
        }

        internal static Action<Form> Keyboard(string text)
        {
            // Types the text into the dialog's first TextBox, then clicks OK.
            return f => { ((TextBox)Find(f, c => c is TextBox)).Text = text; Click(f, "OK"); };
        }

        internal static Action<Form> Pick(int index)
        {
            // The dialog must be an fWCEList; the entry at this index is selected, then Accept is
            // clicked.
            return f => { ((fWCEList)f).lbMain.SelectedIndex = index; Click(f, "Accept"); };
        }

        /// <summary>
        /// Answers the start-run checklist shown after a login: ticks the mandatory items and picks
        /// the first choice of a choice item in its code selector.
        /// </summary>
        internal static void AnswerChecklist(Form main)
        {
            Assert.Equal("checklist", uiMain.CurrentForm);
            // The mandatory rows are copied to a list first, so the clicks below cannot disturb
            // the enumeration.
            foreach (var row in AllControls(main).OfType<AppUI.Checklist.CheckItemControl>().Where(r => r.CheckItem.IsMandatory).ToList())
            {
                if (row.CheckItem is ChoiceCheckItem)
                {
                    // Armed before Select... is clicked, so the selector that opens gets its first
                    // item and OK.
                    Answer(f => { ((ListBox)Find(f, c => c is ListBox)).SelectedIndex = 0; Click(f, "OK"); });
                    ((Button)Find(row, c => c.Text == "Select...")).PerformClick();
                }
                else
                    typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(Find(row, c => c is PictureBox), new object[] { EventArgs.Empty });
            }
            // Once every mandatory item is answered, OK leads to the job list.
            Click(main, "OK");
            Assert.Equal("jobs", uiMain.CurrentForm);
        }

        internal static void AddFailureCodes()
        {
            // The table is created only if absent, so repeated calls keep two codes: index 0 is NA
            // and index 1 is NP.
            DataTable dt = dStaticList.DataSet.Tables["failure"];
            if (dt == null)
            {
                dt = dStaticList.DataSet.Tables.Add("failure");
                dt.Columns.Add("reason_code");
                dt.Columns.Add("reason_description");
                dt.Rows.Add("NA", "No access");
                dt.Rows.Add("NP", "Bin not put out");
            }
        }

        [Fact]
        public void ExitWithAWrongUnlockCodeKeepsTheTerminalOpen()
        {
            OnTerminal(main =>
            {
            var shown = new List<string>();
            string caption = null;
            // Two dialogs in order: the unlock-code keyboard, whose caption is recorded before
            // ZZ99 is typed, then the message that follows.
            Answer(f => { caption = f.Text; Keyboard("ZZ99")(f); }, Message(shown));
            Assert.False(uiMain.Exit());
            // The caption has two letters A–Y, a dash and three digits 0–8.
            Assert.Matches("^Exit code [A-Y]{2}-[0-8]{3}", caption);
            Assert.Contains("The unlock code is wrong.", shown.Single());
            Assert.False(main.IsDisposed);
            Assert.True(main.Visible);
            });
        }

        [Fact]
        public void LoginIsRefusedUntilTheFormIsComplete()
        {
            OnTerminal(main =>
            {
            // Every field is filled except the maintenance tick.
            uiRLogin.tbDriverId.Text = "7";
            uiRLogin.tbPinNumber.Text = "1234";
            uiRLogin.tbTruckNo.Text = "T12";
            uiRLogin.tbOdometer.Text = "1000";
            uiRLogin.cbMaintenance.Checked = false;
            var shown = new List<string>();
            Answer(Message(shown));
            Click(main, "Login");
            Assert.Contains("Please confirm you have performed your maintenance check", shown.Single());
            Assert.Equal("login", uiMain.CurrentForm);
            Assert.False(aSession.HasActiveSession);
            });
        }

        [Fact]
        public void BulkJobIsWorkedFromItsTileThroughItsScreens()
        {
            OnTerminal(main =>
            {
            RunTests.LoadRun(AppConfig.AppTypeEnum.Bulk);
            AddFailureCodes();
            aSession.HasActiveSession = true;
            uiRLogin.FireLoginSuccess();
            AnswerChecklist(main);
            // The bulk run has three jobs.
            Assert.Equal(3, AppVars.BStopsList.Count);

            AppVars.SelectJob("10458");
            Click(main, "Detail");
            Assert.Equal("detail", uiMain.CurrentForm);
            Assert.Contains("Bell Cafe", uiJobDetail.tbJobDescription.Text);

            Click(main, "Pay");
            Assert.Equal("payment", uiMain.CurrentForm);
            uiPayment.tbMethod.Text = "CASH";
            uiPayment.tbAmount.Text = "12.50";
            Click(main, "Save");
            Assert.Equal("detail", uiMain.CurrentForm);
            // The amount is stored as the text typed.
            Assert.Equal("12.50", AppVars.dataStops.FindStop("10458").PayAmount);

            // No bin is on board, so there is none to take off.
            Assert.False(uiJobDetail.bnBinOFF.Enabled);
            foreach (string screen in new[] { "Sign", "Bin On" })
            {
                Click(main, screen);
                // The screen name is the button text without spaces, in lower case; "Bin On" gives
                // "binon".
                Assert.Equal(screen.Replace(" ", "").ToLowerInvariant(), uiMain.CurrentForm);
                Click(main, "Cancel");
                Assert.Equal("detail", uiMain.CurrentForm);
            }

            // Index 1 of the failure codes is NP.
            Answer(Pick(1));
            Click(main, "Fail");
            Assert.Equal("NP", AppVars.dataStops.FindStop("10458").FailureCode);

            Click(main, "Back");
            Assert.Equal("jobs", uiMain.CurrentForm);
            uiMain.FireLogOff(false);
            Assert.Equal("login", uiMain.CurrentForm);
            Assert.False(aSession.HasActiveSession);
            });
        }

        [Fact]
        public void RegularJobFailsWithItsCodeAndIsCorrectedWithinTheWindow()
        {
            OnTerminal(main =>
            {
            RunTests.LoadRun(AppConfig.AppTypeEnum.Regular);
            RunTests.ShowList(AppVars.RStopsList, 2, 2);
            RunTests.ShowList(AppVars.RStopsDoneList, 2, 2);
            AddFailureCodes();
            AppVars.SelectJob("10457");
            dStopsRow job = AppVars.CurrentStop;

            // Index 0 of the failure codes is NA.
            Answer(Pick(0));
            uiRJobDetail.FailStop();
            Assert.Equal("F", job.JobStatus);
            Assert.Equal("NA", job.FailureCode);

            AppVars.SelectJob("10457");
            uiRJobDetail.CorrectStop();
            // Correcting the stop clears its status to empty.
            Assert.Equal("", job.JobStatus);
            AppConfig.AppType = AppConfig.AppTypeEnum.Bulk;
            });
        }
    }
}
