/*
 * Downloads bookings from the server page by page with a continuation token and stores them
 * through SessionRepository. It runs as the DoWork handler of a DatasetDownloadTask that is set to
 * re-run every 300 seconds. Each request covers bookings dated in the last
 * SearchBookingsInLastDays days and passes the stored LatestUpdatedTime as an update watermark.
 * After the loop, the watermark is raised to the newest LastUpdatedTime or TransDate seen, so the
 * next run asks only for newer changes. A failed request is retried every 5 seconds until ten fail
 * in a row.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace WeighbridgeModule.Model.DownloadManager
{
    using GenLib.Utils;

    using WeighbridgeModule.Repository;

    class BookingDatasetDownloader : DatasetDownloadTask
    {
        private static readonly string LogSource = "BookingDatasetDownloader";

        public BookingDatasetDownloader(Session session)
        {
            this.Session = session;

            this.AutoReDownload = true;
            this.AutoReDownloadIntervalSec = 300; //5 min

            this.DoWork += this.GetAllBookings;
        }

        public Session Session { get; private set; }

        /// <summary>
        /// Kept in the session repository under a fixed key rather than in a field, so the
        /// watermark survives between runs and across instances.
        /// </summary>
        public DateTime LatestUpdatedTime
        {
            get
            {
                return SessionRepository.GetGenericInfo<DateTime>("BookingLatestUpdatedTime");
            }

            set
            {
                SessionRepository.SetGenericInfo("BookingLatestUpdatedTime", value);
            }
        }

        /// <summary>
        /// Storing DateTime.MinValue makes the next run pass MinValue as the watermark, lowering
        /// the update bound to its smallest value.
        /// </summary>
        public void ResetLatestUpdatedTime()
        {
            this.LatestUpdatedTime = DateTime.MinValue;
        }

        private void GetAllBookings()
        {
            if (this.Worker.CancellationPending)
            {
                return;
            }

            Logger.Info(LogSource, "Downloading all bookings from server...");
            var timeStarted = DateTime.Now;
            int items = 0;
            // continuationIn is the token sent and continuationOut the token returned. The first
            // request sends an empty token, each later request sends the previous returned token,
            // and an empty returned token ends the loop.
            string continuationIn = string.Empty;
            string continuationOut = string.Empty;

            var newLatestUpdatedTime = DateTime.MinValue;
            var consecutiveErrorTimes = 0;
            string exception = null;

            do
            {
                List<Booking> bookings = null;
                exception = null;

                try
                {
                    // only fetch from the last N days to prevent downloading too many history data
                    var dateFrom = DateTime.Today - new TimeSpan(Program.Settings.SearchBookingsInLastDays, 0, 0, 0);
                    var dateTo = DateTime.Today;

                    continuationIn = continuationOut;

                    bookings = this.Session.Service.GetBookingList(
                        dateFrom,
                        dateTo,
                        this.LatestUpdatedTime,
                        OperationGroup.Bulk,
                        continuationIn,
                        out continuationOut);
                    consecutiveErrorTimes = 0;
                }
                catch (Exception x)
                {
                    ++consecutiveErrorTimes;
                    exception = x.Message;
                    
                    var message = string.Format("Error: \"{0}\". Retry in {1} sec... ({2}/{3})", exception, 5, consecutiveErrorTimes, 10);
                    Logger.Error(LogSource, message);

                    this.ReportProgress(message);
                }
                
                // Ten consecutive failures stop the download; the counter is reset after each
                // successful request.
                if (consecutiveErrorTimes >= 10)
                {
                    Logger.Error(LogSource, string.Format("Failed too many times ({0} of {1}), aborting.", consecutiveErrorTimes, 10));
                    throw new ApplicationException(string.Format("Failed {0} times: {1}", consecutiveErrorTimes, exception));
                }

                // Checked after the request but before saving, so a page fetched after
                // cancellation was requested is discarded and the loop ends.
                if (this.Worker.CancellationPending)
                {
                    break;
                }

                // In a do-while, continue jumps to the loop condition, which stays true because
                // exception is set, so the page is requested again after the 5-second pause.
                if (exception != null)
                {
                    Thread.Sleep(5000);
                    continue;
                }

                items += bookings.Count;
                SessionRepository.SaveBookings(bookings);

                // A TransDate later than LastUpdatedTime also raises the watermark: a booking
                // updated at 10:00 with TransDate 11:00 yields 11:00.
                foreach(var b in bookings)
                {
                    if (b.LastUpdatedTime != null && b.LastUpdatedTime > newLatestUpdatedTime)
                    {
                        newLatestUpdatedTime = b.LastUpdatedTime.Value;
                    }

                    if (b.TransDate != null && b.TransDate > newLatestUpdatedTime)
                    {
                        newLatestUpdatedTime = b.TransDate.Value;
                    }
                }

                // Counts every stored booking, including those from earlier runs, not only the
                // items downloaded in this run.
                this.DownloadedCount = SessionRepository.GetBookingsCount();

                this.ReportProgress(string.Format("Downloaded {0} items...", items));
            }
            while (!this.Worker.CancellationPending && (!string.IsNullOrEmpty(continuationOut) || exception != null));

            // Reached after normal completion or cancellation, so pages saved before a cancel
            // still advance the watermark. The ApplicationException thrown after ten failures
            // skips this step and leaves the watermark unchanged.
            if (newLatestUpdatedTime > this.LatestUpdatedTime)
            {
                this.LatestUpdatedTime = newLatestUpdatedTime;
                Logger.Info(LogSource, string.Format("New LatestUpdatedTime: {0:s}", newLatestUpdatedTime));
            }

            var timeSpent = DateTime.Now - timeStarted;

            // An empty final token is reported as complete even if cancellation was also
            // requested.
            if (string.IsNullOrEmpty(continuationOut))
            {
                Logger.Info(LogSource, string.Format("bookings downloaded, {0} in total, latest updated: {1:s}, took {2:0.0} sec.", items, this.LatestUpdatedTime, timeSpent.TotalSeconds));
            }
            else if (this.Worker.CancellationPending)
            {
                Logger.Info(LogSource, string.Format("Download cancelled, {0} bookings downloaded, took {1:0.0} sec.", items, timeSpent.TotalSeconds));
            }
            else
            {
                Logger.Info(LogSource, string.Format("Download aborted for unknown reason, {0} bookings downloaded, took {1:0.0} sec.", items, timeSpent.TotalSeconds));
            }
        }
    }
}
