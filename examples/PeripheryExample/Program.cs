/*
 * Loads the settings store from the config file named on the command line (a config.V2.json or a
 * legacy config.xml.txt), starts the truck peripherals (Device.Peripheries) and prints their events
 * - RFID tags, arm lifts, hopper switches, GPS fixes, moving/stopped, weights, status changes and
 * errors - until Ctrl+C. When a sensor is on the keyboard, a small window takes its F-keys.
 * Usage: mono PeripheryExample.exe <config file>
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GenLib;
using GenLib.Configuration;
using GenLib.Periphery;
using GenLib.Utils;

namespace PeripheryExample
{
    /// <summary>
    /// Every peripheral event handler below writes its line through Print, which stamps the time
    /// and writes under one lock.
    /// </summary>
    static class Program
    {
        static readonly object s_lock = new object();
        /// <summary>
        /// Holds the text of the last weight printed, and WeightUpdated prints only when a new
        /// reading's text differs from it, so a steady weight appears once. It starts null, so the
        /// first reading is printed.
        /// </summary>
        static string s_lastWeight;

        static void Print(string format, params object[] args)
        {
            // The local time goes first as HH:mm:ss, so a stop prints like "14:05:09 Stopped".
            lock (s_lock) Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + string.Format(format, args));
        }

        [STAThread]
        static int Main(string[] args)
        {
            // Exit code 2 covers both a wrong argument count and a file that does not exist, and
            // it returns before any file beside the program is deleted or copied.
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.WriteLine("Usage: PeripheryExample <config file (config.V2.json or config.xml.txt)>");
                return 2;
            }
            // The store reads its files beside the program; the given one takes their place.
            foreach (string name in new[] { "config.V2.json", "config_Last_Working.v2.json", "config.xml.txt", "config_Last_Working.xml.txt" })
                File.Delete(General.CodePath + name);
            // A file whose first non-blank character is '<' is treated as the legacy XML format;
            // anything else is copied as the JSON one.
            bool xml = File.ReadAllText(args[0]).TrimStart().StartsWith("<");
            // File.Copy without overwrite throws if the target already exists, so the deletions
            // above must run first.
            File.Copy(args[0], General.CodePath + (xml ? "config.xml.txt" : "config.V2.json"));
            Print("Settings loaded: {0}", Config.LoadConfig());

            PeripheryManager p = Device.Peripheries;
            p.ArmLifted += (s, e) => Print("Arm lifted: {0} (count {1}, waste type \"{2}\") at {3}", e.Sensor.GetDescString(), e.Sensor.LiftCount, e.WasteType, e.Location);
            p.HopperSwitched += (s, e) => Print("Hopper switched: {0} (count {1}) at {2}", e.Sensor.GetDescString(), e.Sensor.LiftCount, e.Location);
            // The sender is cast to ArmLiftSensor and the arguments to StatusChangedEventArgs;
            // objects of any other type would throw InvalidCastException inside the handler.
            p.ArmLiftSensorStatusChanged += (s, e) => Print("Arm-lift sensor {0}: {1}", ((ArmLiftSensor)s).GetDescString(), ((StatusChangedEventArgs)e).NewStatus);
            p.HopperSwitchSensorStatusChanged += (s, e) => Print("Hopper sensor {0}: {1}", ((ArmLiftSensor)s).GetDescString(), ((StatusChangedEventArgs)e).NewStatus);
            p.ArmLiftSensorError += (s, e) => Print("Arm-lift sensor error: {0}", e.ErrorMessage);
            p.HopperSwitchSensorError += (s, e) => Print("Hopper sensor error: {0}", e.ErrorMessage);
            p.InitAll();

            // The reader and scale are checked for null only after InitAll, and their handlers are
            // attached then, still before ConnectAll; GPS is used with no such check.
            if (p.RfidReader != null)
            {
                p.RfidReader.StatusChanged += (s, e) => Print("RFID reader {0}: {1}", p.RfidReader.ConnDescription, p.RfidReader.Status);
                // TagsAdded lists only this update's new tags, while the second list shows the
                // reader's whole current TagList by TagID.
                p.RfidReader.TagListUpdated += (s, e) => Print("RFID tags added: [{0}], in list: [{1}]",
                    string.Join(", ", e.TagsAdded), string.Join(", ", p.RfidReader.TagList.Select(t => t.TagID)));
            }
            if (p.Scale != null)
            {
                p.Scale.StatusChanged += (s, e) => Print("Scale: {0}", e.NewStatus);
                p.Scale.WeightUpdated += (s, e) =>
                {
                    string text = e.Weight.ToString();
                    if (text == s_lastWeight) return;
                    s_lastWeight = text;
                    Print("Weight: {0}", text);
                };
            }
            var gps = p.GPS;
            gps.StatusChanged += (s, e) => Print("GPS: {0}", e.Status);
            // F6 prints six decimals of latitude and longitude, speed has one decimal, and heading
            // is whole degrees.
            gps.LocationUpdated += (s, e) => Print("GPS fix: {0:F6}, {1:F6}, speed {2:F1} km/h, heading {3:F0}", e.Location.Latitude, e.Location.Longitude, e.Location.Speed, e.Location.Track);
            gps.StartMoving += (s, e) => Print("Moving");
            gps.Stopped += (s, e) => Print("Stopped");
            gps.SignalLost += (s, e) => Print("GPS signal lost");
            gps.ErrorOccured += (s, e) => Print("GPS error: {0}", e.GetException().Message);

            p.ConnectAll();
            Print("Peripherals started; Ctrl+C ends.");

            // True when any arm-lift or hopper-switch sensor takes its data from a
            // KeyboardDataProvider; only then is the window below shown to receive its F-keys.
            bool keyboard = p.ArmLiftSensors.Concat(p.HopperSwitchSensors).Any(x => x.DataProvider is KeyboardDataProvider);
            // Only the console path waits on done; the window path ends when Application.Run
            // returns.
            var done = new ManualResetEvent(false);
            Form window = null;
            Console.CancelKeyPress += (s, e) =>
            {
                // Cancelling keeps the process alive after Ctrl+C, so Main goes on to DisposeAll
                // and prints "Stopped." instead of ending at once.
                e.Cancel = true;
                done.Set();
                // The handler runs on another thread, so the window is closed on its own thread
                // through BeginInvoke; without a window, only done is set.
                if (window != null) window.BeginInvoke(new Action(window.Close));
            };
            if (keyboard)
            {
                window = new Form { Text = "PeripheryExample", Width = 360, Height = 80 };
                window.Controls.Add(new Label { Text = "Press the sensors' F-keys here.", Dock = DockStyle.Fill });
                // Run blocks until the window closes, either by Ctrl+C or by the user closing it.
                Application.Run(window);
            }
            else done.WaitOne();

            // Both ways of waiting end here, so the peripherals are disposed once whichever way
            // the run was stopped.
            p.DisposeAll();
            Print("Stopped.");
            return 0;
        }
    }
}
