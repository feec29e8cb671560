/*
 * Downloads customers changed since the stored watermark in offset-based pages of 1000 and saves
 * each page through CustomerRepository, running as the DoWork handler of a DatasetDownloadTask.
 * Paging continues while the server reports more data and the last page was not empty. Unlike the
 * booking download, the watermark is advanced after every saved page, using each customer's
 * LastUpdatedTime or CreatedTime. A failed request is retried after 5 seconds, and ten consecutive
 * failures throw.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace WeighbridgeModule.Model.DownloadManager
{
    using GenLib.Utils;

    using WeighbridgeModule.Repository;

    class CustomerDatasetDownloader : DatasetDownloadTask
    {
        private static readonly string LogSource = "CustomerDatasetDownloader";

        public CustomerDatasetDownloader(Session session)
        {
            this.Session = session;

            this.DoWork += this.GetAllCustomers;
        }

        public Session Session { get; private set; }

        /// <summary>
        /// Stored in the session repository under its own key, so it persists between runs.
        /// </summary>
        public DateTime LatestUpdatedTime
        {
            get
            {
                return SessionRepository.GetGenericInfo<DateTime>("CustomerLatestUpdatedTime");
            }

            set
            {
                SessionRepository.SetGenericInfo("CustomerLatestUpdatedTime", value);
            }
        }

        public void ResetLatestUpdatedTime()
        {
            this.LatestUpdatedTime = DateTime.MinValue;
        }

        private void GetAllCustomers()
        {
            if (this.Worker.CancellationPending)
            {
                return;
            }

            Logger.Info(LogSource, "Downloading all customers from server...");
            var timeStarted = DateTime.Now;
            // Captured once so every page uses the same lower bound, even though LatestUpdatedTime
            // is raised after each page. The offset only lines up with pages of one unchanging
            // query.
            var localDateTime = this.LatestUpdatedTime;
            int items = 0;
            int pageSize = 1000;
            int numberOfItemsReturned = 0;
            bool hasMoreData = true;

            var newLatestUpdatedTime = DateTime.MinValue;
            var consecutiveErrorTimes = 0;

            while (!this.Worker.CancellationPending && hasMoreData)
            {
                // The offset is the number of customers saved so far: after two full pages items
                // is 2000, so the third request starts at 2000.
                numberOfItemsReturned = items;
                List<Customer> customers = null;
                string exception = null;
                try
                {
                    customers = this.Session.Service.GetCustomers(localDateTime, numberOfItemsReturned, pageSize, out hasMoreData);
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

                // Ten consecutive failures abort; the count is reset after each successful
                // request.
                if (consecutiveErrorTimes >= 10)
                {
                    Logger.Error(LogSource, string.Format("Failed too many times ({0} of {1}), aborting.", consecutiveErrorTimes, 10));
                    throw new ApplicationException(string.Format("Failed {0} times: {1}", consecutiveErrorTimes, exception));
                }

                // A page returned after cancellation was requested is not saved.
                if (this.Worker.CancellationPending)
                {
                    break;
                }

                // Returns to the while condition without changing items, so the retry asks for the
                // same offset.
                if (exception != null)
                {
                    Thread.Sleep(5000);
                    continue;
                }

                var isMoreItems = (customers.Count > 0);

                items += customers.Count;

                // An empty page ends paging even when the server's flag says more data remains.
                hasMoreData = hasMoreData && isMoreItems;

                CustomerRepository.SaveCustomers(customers);

                foreach(var c in customers)
                {
                    if (c.LastUpdatedTime != null && c.LastUpdatedTime > newLatestUpdatedTime)
                    {
                        newLatestUpdatedTime = c.LastUpdatedTime.Value;
                    }

                    if (c.CreatedTime != null && c.CreatedTime > newLatestUpdatedTime)
                    {
                        newLatestUpdatedTime = c.CreatedTime.Value;
                    }
                }

                // Saved per page, so a later failure or cancellation keeps the progress of pages
                // already stored.
                if (newLatestUpdatedTime > this.LatestUpdatedTime)
                {
                    this.LatestUpdatedTime = newLatestUpdatedTime;
                    Logger.Info(LogSource, string.Format("New LatestUpdatedTime: {0:s}", newLatestUpdatedTime));
                }

                // Total stored customers, not only this run's downloads.
                this.DownloadedCount = CustomerRepository.GetCustomersCount();

                this.ReportProgress(string.Format("Downloaded {0} items...", items));
            }

            var timeSpent = DateTime.Now - timeStarted;

            // hasMoreData false means paging finished. Otherwise the loop ended with data
            // remaining, and it is reported as cancelled when a cancel is pending.
            if (!hasMoreData)
            {
                Logger.Info(LogSource, string.Format("Customers downloaded, {0} in total, latest updated: {1:s}, took {2:0.0} sec.", items, this.LatestUpdatedTime, timeSpent.TotalSeconds));
            }
            else if (this.Worker.CancellationPending)
            {
                Logger.Info(LogSource, string.Format("Download cancelled, {0} customers downloaded, took {1:0.0} sec.", items, timeSpent.TotalSeconds));
            }
            else
            {
                Logger.Info(LogSource, string.Format("Download aborted for unknown reason, {0} customers downloaded, took {1:0.0} sec.", items, timeSpent.TotalSeconds));
            }
        }
    }
}
