/*
 * Downloads the whole waste inventory in a single service call on the task's worker thread and
 * saves it to the session repository. Failures are retried after a pause until a cap is reached.
 */
using GenLib.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using WeighbridgeModule.Repository;

namespace WeighbridgeModule.Model.DownloadManager
{
    class WasteInventoryDatasetDownloader : DatasetDownloadTask
    {
        public Session Session { get; private set; }

        public WasteInventoryDatasetDownloader(Session session)
        {
            // Always re-downloads; a setting of 15 minutes gives 900 seconds.
            this.AutoReDownload = true;
            this.AutoReDownloadIntervalSec = Program.Settings.WasteInventoryAutoDownloadIntervalMin * 60;
            Session = session;

            // DoWork is an Action property that is null by default, so after += it holds just this
            // method.
            DoWork += DownloadWasteInventory;
        }

        private void DownloadWasteInventory()
        {
            // Stops before any service call if CancelDownload has already been requested.
            if (Worker.CancellationPending)
                return; // Cancelled.

            // Downloading all data
            Logger.Info(LogSource, "Downloading Waste Inventory from server...");
            var startDownloadTime = DateTime.Now;
            int totalDownloaded = 0;
            int failedTimes = 0;

            const int failMax = 10;
            const int failSleepSec = 5;
            // Each pass makes one full request; a success saves the items and returns, so the loop
            // repeats only after failures.
            while (!Worker.CancellationPending)
            {
                List<WasteInventory> items = null;

                string error = null;
                try
                {
                    items = Session.Service.GetWasteInventory();
                }
                catch (Exception exp)
                {
                    // Never reset, because the first success ends the method.
                    failedTimes++;
                    error = exp.Message;

                    // Alert user filed attempted
                    var msg = string.Format("Error: \"{0}\". Retry in {1} sec... ({2}/{3})", error, failSleepSec, failedTimes, failMax);
                    Logger.Error(LogSource, msg);
                    ReportProgress(msg, -1);
                }

                // Too many attempts
                if (failedTimes >= failMax)
                {
                    Logger.Error(LogSource, string.Format("Failed too many times ({0} of {1}), aborting.", failedTimes, failMax));
                    // The exception reaches OnWorkerRunCompleted, which sets Warning if an earlier
                    // download completed and ErrorOccured otherwise. Ten failures take at least 45
                    // s of sleep, since the tenth failure throws before sleeping.
                    throw new ApplicationException(string.Format("Failed {0} times: {1}", failedTimes, error));
                }

                // Cancelled ?
                if (Worker.CancellationPending)
                    break;

                // Still good
                if (error != null)
                {
                    // The sleep is not interrupted by cancellation; the next loop check sees it.
                    System.Threading.Thread.Sleep(failSleepSec * 1000);
                    continue;
                }

                // Merge into repository
                SessionRepository.SaveWasteInventory(items);

                // DoGetDownloadedCount is not set, so this value stands after completion.
                DownloadedCount = items.Count;

                // Report progress
                ReportProgress(string.Format("Downloaded {0} items...", DownloadedCount), -1);

                // Done
                return;
            }

            // Reached only once cancellation has stopped the loop.
            var span = DateTime.Now - startDownloadTime;
            if (Worker.CancellationPending)
            {
                Logger.Info(LogSource, string.Format("Download cancelled, {0} Waste Inventory downloaded, took {1:0.0} sec.", totalDownloaded, span.TotalSeconds));
            }
            else
            {
                Logger.Info(LogSource, string.Format("Download aborted for unknown reason, {0} Waste Inventory downloaded, took {1:0.0} sec.", totalDownloaded, span.TotalSeconds));
            }
        }

        private static readonly string LogSource = "WasteInventoryDatasetDownloader";
    }
}
