/*
 * The main screen's controller. CreateMainForm builds the terminal's main form (fMain): one panel
 * per screen (login, start-run checklist, job tiles, job detail, bins on/off, tip, fuel, signature, payment) over the
 * status bar (MessageBarAdv). It assigns the static controls of the screen controllers before their
 * Initialise, starts bin collection and the under-body weight reports on the truck peripherals
 * (Device.Peripheries), and while a driver is logged in runs the queue and GPS threads (aThreads:
 * the queue is sent, replies processed, dispatched and removed jobs offered) and keeps the
 * correction window and the fatigue alerts up to date. DisplayForm shows one of the screens ("binon", "binoff", "tip", "sign",
 * "payment", also "jobs", "detail", "fuel", "login", "checklist"), FireLogOff logs the driver off (true when
 * automatic), RefreshAllData refills every job list and pick list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GenLib;
using GenLib.ElvoRix;
using GenLib.Threads;
using GenLib.UI;
using RMSLib.App;
using RMSLib.AppData;
using RMSLib.AppRequests;

namespace RMSLib.AppUI
{
    public class uiMain
    {
        public static Form fMain = null;
        public static ColorScheme ColorScheme = ColorScheme.Day;

        public delegate void DisplayFormDelegate(string psForm);
        public static event DisplayFormDelegate OnDisplayForm;
        public delegate void LogOffDelegate(bool pbAuto);
        public static event LogOffDelegate OnLogOff;
        public delegate void RefreshDelegate();
        public static event RefreshDelegate OnRefreshAllData;

        /// <summary>
        /// The screen last asked for.
        /// </summary>
        public static string CurrentForm = "";

        /// <summary>
        /// The driver's fatigue alerts, loaded at login and brought up to date by the periodic calls.
        /// </summary>
        public static DriverFatigueManager FatigueManager = new DriverFatigueManager();
        public static MessageBarAdv MessageBar = null;

        private static readonly Dictionary<string, Panel> _screens = new Dictionary<string, Panel>();
        private static Timer _timer = null;
        private static readonly string LogSource = "uiMain";

        public static void DisplayForm(string psForm)
        {
            CurrentForm = psForm;
            Panel pn;
            if (_screens.TryGetValue(psForm, out pn))
            {
                foreach (Panel p in _screens.Values)
                    p.Visible = p == pn;
                pn.BringToFront();
            }
            DisplayFormDelegate handler = OnDisplayForm;
            if (handler != null)
                handler(psForm);
        }

        /// <summary>
        /// Logs the driver off (rqLogoff with the largest odometer known, or the start odometer when there is none), ends the session and
        /// returns to the login screen.
        /// </summary>
        public static void FireLogOff(bool pbAuto)
        {
            if (aSession.HasActiveSession)
            {
                string sError = "";
                string sOdometer = GenLib.Utils.General.IsInteger(aSession.StartOdometer) ? AppVars.LargestOdometer(true).ToString() : aSession.StartOdometer;
                if (!rqLogoff.Process(sOdometer, pbAuto, ref sError))
                    GenLib.Utils.Log.Add("Log-off: " + sError, LogSource);
                aSession.Clear(true);
            }
            aThreads.Stop();
            if (_timer != null)
                _timer.Stop();
            if (_screens.Count > 0)
                DisplayForm("login");
            LogOffDelegate handler = OnLogOff;
            if (handler != null)
                handler(pbAuto);
        }

        public static void RefreshAllData()
        {
            AppVars.RefreshStops();
            aEvents.ListsChanged();
            RefreshDelegate handler = OnRefreshAllData;
            if (handler != null)
                handler();
        }

        /// <summary>
        /// Asks for the unlock code of a new exit code; only the matching code closes the terminal.
        /// Returns whether it closed.
        /// </summary>
        public static bool Exit()
        {
            string sExit = "", sUnlock = "";
            AppVars.GetExitCode(ref sExit, ref sUnlock);
            string sEntered = "";
            if (!piKeyboard.Show("Exit code " + sExit + ": enter the unlock code", ref sEntered, 4))
                return false;
            if (!string.Equals(sEntered.Trim(), sUnlock, StringComparison.OrdinalIgnoreCase))
            {
                aError.Show("The unlock code is wrong.", "Exit");
                return false;
            }
            if (aSession.HasActiveSession)
                FireLogOff(false);
            if (_timer != null)
                _timer.Stop();
            if (fMain != null)
                fMain.Close();
            return true;
        }

        /// <summary>
        /// The periodic calls of a logged-in terminal.
        /// </summary>
        public static void Tick()
        {
            if (!aSession.HasActiveSession)
                return;
            AppVars.dataStops.CheckCorrectionPeriod();
            FatigueManager.UpdateCurrentAndNextAlert();
        }

        #region Main form

        /// <summary>
        /// Builds the main form with all screens and starts the peripherals' consumers. The login
        /// screen shows first, unless the saved session resumes its run.
        /// </summary>
        public static Form CreateMainForm()
        {
            Form f = new Form();
            f.Text = "RMS Terminal";
            f.ClientSize = new Size(800, 600);
            f.StartPosition = FormStartPosition.Manual;
            f.Location = new Point(0, 0);
            fMain = f;
            GenLib.Forms.Main.MainForm = f;
            _screens.Clear();

            MessageBar = new MessageBarAdv();
            MessageBar.Dock = DockStyle.Bottom;
            MessageBar.Height = 47;
            f.Controls.Add(MessageBar);

            BuildLogin(Screen(f, "login"));
            BuildJobs(Screen(f, "jobs"));
            BuildDetail(Screen(f, "detail"));
            BuildBinOn(Screen(f, "binon"));
            BuildBinOff(Screen(f, "binoff"));
            BuildTip(Screen(f, "tip"));
            BuildFuel(Screen(f, "fuel"));
            BuildSign(Screen(f, "sign"));
            BuildPayment(Screen(f, "payment"));
            BuildChecklist(Screen(f, "checklist"));
            ColorScheme.ApplyTo(f);

            uiRLogin.OnLoginSuccess += LoginSuccess;
            RMSLib.AppResponses.rsMsgTruck.MessageReceived += ShowOfficeMessage;
            StartPeripherals();

            _timer = new Timer();
            _timer.Interval = 5000;
            _timer.Tick += (s, e) => Tick();

            tQueue.QueueChanged += SaveRun;
            Resume();
            return f;
        }

        /// <summary>
        /// The queue and the run saved before a restart: a run that can resume goes on where it was left.
        /// </summary>
        private static void Resume()
        {
            tQueue.LoadQueue();
            if (aSession.Restore() && aSession.CanResume)
            {
                aSession.HasActiveSession = true;
                aSession.SetQueue();
                LoginSuccess();
            }
            else
                DisplayForm("login");
        }

        /// <summary>
        /// The run is saved with each change of the queue, so that what was queued and the jobs it tells of survive a restart.
        /// </summary>
        private static void SaveRun()
        {
            if (aSession.HasActiveSession)
                aSession.SaveSession();
        }

        /// <summary>
        /// Bin collection and the under-body weight reports on the truck peripherals.
        /// </summary>
        private static void StartPeripherals()
        {
            try
            {
                Device.Peripheries.InitAll();
                Device.Peripheries.ConnectAll();
                AppVars.BinCollector.Init();
                AppVars.BinCollector.ShouldSelectJob += (s, e) => SelectJob(e.JobNumber);
                AppVars.BinCollector.BinsLifted += (s, e) => RecordLiftedBins(e.LiftedBins);
                UnderbodyWeightReporter.Instance.Scale = Device.Peripheries.Scale;
            }
            catch (Exception ex)
            {
                GenLib.Utils.Log.Add("Peripherals: " + ex.Message, LogSource);
            }
        }

        /// <summary>
        /// Records each lifted bin (a timed-out one only with its arm lift) on the job its tag belongs to, else on the current job: on the
        /// expected bin it matches, or as an unscheduled one. With CompleteJobOnFirstLift the job
        /// counts its lifted bins as serviced and is serviced at its first lift.
        /// </summary>
        private static void RecordLiftedBins(List<AppData.BinCollecting.BinLiftData> plLifted)
        {
            if (fMain != null && fMain.InvokeRequired)
            {
                fMain.BeginInvoke(new Action<List<AppData.BinCollecting.BinLiftData>>(RecordLiftedBins), plLifted);
                return;
            }
            if (!aSession.HasActiveSession)
                return;
            foreach (AppData.BinCollecting.BinLiftData lifted in plLifted)
            {
                // A bin that timed out without an arm lift was never lifted.
                if (lifted.Status == AppData.BinCollecting.BinLiftStatus.TimedOut && !lifted.ArmLifted)
                    continue;
                dStopsRow job = string.IsNullOrEmpty(lifted.JobNumber) ? AppVars.CurrentStop : AppVars.dataStops.FindStop(lifted.JobNumber);
                if (job == null)
                    continue;
                AppData.BinCollecting.BinItem bin = job.FindFirstMatchedBin(lifted);
                if (bin != null)
                    job.LiftBin(bin, lifted);
                else
                    job.LiftUnscheduledBin(lifted);
                if (!Config.Vars.CompleteJobOnFirstLift)
                    continue;
                job.ContainersServiced = job.LiftedBinCount;
                if (!job.JobFinished)
                {
                    if (AppConfig.Residential)
                        job.ResStopServiced();
                    else
                        job.RStopServiced();
                }
            }
            RefreshAllData();
        }

        private static void SelectJob(string psJobNumber)
        {
            if (fMain != null && fMain.InvokeRequired)
            {
                fMain.BeginInvoke(new Action<string>(SelectJob), psJobNumber);
                return;
            }
            if (!aSession.HasActiveSession)
                return;
            AppVars.SelectJob(psJobNumber);
            // The current job's tile shows it at once.
            CurrentList.RefreshData();
        }

        /// <summary>
        /// The job list of the configured application type.
        /// </summary>
        public static JobList CurrentList
        {
            get { return AppConfig.Bulk ? AppVars.BStopsList : (JobList)AppVars.RStopsList; }
        }

        private static void LoginSuccess()
        {
            FatigueManager.LoadAlertsFromAppData();
            // The checklists of the codes the login brought.
            dStaticList.Checklists.Load();
            RefreshAllData();
            aThreads.Start();
            _timer.Start();
            // A driver logging in answers the start-run checklist; the re-login after a tip goes on with the run.
            if (CurrentForm == "login")
                ShowStartRunChecklist();
            else
                DisplayForm("jobs");
        }

        private static FlowLayoutPanel _pnChecklist = null;

        /// <summary>
        /// The start-run checklist of the codes, when there is one, comes before the jobs.
        /// </summary>
        private static void ShowStartRunChecklist()
        {
            while (_pnChecklist.Controls.Count > 0)
                _pnChecklist.Controls[0].Dispose();
            foreach (AppData.Checklist.CheckItemGroup group in dStaticList.Checklists.StartRunChecklist)
                foreach (AppData.Checklist.CheckItem item in group.Items)
                {
                    Checklist.CheckItemControl c = new Checklist.CheckItemControl();
                    c.CheckItem = item;
                    c.ColorScheme = ColorScheme;
                    c.Width = 560;
                    _pnChecklist.Controls.Add(c);
                }
            DisplayForm(_pnChecklist.Controls.Count > 0 ? "checklist" : "jobs");
        }

        /// <summary>
        /// OK sends the answers and goes on to the jobs once every mandatory item is answered.
        /// </summary>
        private static void BuildChecklist(Panel pn)
        {
            _pnChecklist = new FlowLayoutPanel();
            _pnChecklist.Dock = DockStyle.Fill;
            _pnChecklist.FlowDirection = FlowDirection.TopDown;
            _pnChecklist.AutoScroll = true;
            pn.Controls.Add(_pnChecklist);
            Button(Buttons(pn), "OK").Click += (s, e) =>
            {
                ValidationResult r = dStaticList.Checklists.VerifyStartRunChecklist();
                if (r.HasError)
                {
                    aError.Show(r.GetAllErrorMessages(), "Start Run Check List");
                    return;
                }
                rqRunChecklist.SendStartRunChecklist();
                DisplayForm("jobs");
            };
        }

        /// <summary>
        /// An office message (rsMsgTruck has stored and spoken it) shows on the status bar and
        /// flickers until the next one.
        /// </summary>
        private static void ShowOfficeMessage()
        {
            System.Data.DataTable dt = AppVars.dataMsgTruck.DataTable;
            if (dt.Rows.Count == 0)
                return;
            StatusMessage msg = StatusMessageMgr.Global.General;
            msg.AutoUpdate = false;
            msg.Type = GenLib.Utils.StatusMessageType.Warning;
            msg.Text = "Message from Dispatcher: " + dt.Rows[dt.Rows.Count - 1][dMsgTruck.Fields.MsgText.ToString()];
            msg.Flicker = true;
            msg.AutoUpdate = true;
            msg.Update();
        }

        private static Panel Screen(Form f, string psName)
        {
            Panel pn = new Panel();
            pn.Dock = DockStyle.Fill;
            pn.Visible = false;
            f.Controls.Add(pn);
            pn.BringToFront();
            _screens[psName] = pn;
            return pn;
        }

        /// <summary>
        /// A field raises its focus event (a pick list opens on it) once the tap that focused it is handled: a
        /// list shown within the tap's mouse-down left the field holding the mouse under Mono, so every later tap reopened it.
        /// </summary>
        private class TapBox : TextBox
        {
            protected override void OnGotFocus(EventArgs e) { BeginInvoke(new Action(() => base.OnGotFocus(e))); }
        }

        /// <summary>
        /// Lays fields out in rows: a label and its box per row, buttons along the bottom.
        /// </summary>
        private static TextBox Field(Panel pn, string psLabel)
        {
            int y = 8 + (pn.Controls.Count / 2) * 40;
            Label l = new Label();
            l.Text = psLabel;
            l.Location = new Point(8, y + 4);
            l.Size = new Size(160, 24);
            TextBox tb = new TapBox();
            tb.Name = psLabel;
            tb.Location = new Point(176, y);
            tb.Size = new Size(400, 28);
            pn.Controls.Add(l);
            pn.Controls.Add(tb);
            return tb;
        }

        private static FlowLayoutPanel Buttons(Panel pn)
        {
            FlowLayoutPanel fl = new FlowLayoutPanel();
            fl.Dock = DockStyle.Bottom;
            fl.Height = 56;
            pn.Controls.Add(fl);
            return fl;
        }

        private static Button Button(FlowLayoutPanel fl, string psText)
        {
            Button b = new Button();
            b.Text = psText;
            b.Name = psText;
            b.Size = new Size(90, 48);
            fl.Controls.Add(b);
            return b;
        }

        private static void BuildLogin(Panel pn)
        {
            uiRLogin.tbDriverId = Field(pn, "Driver");
            uiRLogin.tbPinNumber = Field(pn, "PIN");
            uiRLogin.tbPinNumber.PasswordChar = '*';
            uiRLogin.tbTruckNo = Field(pn, "Truck");
            uiRLogin.tbOdometer = Field(pn, "Odometer");
            uiRLogin.tbRunDate = Field(pn, "Run date");
            uiRLogin.tbRunDate.Text = "0";
            uiRLogin.cbMaintenance = new CheckBox();
            uiRLogin.cbMaintenance.Text = "Maintenance check done";
            uiRLogin.cbMaintenance.Location = new Point(176, 8 + (pn.Controls.Count / 2) * 40);
            uiRLogin.cbMaintenance.Size = new Size(300, 28);
            pn.Controls.Add(uiRLogin.cbMaintenance);
            FlowLayoutPanel fl = Buttons(pn);
            uiRLogin.bnLogin = Button(fl, "Login");
            uiRLogin.Initialise();
        }

        /// <summary>
        /// The run's job tiles: bulk jobs open their detail screen, regular and residential jobs are
        /// completed, failed and corrected from here.
        /// </summary>
        private static void BuildJobs(Panel pn)
        {
            Panel pnTiles = new Panel();
            pnTiles.Dock = DockStyle.Fill;
            pn.Controls.Add(pnTiles);
            FlowLayoutPanel fl = Buttons(pn);
            JobList list = CurrentList;
            list.InitialiseList(pnTiles, 3, 2, new Font(FontFamily.GenericSansSerif, 10F));
            list.Enabled = true;
            Button(fl, "Prev").Click += (s, e) => CurrentList.PreviousPage();
            Button(fl, "Next").Click += (s, e) => CurrentList.NextPage();
            if (AppConfig.Bulk)
            {
                Button(fl, "Detail").Click += (s, e) => { uiJobDetail.RefreshData(); DisplayForm("detail"); };
                list.RowClicked += () => { uiJobDetail.RefreshData(); DisplayForm("detail"); };
            }
            else
            {
                uiRJobDetail.bnComplete = Button(fl, "Complete");
                uiRJobDetail.bnFail = Button(fl, "Fail");
                uiRJobDetail.bnCorrect = Button(fl, "Correct");
                uiRJobDetail.Initialise();
            }
            Button(fl, "Fuel").Click += (s, e) => { uiFuel.RefreshData(); DisplayForm("fuel"); };
            Button(fl, "Tip").Click += (s, e) => { uiTip.RefreshData(); DisplayForm("tip"); };
        }

        private static void BuildDetail(Panel pn)
        {
            uiJobDetail.tbJobDescription = Field(pn, "Job");
            uiJobDetail.tbJobDescription.Multiline = true;
            uiJobDetail.tbJobDescription.Height = 28;
            uiJobDetail.txtDrvDocketNum = Field(pn, "Docket");
            Label lblNext = new Label();
            lblNext.Location = new Point(8, 100);
            lblNext.Size = new Size(560, 24);
            pn.Controls.Add(lblNext);
            uiJobDetail.lblNextStop = lblNext;
            FlowLayoutPanel fl = Buttons(pn);
            fl.Height = 104;
            uiJobDetail.bnPrev = Button(fl, "Prev");
            uiJobDetail.bnNext = Button(fl, "Next");
            uiJobDetail.bnBinON = Button(fl, "Bin On");
            uiJobDetail.bnBinOFF = Button(fl, "Bin Off");
            uiJobDetail.bnTipStop = Button(fl, "Tip");
            uiJobDetail.bnSign = Button(fl, "Sign");
            uiJobDetail.bnPay = Button(fl, "Pay");
            uiJobDetail.bnJobNote = Button(fl, "Note");
            uiJobDetail.bnJobFail = Button(fl, "Fail");
            uiJobDetail.bnComplete = Button(fl, "Complete");
            uiJobDetail.bnBack = Button(fl, "Back");
            uiJobDetail.Initialise();
            uiJobDetail.Close += () => DisplayForm("jobs");
            uiJobDetail.OnRefreshData += ShowJobDetail;
        }

        /// <summary>
        /// The bulk job's text, its docket number and its to-dos: a button of a move still to be
        /// made shows in the failed colour.
        /// </summary>
        private static void ShowJobDetail()
        {
            dStopsRow stop = AppVars.CurrentStop;
            uiJobDetail.tbJobDescription.Text = stop == null ? "" : stop.BHeaderDetailed();
            uiJobDetail.txtDrvDocketNum.Text = stop == null ? "" : stop.DriverDocketNum;
            Todo(uiJobDetail.bnBinON, uiJobDetail.TodoBinOn);
            Todo(uiJobDetail.bnBinOFF, uiJobDetail.TodoBinOff);
            Todo(uiJobDetail.bnTipStop, uiJobDetail.TodoTipStop);
            Todo(uiJobDetail.bnSign, uiJobDetail.TodoSignature);
            Todo(uiJobDetail.bnPay, uiJobDetail.TodoPayment);
        }

        private static void Todo(Control pc, bool pbTodo)
        {
            pc.BackColor = pbTodo ? ColorScheme.Failed : ColorScheme.Button;
        }

        private static void BuildBinOn(Panel pn)
        {
            uiBinOn.tbJobDescription = Field(pn, "Job");
            uiBinOn.tbLocation = Field(pn, "Location");
            uiBinOn.tbBinType = Field(pn, "Bin type");
            uiBinOn.tbSerial = Field(pn, "Serial");
            FlowLayoutPanel fl = Buttons(pn);
            uiBinOn.bnSave = Button(fl, "Save");
            uiBinOn.bnCancel = Button(fl, "Cancel");
            uiBinOn.Initialise();
            uiBinOn.Close += BackFromJobScreen;
        }

        private static void BuildBinOff(Panel pn)
        {
            uiBinOff.tbJobDescription = Field(pn, "Job");
            uiBinOff.tbLocation = Field(pn, "Location");
            uiBinOff.tbBinType = Field(pn, "Bin type");
            uiBinOff.tbSerial = Field(pn, "Serial");
            FlowLayoutPanel fl = Buttons(pn);
            uiBinOff.bnSave = Button(fl, "Save");
            uiBinOff.bnCancel = Button(fl, "Cancel");
            uiBinOff.Initialise();
            uiBinOff.Close += BackFromJobScreen;
        }

        private static void BuildTip(Panel pn)
        {
            uiTip.lblTitle = new Label { Location = new Point(600, 8), Size = new Size(180, 24) };
            pn.Controls.Add(uiTip.lblTitle);
            uiTip.tbLocation = Field(pn, "Tip site");
            uiTip.tbWTUOM = Field(pn, "Waste/UOM");
            uiTip.tbWeightIn = Field(pn, "Weight in");
            uiTip.tbWeightOut = Field(pn, "Weight out");
            uiTip.tbWeightIn.TextChanged += uiTip.tbWeightIn_TextChanged;
            uiTip.tbWeightOut.TextChanged += uiTip.tbWeightOut_TextChanged;
            uiTip.tbNetWeight = Field(pn, "Net weight");
            uiTip.tbDocketNumber = Field(pn, "Docket");
            uiTip.tbOdometer = Field(pn, "Odometer");
            FlowLayoutPanel fl = Buttons(pn);
            uiTip.bnFirst = Button(fl, "First");
            uiTip.bnPrev = Button(fl, "Prev");
            uiTip.bnNext = Button(fl, "Next");
            uiTip.bnLast = Button(fl, "Last");
            uiTip.bnNew = Button(fl, "New");
            uiTip.bnSave = Button(fl, "Save");
            uiTip.bnCancel = Button(fl, "Cancel");
            uiTip.bnBack = Button(fl, "Back");
            uiTip.HasNavigation = true;
            uiTip.Initialise();
            uiTip.Close += BackFromJobScreen;
        }

        private static void BuildFuel(Panel pn)
        {
            uiFuel.lblTitle = new Label { Location = new Point(600, 8), Size = new Size(180, 24) };
            pn.Controls.Add(uiFuel.lblTitle);
            uiFuel.tbRecNo = Field(pn, "Record");
            uiFuel.tbDateTime = Field(pn, "Time");
            uiFuel.tbLocation = Field(pn, "Location");
            uiFuel.tbOdometer = Field(pn, "Odometer");
            uiFuel.tbLitres = Field(pn, "Litres");
            uiFuel.tbCost = Field(pn, "Cost");
            uiFuel.tbReceipt = Field(pn, "Receipt");
            FlowLayoutPanel fl = Buttons(pn);
            uiFuel.bFirst = Button(fl, "First");
            uiFuel.bPrev = Button(fl, "Prev");
            uiFuel.bNext = Button(fl, "Next");
            uiFuel.bLast = Button(fl, "Last");
            uiFuel.bNew = Button(fl, "New");
            uiFuel.bSave = Button(fl, "Save");
            uiFuel.bCancel = Button(fl, "Cancel");
            uiFuel.bBack = Button(fl, "Back");
            uiFuel.Initialise();
            uiFuel.Close += () => DisplayForm("jobs");
        }

        private static void BuildSign(Panel pn)
        {
            uiSign.tbJobDescription = Field(pn, "Job");
            Panel pnSig = new Panel();
            pnSig.Location = new Point(8, 48);
            pnSig.Size = new Size(560, 240);
            pn.Controls.Add(pnSig);
            uiSign.pnSignature = pnSig;
            FlowLayoutPanel fl = Buttons(pn);
            uiSign.bnOK = Button(fl, "OK");
            uiSign.bnClear = Button(fl, "Clear");
            uiSign.bnCancel = Button(fl, "Cancel");
            uiSign.Initialise();
            uiSign.Close += BackFromJobScreen;
        }

        private static void BuildPayment(Panel pn)
        {
            uiPayment.tbMethod = Field(pn, "Method");
            uiPayment.tbAmount = Field(pn, "Amount");
            uiPayment.tbReference = Field(pn, "Reference");
            FlowLayoutPanel fl = Buttons(pn);
            uiPayment.bnSave = Button(fl, "Save");
            uiPayment.bnCancel = Button(fl, "Cancel");
            uiPayment.Initialise();
            uiPayment.Close += BackFromJobScreen;
        }

        /// <summary>
        /// A screen opened from a bulk job returns to its detail, otherwise to the job tiles.
        /// </summary>
        private static void BackFromJobScreen()
        {
            if (AppConfig.Bulk && AppVars.CurrentStop != null)
            {
                uiJobDetail.RefreshData();
                DisplayForm("detail");
            }
            else
                DisplayForm("jobs");
        }

        #endregion
    }
}
