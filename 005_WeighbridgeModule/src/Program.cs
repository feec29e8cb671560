/*
 * Starts the desktop weighbridge application. Main sets up crash reporting and logging, then
 * requests DPI awareness. If another instance is already running, it brings that instance forward
 * and exits. Otherwise Init prepares the data folder, copies files from the older data folder
 * once, loads or creates the two XML settings files, registers cleanup folders and initializes the
 * local SQLite database. Only then does MainForm run inside a using block on Device.Instance. The
 * loaded settings live in static fields behind read-only properties, so they are null until
 * LoadSettings has run, and SaveSettings writes both files back.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GenLib.Utils;
using Newtonsoft.Json;
using WeighbridgeModule.Config;
using WeighbridgeModule.JasperPrinting;
using WeighbridgeModule.Repository;

namespace WeighbridgeModule
{
    static class Program
    {
        /// <summary>
        /// Tag passed with every Logger call in this class.
        /// </summary>
        static readonly string LogSource = "Program";


        /// <summary>
        /// Both names are relative to AppDataPath; CopyFilesFromOlderVersion also looks for them
        /// under AppDataPathOld.
        /// </summary>
        static readonly string _settingFilename = "Settings.xml";
        static readonly string _installationSettingFilename = "Installation.xml";
        /// <summary>
        /// Assigned by LoadSettings; UpdateLogLevel and ScaleView's data rely on it being set
        /// before use.
        /// </summary>
        static Settings _settings;
        static InstallationSettings _installationSettings;
        

        [DllImport("user32.dll")]
        static extern bool SetProcessDPIAware();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            CrashReporter.Init("YOUR-CRASH-REPORTER-APP-ID");
            CrashReporter.TrackEvent("PROGRAM STARTED");
            CrashReporter.Setup();

            var appVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // The empty entry separates this run from the previous one in the log.
            Logger.Info(LogSource, "");
            Logger.Info(LogSource, $"========================== Program started (ver {appVersion}) ==========================");
            Logger.Info(LogSource, $"OS Version Platform: {Environment.OSVersion.Platform.ToString()}");
            Logger.Info(LogSource, $"OS Version VersionString: {Environment.OSVersion.VersionString}");

            Logger.Info(LogSource, $"Targetting Framework: {AppDomain.CurrentDomain.SetupInformation.TargetFrameworkName}");
            // DPI awareness is only requested on Windows, OS major version 6 or later, where that
            // call exists.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6) {
                SetProcessDPIAware(); 
            }

            // The duplicate process returns before Init, so it never touches the settings files or
            // the database.
            if (SingleApplication.IsAlreadyRunning())
            {
                Logger.Info(LogSource, "========================== Program ended because another instance is already running. ==========================");
                SingleApplication.SwitchToCurrentInstance();
                return;
            }
            
            // Both calls must come before any window is created; Init can show the first-run
            // ConfigEditor or a message box, so they precede it.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Init returns false when the first-run editor is cancelled or the database fails to
            // initialize; Main then exits without the closing log line.
            if (!Init())
            {
                return;
            }
            
            // The device singleton is disposed once SingleApplication.Run returns, even if it
            // throws.
            using (Device.Instance)
            {
                SingleApplication.Run(new MainForm());
            }

            Logger.Info(LogSource,"========================== Program ended ==========================");
        }

        static void TestPaymentTerminal(){
          SingleApplication.Run(new MainForm());
            return;
        }


        public static string AppDataPath
        {
            // Recomputed on every get from the roaming application data folder.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DalvariaWeighbridgeModule"); }
        }

        public static string AppDataPathOld
        {
            // Read only as the source folder in CopyFile and CopyFolder.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"WeighbridgeTicketManager"); }
        }

        public static string DatabaseFilename
        {
            get
            {
                var version = $"{Assembly.GetExecutingAssembly().GetName().Version}";
                return string.Format("SessionDatabase_{0}.db3", version);
            }
        }
        
        /// <summary>
        /// Order matters: the data folder first, because loading the settings writes into it;
        /// then settings, because the crash reporter user id comes from the installation settings.
        /// </summary>
        static bool Init()
        {
            // create data folder if not exists
            var dataFolder = AppDataPath;
            // CreateDirectory also creates missing parent folders; the Exists check mainly keeps
            // the log line to real creations.
            if (!Directory.Exists(dataFolder))
            {
                Logger.Info(LogSource, $"Creating data folder: {dataFolder}");
                Directory.CreateDirectory(dataFolder);
                
            }

            if (!LoadSettings())
            {
                return false;
            }

            // LoadSettings returns true only after assigning _installationSettings, so this is not
            // null here.
            CrashReporter.SetUserId(_installationSettings.UniqueId);
            
            // Each call registers a folder and file pattern with 30 as the last argument; the data
            // folder root is registered twice, once for database files and once for log files.
            FileCleaner.Instance.SetFolder(AppDataPath + @"\", "SessionDatabase*.*", 30);
            FileCleaner.Instance.SetFolder(AppDataPath + @"\Attachments\", "*.*", 30);
            FileCleaner.Instance.SetFolder(AppDataPath + @"\ArpnImages\", "*.*", 30);
            FileCleaner.Instance.SetFolder(AppDataPath + @"\Dockets\", "*.*", 30);
            FileCleaner.Instance.SetFolder(AppDataPath + @"\ImageRecorded\", "*.*", 30);
            FileCleaner.Instance.SetFolder(AppDataPath + @"\Logs\", "*.TXT*", 30);
            FileCleaner.Instance.SetFolder(AppDataPath + @"\", "log*.TXT*", 30);
           
         
            // init database
            if (!SQLiteDb.Init())
            {
                // The message box has no owner window because no form is open yet.
                const string msg = "Program cannot start due to failing to init local database.";
                Logger.Fatal(LogSource, msg);
                MessageBox.Show(null, msg, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        static void RemoveDatabaseFiles()
        {
            try
            {
                
                var databaseFile = Path.Combine(AppDataPath, DatabaseFilename);
                var newFilename =  Path.GetFileNameWithoutExtension(databaseFile) + DateTime.Now.ToString("_yyyyMMdd_HHmmss");
                var backupFolder = Path.Combine(AppDataPath, @"DbBackup");

                if (!Directory.Exists(backupFolder))
                {
                    Directory.CreateDirectory(backupFolder);
                }

                var newLocation = Path.Combine(backupFolder, newFilename);

                File.Move(databaseFile, newLocation);
            }
            catch (Exception ex)
            {
                Logger.Warn(LogSource, $"Failed to remove database files: {ex.Message}");
                // The warning is logged, then the original exception goes on to the caller with
                // its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Never overwrites: copies only when the target is missing and the source exists.
        /// </summary>
        static void CopyFile(string filename)
        {
            var target = Path.Combine(AppDataPath, filename);
            if (File.Exists(target))
            {
                return;
            }

            var source = Path.Combine(AppDataPathOld, filename);
            if (File.Exists(source))
            {
                Logger.Info(LogSource, $"Copying {source} to {target}...");
                File.Copy(source, target);
            }
            else
            {
                Logger.Info(LogSource, $"File already exists: {target}");
            }
        }

        /// <summary>
        /// Copies only top-level files (GetFiles is not recursive) and keeps any file already in
        /// the target folder.
        /// </summary>
        static void CopyFolder(string folderName)
        {
            var sourceFolder = Path.Combine(AppDataPathOld, folderName);
            if (!Directory.Exists(sourceFolder))
            {
                return;
            }

            var targetFolder = Path.Combine(AppDataPath, folderName);
            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
            }

            foreach (var sf in Directory.GetFiles(sourceFolder))
            {
                var tf = Path.Combine(targetFolder, Path.GetFileName(sf));
                if (File.Exists(tf))
                {
                    Logger.Info(LogSource, $"File already exists: {tf}");
                    continue;                    
                }

                Logger.Info(LogSource, $"Copying {sf} to {tf}...");
                File.Copy(sf,tf);
            }
        }
        
        /// <summary>
        /// The marker file is written only after all copies succeed, so an exception thrown by any
        /// copy leaves no marker and the copy is tried again on the next start.
        /// </summary>
        static void CopyFilesFromOlderVersion()
        {
            var copied = Path.Combine(AppDataPath, "copied.txt");
            if (File.Exists(copied))
            {
                return;
            }

            Logger.Info(LogSource, $"Trying to copy files from old data folder: {AppDataPathOld}");

            CopyFile(_settingFilename);
            CopyFile(_installationSettingFilename);
            CopyFile("LastUser.xml");

            CopyFolder(DocketPdfBuilder.JasperFilesFolderName);
            CopyFolder("SoundFiles");

            // The stream returned here is disposed at once, so the marker file is not left open.
            File.CreateText(copied).Dispose();
        }

        /// <summary>
        /// Returns false only when the first-run editor is closed without OK.
        /// </summary>
        static bool LoadSettings()
        {
            var isFirstRun = false;

            // Runs before loading, so the Settings.xml and Installation.xml copied from the old
            // folder are the ones read.
            CopyFilesFromOlderVersion();

            // load settings
            var pt = Path.Combine(AppDataPath, _settingFilename);
            _settings = XmlFileHelper.LoadFromXml<Settings>(pt);
            // A null result is treated as a first run: defaults are created and the editor will be
            // shown.
            if (_settings == null)
            {
                Logger.Info(LogSource, $"Creating {pt}...");
                _settings = new Settings();
                isFirstRun = true;
            }
            
            // fix scale index
            if (_settings.Scales != null && _settings.Scales.Count > 0)
            {
                // Renumbers scales by list position, starting at 1: three scales get 1, 2 and 3
                // whatever was stored. ScaleView displays this Index.
                for (int i = 0; i < _settings.Scales.Count; ++i)
                {
                    _settings.Scales[i].Index = i + 1;
                }
            }            

            pt = Path.Combine(AppDataPath, _installationSettingFilename);
            _installationSettings = XmlFileHelper.LoadFromXml<InstallationSettings>(pt);
            if (_installationSettings == null)
            {
                Logger.Info(LogSource, $"Creating {pt}...");
                _installationSettings = new InstallationSettings();
                isFirstRun = true;
            }
            

            // Applies VerboseLog from the loaded file before the editor opens; SaveSettings
            // applies it again after edits.
            UpdateLogLevel();

            if (isFirstRun)
            {
                // The editor receives the same objects and edits them in place. If either file was
                // missing, it shows both, and OK writes both files.
                using (var fsForm = new ConfigEditor {Settings = _settings, InstallationSettings = _installationSettings})
                {
                    if (fsForm.ShowDialog() == DialogResult.OK)
                    {
                        SaveSettings();
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Expects LoadSettings to have assigned both fields; it writes whatever the properties
        /// currently hold.
        /// </summary>
        public static void SaveSettings()
        {
            XmlFileHelper.SaveToXml(Path.Combine(AppDataPath, _settingFilename), Settings);
            XmlFileHelper.SaveToXml(Path.Combine(AppDataPath, _installationSettingFilename), InstallationSettings);
            
            UpdateLogLevel();
        }

        static void UpdateLogLevel()
        {
            Logger.DebugEnabled = _settings.VerboseLog;
        }

        public static Settings Settings{get { return _settings; }}
        public static InstallationSettings InstallationSettings { get { return _installationSettings; } }
    }
}
