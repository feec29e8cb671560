// Stands in for src/Program.cs while the project builds as a library (Program.cs needs MainForm and the
// settings windows, which come with the start/UI issue). It holds the members of Program that the rest of the
// code reads, copied from Program.cs unchanged, with the same private fields. Drop this file from the build when
// Program.cs joins it.
using System.IO;
using System.Reflection;
using GenLib.Utils;
using WeighbridgeModule.Config;

namespace WeighbridgeModule
{
    static class Program
    {
        static readonly string _settingFilename = "Settings.xml";
        static readonly string _installationSettingFilename = "Installation.xml";
        static Settings _settings;
        static InstallationSettings _installationSettings;

        public static string AppDataPath
        {
            get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"DalvariaWeighbridgeModule"); }
        }

        public static string DatabaseFilename
        {
            get
            {
                var version = $"{Assembly.GetExecutingAssembly().GetName().Version}";
                return string.Format("SessionDatabase_{0}.db3", version);
            }
        }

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
