/*
 * The status bar's system menu: Jobs, Fuel Stops and Tips open their screens on the main form,
 * Tools > Report shows the run summary, Tools > Diagnostics the state of the session, the queue
 * and the truck peripherals, and Exit asks for the unlock code before the terminal closes.
 */
using System;
using System.Text;
using GenLib;
using GenLib.ElvoRix;
using RMSLib.App;

namespace RMSLib.AppUI
{
    public partial class MessageBarAdv
    {
        private void WireSystemMenu()
        {
            jobsToolStripMenuItem.Click += (s, e) => { if (aSession.HasActiveSession) uiMain.DisplayForm("jobs"); };
            fuelStopsToolStripMenuItem.Click += (s, e) => { if (aSession.HasActiveSession) { uiFuel.RefreshData(); uiMain.DisplayForm("fuel"); } };
            tipsToolStripMenuItem.Click += (s, e) => { if (aSession.HasActiveSession) { uiTip.RefreshData(); uiMain.DisplayForm("tip"); } };
            reportToolStripMenuItem.Click += (s, e) => piMessage.Show(AppVars.SummaryInfo(), "Report");
            diagnosticsToolStripMenuItem.Click += (s, e) => piMessage.Show(Diagnostics(), "Diagnostics");
            exitToolStripMenuItem.Click += (s, e) => uiMain.Exit();
        }

        private static string Diagnostics()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Device: " + Device.DeviceId);
            sb.AppendLine("Logged in: " + (aSession.HasActiveSession ? aSession.DriverID + " / " + aSession.TruckNumber : "no"));
            sb.AppendLine("Queued requests: " + GenLib.Threads.tQueue.RequestCount);
            var p = Device.Peripheries;
            sb.AppendLine("GPS: " + (p.GPS != null ? p.GPS.Status.ToString() : "none"));
            sb.AppendLine("RFID reader: " + (p.RfidReader != null ? p.RfidReader.Status.ToString() : "none"));
            sb.AppendLine("Scale: " + (p.Scale != null ? p.Scale.Status.ToString() : "none"));
            return sb.ToString();
        }
    }
}
