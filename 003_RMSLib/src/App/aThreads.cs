/*
 * Runs the terminal's two timer threads (GenLib's tThreads): QueueThread sends the server queue every
 * QueueInterval, then hands the replies to their handlers (aResponses) and offers dispatched jobs and
 * job removals to the driver, on the main form's thread when there is one; GPSThread captures the
 * position every GPSInterval (rqGPS), which also fills the "gps"-tagged requests waiting in the queue.
 * Each run takes up intervals a login has set.
 */
using GenLib.Threads;
using RMSLib.AppRequests;
using RMSLib.AppResponses;
using static GenLib.Config;

namespace RMSLib.App
{
    public class aThreads
    {
        private static readonly object _oLock = new object();
        private static bool _bHandlersSet;

        public static void Start()
        {
            lock (_oLock)
            {
                if (!_bHandlersSet)
                {
                    tThreads.QueueThread.TimerEvent += QueueRun;
                    tThreads.GPSThread.TimerEvent += GPSRun;
                    _bHandlersSet = true;
                }
                tThreads.QueueThread.StartTimer(Vars.QueueInterval, 500);
                tThreads.GPSThread.StartTimer(Vars.GPSInterval, 500);
            }
        }

        public static void Stop()
        {
            tThreads.QueueThread.StopTimer();
            tThreads.GPSThread.StopTimer();
        }

        private static void QueueRun()
        {
            tQueue.SendQueue(false);
            // The replies and the dispatch prompts go to the main form's thread when there is one.
            System.Windows.Forms.Form main = GenLib.Forms.Main.MainForm;
            if (main != null && main.IsHandleCreated && !main.IsDisposed)
                main.BeginInvoke(new System.Windows.Forms.MethodInvoker(HandleReplies));
            else
                HandleReplies();
            tThreads.QueueThread.StartTimer(Vars.QueueInterval, 500);
        }

        private static void HandleReplies()
        {
            try
            {
                aResponses.Process();
                rsIncomingJobs.JobDispatcher();
                rsRemoveJob.RJobDispatcher();
            }
            catch (System.Exception ex)
            {
                GenLib.Utils.Log.Add("Replies failed: " + ex, "Queue");
            }
        }

        private static void GPSRun()
        {
            rqGPS.Capture();
            tThreads.GPSThread.StartTimer(Vars.GPSInterval, 500);
        }
    }
}
