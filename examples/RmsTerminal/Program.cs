/*
 * The in-truck route terminal: loads the settings store from the config file named on the command
 * line (a config.V2.json or a legacy config.xml.txt) and the device id from device.txt beside the
 * program, sets the application type (B bulk, R regular, S residential), makes this program GenLib's
 * main assembly, loads the code lists saved by an earlier run and runs the main form of RMSLib's
 * uiMain (login, job tiles, job screens, status bar).
 * Usage: mono RmsTerminal.exe <config file> [B|R|S]
 */
using System;
using System.IO;
using System.Windows.Forms;
using GenLib;
using GenLib.Utils;
using RMSLib;
using RMSLib.AppData;
using RMSLib.AppUI;

namespace RmsTerminal
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.WriteLine("Usage: RmsTerminal <config file (config.V2.json or config.xml.txt)> [B|R|S]");
                return 2;
            }
            // The store reads its files beside the program; the given one takes their place.
            foreach (string name in new[] { "config.V2.json", "config_Last_Working.v2.json", "config.xml.txt", "config_Last_Working.xml.txt" })
                File.Delete(General.CodePath + name);
            bool xml = File.ReadAllText(args[0]).TrimStart().StartsWith("<");
            File.Copy(args[0], General.CodePath + (xml ? "config.xml.txt" : "config.V2.json"));
            Console.WriteLine("Settings loaded: {0}", Config.LoadConfig());
            Console.WriteLine("Device id (device.txt beside the program): {0}", Device.LoadDeviceInfo() ? Device.DeviceId : "none");

            string type = args.Length > 1 ? args[1].ToUpperInvariant() : "R";
            AppConfig.AppType = type == "B" ? AppConfig.AppTypeEnum.Bulk
                : type == "S" ? AppConfig.AppTypeEnum.Residential : AppConfig.AppTypeEnum.Regular;
            GenLib.Environment.MainAssembly = typeof(Program).Assembly;
            dStaticList.Load();

            Application.EnableVisualStyles();
            Application.Run(uiMain.CreateMainForm());
            return 0;
        }
    }
}
