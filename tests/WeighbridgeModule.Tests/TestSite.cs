using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GenLib.Utils;
using Newtonsoft.Json.Linq;
using WeighbridgeModule.Config;
using WeighbridgeModule.Model;
using WeighbridgeModule.Model.DownloadManager;
using WeighbridgeModule.Repository;
using WeighbridgeModule.ViewModel;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WeighbridgeModule.Tests
{
    /// <summary>
    /// One weighbridge site for a test: the program's data folder (~/.config under a temporary XDG_CONFIG_HOME,
    /// one for the whole run since the local database stays open, emptied for each test), settings pointing at
    /// a fresh copy of the server stand-in's seed data (stubs/DalvariaApi/data), and logins through
    /// LoginViewModel as the login screen does.
    /// </summary>
    internal sealed class TestSite : IDisposable
    {
        public const string User = "operator", Password = "weigh123";

        private static readonly string Root = Path.Combine(Path.GetTempPath(), "WeighbridgeTests-" + Guid.NewGuid().ToString("N"));
        private readonly List<MainViewModel> _loggedIn = new List<MainViewModel>();
        private static readonly ConditionalWeakTable<Session, ManualResetEventSlim> s_firstUploadPassEnded = new ConditionalWeakTable<Session, ManualResetEventSlim>();

        public string ServerFolder { get; } = Path.Combine(Root, "server-" + Guid.NewGuid().ToString("N"));
        public string ServerUrl => new Uri(ServerFolder + "/").AbsoluteUri;

        static TestSite()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Directory.CreateDirectory(Program.AppDataPath);
            EventHandler cleanUp = (s, e) =>
            {
                // The database stays open: a logged-off session's upload timer may still fire while the
                // domain unloads, and a closed connection there threw into xunit's exit (the run hung).
                try { Directory.Delete(Root, true); } catch (IOException) { }
            };
            AppDomain.CurrentDomain.DomainUnload += cleanUp;
            AppDomain.CurrentDomain.ProcessExit += cleanUp;
        }

        public TestSite(Action<string> editServerData = null)
        {
            string seed = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(seed, "stubs", "DalvariaApi", "data"))) seed = Path.GetDirectoryName(seed);
            Directory.CreateDirectory(ServerFolder);
            foreach (string file in Directory.GetFiles(Path.Combine(seed, "stubs", "DalvariaApi", "data")))
                File.Copy(file, Path.Combine(ServerFolder, Path.GetFileName(file)));
            editServerData?.Invoke(ServerFolder);

            SetProgramField("_settings", new Settings());
            SetProgramField("_installationSettings", new InstallationSettings { ServerUrl = ServerUrl, Company = "DEMO", SiteNumber = "400.0" });
            Assert(SQLiteDb.Init(), "database opens");
            SessionRepository.Clear();
            File.Delete(Path.Combine(Program.AppDataPath, "TicketNum.dat"));
            File.Delete(Path.Combine(Program.AppDataPath, "LastUser.xml"));
        }

        private static void SetProgramField(string name, object value)
        {
            typeof(Program).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        private static void Assert(bool condition, string what)
        {
            if (!condition) throw new InvalidOperationException("Test set-up failed: " + what);
        }

        public async Task<LoginAsyncResult> LoginAsync(string user = User, string password = Password)
        {
            LoginAsyncResult result = await new LoginViewModel().LoginAsync(user, password);
            if (result.SessionViewModel != null)
            {
                _loggedIn.Add(result.SessionViewModel);
                WatchUploadPasses(result.SessionViewModel.Session);
            }
            return result;
        }

        /// <summary>
        /// Notes, from the login on, when the session's upload passes end (for WaitForFirstUploadPass).
        /// </summary>
        public static void WatchUploadPasses(Session session)
        {
            ManualResetEventSlim passEnded = s_firstUploadPassEnded.GetValue(session, s => new ManualResetEventSlim());
            session.UploadStatusChanged += (s, e) => { if (!e.InProgress) passEnded.Set(); };
        }

        /// <summary>
        /// The session's first upload pass starts a second after login and saves its own copy of each ticket it
        /// uploaded, over a change saved meanwhile; a test that saves a ticket and changes it again waits for it here.
        /// The pass's status events may come through a form of this thread, which is pumped meanwhile.
        /// </summary>
        public static void WaitForFirstUploadPass(Session session)
        {
            ManualResetEventSlim passEnded = s_firstUploadPassEnded.GetValue(session, s => new ManualResetEventSlim());
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!passEnded.IsSet && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert(passEnded.IsSet, "the session's first upload pass ends");
        }

        public async Task<Session> LoginAndDownloadAsync()
        {
            Session session = (await LoginAsync()).SessionViewModel.Session;
            WaitForDownloads(session);
            return session;
        }

        /// <summary>
        /// Waits until no download of the session is pending or running.
        /// </summary>
        public static void WaitForDownloads(Session session, params string[] names)
        {
            Func<DatasetDownloadTask, bool> busy = t => (names.Length == 0 || names.Contains(t.Name))
                && (t.Status == DownloadStatus.Pending || t.Status == DownloadStatus.Downloading);
            DateTime end = DateTime.Now.AddSeconds(60);
            while (session.DownloadManager.Items.Any(busy) && DateTime.Now < end) Thread.Sleep(20);
        }

        public static DatasetDownloadTask Task(Session session, string name)
        {
            return session.DownloadManager.Items.Single(t => t.Name == name);
        }

        public void MakeServerUnreachable()
        {
            Directory.Move(ServerFolder, ServerFolder + "-down");
        }

        /// <summary>
        /// Changes one entity or data file of the server copy.
        /// </summary>
        public static void EditJson(string folder, string file, Action<JToken> edit)
        {
            string path = Path.Combine(folder, file);
            JToken json = JToken.Parse(File.ReadAllText(path));
            edit(json);
            File.WriteAllText(path, json.ToString());
        }

        /// <summary>
        /// Logs off as the main window does, and waits for the cancelled downloads to end. A logged-off session goes
        /// on uploading the local tickets (the login screen shows how far); its next pass is put off here, since the
        /// next test's tickets share the local database but belong to another server.
        /// </summary>
        public void LogOff(MainViewModel vm)
        {
            _loggedIn.Remove(vm);
            vm.LogOff();
            WaitForDownloads(vm.Session);
            vm.Session.StartUploadModifiedTickets(int.MaxValue / 1000);
        }

        public void Dispose()
        {
            foreach (MainViewModel vm in _loggedIn.ToList()) LogOff(vm);
        }

        /// <summary>
        /// Mono's WindowsFormsSynchronizationContext posts through one control, made on the first thread that used
        /// Windows Forms in the process (a program's only UI thread); tests run on more threads than one.
        /// </summary>
        internal static void TakeWindowsFormsContext()
        {
            var control = new Control();
            IntPtr handle = control.Handle;
            typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, control);
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        /// <summary>
        /// ThreadMarshaller keeps the first UI thread it sees; each test's window runs on the test's own thread.
        /// </summary>
        internal static void ForgetUiThread()
        {
            typeof(ThreadMarshaller).GetField("s_uiContext", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(ThreadMarshaller).GetField("s_uiThreadId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
        }
    }
}
