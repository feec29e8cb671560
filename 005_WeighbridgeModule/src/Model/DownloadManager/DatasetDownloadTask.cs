using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using GenLib.Utils;
using WeighbridgeModule.Repository;

namespace WeighbridgeModule.Model.DownloadManager
{
    /// <summary>
    /// Represents a kind of data downloading operation.
    /// </summary>
    class DatasetDownloadTask
    {
        #region ProgressChanged event

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        #endregion

        #region DownloadCountUpdated event

        /// <summary>
        /// -1 means no count is known yet; GetStatusText then leaves the count out.
        /// </summary>
        private int _downloadedCount = -1;

        public event EventHandler DownloadCountUpdated;

        /// <summary>
        /// How many items have been downloaded. For example, when we download 100 customers, this property
        /// will be 100. This can be used to display something like: "100 customers downloaded".
        /// </summary>
        public int DownloadedCount
        {
            get
            {
                return _downloadedCount;
            }
            protected set
            {
                // Setting the same value again raises no DownloadCountUpdated event.
                if (value == _downloadedCount)
                    return;

                _downloadedCount = value;
                if (DownloadCountUpdated != null)
                {
                    DownloadCountUpdated(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Connection parameters

        /// <summary>
        /// How many seconds after each download, the download manager automatically ReDownload this task.<br />
        /// By default it is set to 10 seconds.<br />
        /// <b>Set it to 0 to disable.</b>
        /// </summary>
        public int AutoReDownloadIntervalSec { get; set; } = 10;

        /// <summary>
        /// <b>Local time</b> of latest download trial. Failed trial will also updates this property.
        /// </summary>
        public DateTime LastDownloadAttempt { get; protected set; } = DateTime.MinValue;

        /// <summary>
        /// Minimum download interval, in seconds.
        /// </summary>
        public int DownloadMinInterval { get; set; } = 10;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public DatasetDownloadTask()
        {
        }

        /// <summary>
        /// Name of this task, also used as key to save LastCompletedTime to settings.
        /// </summary>
        public string Name { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Critical items are those who must be successfully downloaded at any cost. For example, container types and waste types are critical data for 
        /// Weighbridge operation. All critical items must be successfully downloaded before the Weighbridge is initialized;
        /// Non-critical data can be downloaded either before Weighbridge initializing or after.
        /// </summary>
        public bool IsCritical { get; set; }

        /// <summary>
        /// True means this dataset has not been successfully downloaded before; False otherwise.
        /// </summary>
        public bool NeverBeenDownloaded
        {
            get
            {
                // Reads settings on every call, so a completion stored by an earlier run counts as
                // downloaded.
                return LastCompletedTime == DateTime.MinValue;
            }
        }

        /// <summary>
        /// Set key string so we can save LastCompletedTime to settings.
        /// </summary>
        private string LastCompletedTimeKey
        {
            get
            {
                // The key is built from Name, so two tasks with the same Name share one stored
                // completion time.
                return string.Format("DatasetDownloadTask.LastCompletedTime.{0}", Name);
            }
        }

        /// <summary>
        /// Time of the latest successful download, stored in settings.
        /// </summary>
        public DateTime LastCompletedTime
        {
            get
            {
                return SessionRepository.GetGenericInfo<DateTime>(LastCompletedTimeKey);
            }
            set
            {
                SessionRepository.SetGenericInfo(LastCompletedTimeKey, value);
            }
        }

        /// <summary>
        /// Contains last error, if any.
        /// </summary>
        public string LastError { get; set; }

        /// <summary>
        /// Custom task can set this delegate to implement actual downloading task. <br />
        /// If not implemented, item status will be set to Completed at once.
        /// </summary>
        public Action DoWork { get; set; }

        /// <summary>
        /// This function must return number of local downloaded items.
        /// This function will be called after DoWork() has finished. The return value will be saved in DownloadedCount.
        /// If not implemented, DownloadedCount will not work.
        /// </summary>
        public Func<int> DoGetDownloadedCount { get; set; }


        /// <summary>
        /// Called by user.
        /// </summary>
        public void StartDownload()
        {
            // A second call while a worker is running does nothing; it does not queue another run.
            if (Status == DownloadStatus.Downloading)
                return;

            // Refuse to DoWork if too soon
            var lastTime = LastCompletedTime;
            // Only a successful completion within DownloadMinInterval (10 sec by default) blocks a
            // new start. A failed attempt does not block a retry.
            if (LastCompletedTime != DateTime.MinValue)
            {
                if ((DateTime.Now - LastCompletedTime).TotalSeconds < DownloadMinInterval)
                {
                    LastError = string.Format("The minimum download interval is {0} seconds, please try again later.", DownloadMinInterval);
                    // A refusal sets ErrorOccured even when cached data exists, so a refused start
                    // can show as an error.
                    Status = DownloadStatus.ErrorOccured;
                    return;
                }
            }

            Status = DownloadStatus.Downloading;
            LastError = null;

            // If no DoWork defined
            if (DoWork == null)
            {
                // If no DoWork defined, set to complete immediately.
                Status = DownloadStatus.Completed;
                return;
            }

            // Create background worker, if not created already
            if (m_worker != null)
            {
                // Replaces the old worker on each run, so the RunWorkerCompleted handler is never
                // attached twice to the same worker.
                m_worker.Dispose();
            }
            m_worker = new BackgroundWorker();
            m_worker.WorkerSupportsCancellation = true;

            m_worker.DoWork += (a, b) =>
            {
                DoWork();   // do work in a separate thread.
                b.Cancel = ((BackgroundWorker)a).CancellationPending;
            };

            // When DoWork finishes
            m_worker.RunWorkerCompleted += OnWorkerRunCompleted;

            // Start
            m_worker.RunWorkerAsync();
        }

        public void CancelDownload()
        {
            if (m_worker != null && m_worker.IsBusy)
            {
                m_worker.CancelAsync();
            }
        }

        /// <summary>
        /// Called when work is complete, successful or not.
        /// </summary>
        private void OnWorkerRunCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the thread that called StartDownload when that thread has a synchronization
            // context; from the timer callback it runs on a thread-pool thread.
            try
            {
                // Get how many items has been downloaded
                if (DoGetDownloadedCount != null)
                {
                    // The count is read before the error check, so a failed run still updates
                    // DownloadedCount from the local table.
                    DownloadedCount = DoGetDownloadedCount.Invoke();
                }

                // Reading Result rethrows any exception raised in DoWork
                var result = e.Result;

                // Done, clear errors
                LastCompletedTime = DateTime.Now;

                LastError = null;
                Status = DownloadStatus.Completed;
            }
            catch (Exception exp)
            {
                exp = Shared.FindInnerMostException(exp);

                Logger.Error(LogSource, string.Format("Error occured: {0}", exp.Message));
                LastError = exp.Message;

                // With cached data from a past success, a failure shows Warning rather than
                // ErrorOccured.
                if (LastCompletedTime > DateTime.MinValue)
                {
                    Status = DownloadStatus.Warning;
                }
                else
                {
                    Status = DownloadStatus.ErrorOccured;
                }
            }

            // Update last download attempt time
            LastDownloadAttempt = DateTime.Now;
        }

        protected BackgroundWorker Worker { get { return m_worker; } }

        public DownloadStatus Status
        {
            get {
                return m_status;
            }
            private set {
                // Setting the same status again raises no StatusChanged event.
                if (m_status == value)
                    return;

                m_status = value;
                if (StatusChanged != null)
                {
                    StatusChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when status changed.
        /// </summary>
        public event EventHandler StatusChanged;

        /// <summary>
        /// If set to True, the download manager re-downloads this dataset periodically,
        /// every AutoReDownloadIntervalSec seconds after the last download attempt.
        /// </summary>
        public bool AutoReDownload { get; set; }

        /// <summary>
        /// Returns status string that can be displayed.
        /// </summary>
        public virtual string GetStatusText()
        {
            switch (Status)
            {
                case DownloadStatus.Pending:
                    return "Pending...";
                case DownloadStatus.Downloading:
                    return "Downloading...";
                case DownloadStatus.Completed:
                    {
                        if (DownloadedCount >= 0)
                        {
                            return string.Format("Downloaded {0} items at {1}", DownloadedCount, LastCompletedTime);
                        }
                        else
                        {
                            return string.Format("Downloaded at {0}", LastCompletedTime);
                        }
                    }
                case DownloadStatus.Warning:
                    return string.Format("Using cached data downloaded at {0}. (Last download failed: {1})", LastCompletedTime, LastError);
                case DownloadStatus.ErrorOccured:
                    return string.Format("Download failed: {0}", LastError);
                default:
                    return "Unknown";
            }
        }

        #region Paged Download helpers

        /// <summary>
        /// Handles paged downloading job.
        /// </summary>
        public delegate List<T> DoDownloadDelegate<T>(int offset, int count, out bool hasMore);

        public delegate void DoSaveDataDelegate<T>(List<T> items);

        /// <summary>
        /// download in chunks
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="doDownloadOnePage"></param>
        /// <param name="doSaveData"></param>
        protected void PagedDownload<T>(DoDownloadDelegate<T> doDownloadOnePage, DoSaveDataDelegate<T> doSaveData)
        {
            // Uses Worker, so it may only be called from DoWork running on this task's background
            // worker.
            if (Worker.CancellationPending)
                return; // Cancelled.

            // Downloading all data
            Logger.Info(LogSource, "Downloading all items from server...");
            var startDownloadTime = DateTime.Now;
            int totalDownloaded = 0;
            // The page size is fixed at 300. Each page asks for the next 300 starting at the
            // running total, e.g. offsets 0, 300, 600.
            int count = 300;   // 300 items per download
            int nextOffset = 0;
            bool hasMore = true;
            int failedTimes = 0;

            const int failMax = 10;
            const int failSleepSec = 5;
            while (!Worker.CancellationPending && hasMore)
            {
                nextOffset = totalDownloaded;

                List<T> items = null;

                string error = null;
                try
                {
                    items = doDownloadOnePage.Invoke(nextOffset, count, out hasMore);
                    failedTimes = 0;
                }
                catch (Exception exp)
                {
                    // The failure counter is reset by each successful page, so 10 failures in a
                    // row end the download.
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
                    // The exception comes out of DoWork and is reported through e.Result in
                    // OnWorkerRunCompleted, which sets Warning or ErrorOccured.
                    throw new ApplicationException(string.Format("Failed {0} times: {1}", failedTimes, error));
                }

                // Cancelled ?
                if (Worker.CancellationPending)
                    break;

                // Still good
                if (error != null)
                {
                    System.Threading.Thread.Sleep(failSleepSec * 1000);
                    continue;
                }

                totalDownloaded += items.Count;

                // An empty page also ends the loop, even when the server says there is more.
                hasMore = (hasMore && items.Count > 0);

                // Merge into repository
                doSaveData(items);
                DownloadedCount = totalDownloaded;

                // Report progress
                ReportProgress(string.Format("Downloaded {0} items...", totalDownloaded), -1);
            }

            var span = DateTime.Now - startDownloadTime;
            if (!hasMore)
            {
                Logger.Info(LogSource, string.Format("All data downloaded, {0} in total, took {1:0.0} sec.", totalDownloaded, span.TotalSeconds));
            }
            else if (Worker.CancellationPending)
            {
                Logger.Info(LogSource, string.Format("Download cancelled, {0} items downloaded, took {1:0.0} sec.", totalDownloaded, span.TotalSeconds));
            }
            else
            {
                Logger.Info(LogSource, string.Format("Download aborted for unknown reason, {0} items downloaded, took {1:0.0} sec.", totalDownloaded, span.TotalSeconds));
            }
        }

        protected void ReportProgress(String msg, int percentage = -1)
        {
            var args = new ProgressChangedEventArgs()
            {
                Message = msg,
                Percentage = percentage
            };

            if (ProgressChanged != null)
            {
                ProgressChanged(this, args);
            }
        }

        #endregion

        private static readonly string LogSource = "DatasetDownloadTask";

        private BackgroundWorker m_worker;
        private DownloadStatus m_status;
    }

    class ProgressChangedEventArgs : EventArgs
    {

        public ProgressChangedEventArgs()
        {
        }

        public string Message { get; set; }

        public int Percentage { get; set; }
    }
}
