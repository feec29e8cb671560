/*
 * Builds and drives the background dataset downloads. The constructor registers four critical
 * tasks (container types, waste types, vendors, prices) as inline delegates over the session. It
 * then adds five non-critical tasks: four downloader subclasses, plus suburbs inline. StartAll
 * starts every task, then starts a one-second timer that restarts auto-re-download tasks once
 * their interval has passed since their last attempt; CancelAll cancels each task and disposes the
 * timer. Status changes from critical tasks are forwarded, so a page can check AllCriticalAreReady
 * to learn when each critical dataset has completed at least once.
 */
using System;
using System.Collections.Generic;
using GenLib.Utils;
using RMSLib;
using DalvariaApi;
using WeighbridgeModule.Repository;
using System.Threading;

namespace WeighbridgeModule.Model.DownloadManager
{
    class DatasetDownloadManager
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DatasetDownloadManager(Session session)
        {
            Session = session;

            // List order is the order in which StartAll starts tasks and the timer scans them.
            Items = new List<DatasetDownloadTask>();
            Items.Add(new DatasetDownloadTask()
            {
                Name = "ContainerTypes",
                Title = "Container types",
                IsCritical = true,
                DoWork = () =>
                {
                    // Runs on the task's BackgroundWorker thread; after it ends,
                    // DoGetDownloadedCount counts the rows of the matching local SQLite table to
                    // give DownloadedCount.
                    Session.LoadContainerTypes(true);
                },
                DoGetDownloadedCount = () => 
                {
                    return SQLiteDb.Conn.Table<ContainerType>().Count(); 
                },
            });
            Items.Add(new DatasetDownloadTask()
            {
                Name = "WasteTypes",
                Title = "Waste types",
                IsCritical = true,
                DoWork = () =>
                {
                    Session.LoadWasteTypes(true);
                },
                DoGetDownloadedCount = () => 
                {
                    return SQLiteDb.Conn.Table<WasteType>().Count();
                },
            });
            Items.Add(new DatasetDownloadTask()
            {
                Name = "Vendors",
                Title = "Vendors (Haulers and Sub-locations)",
                IsCritical = true,
                DoWork = () =>
                {
                    Session.LoadVendors(true);
                },
                DoGetDownloadedCount = () =>
                {
                    return SQLiteDb.Conn.Table<Vendor>().Count();
                },
            });

            // Prices is the only inline task with auto-re-download on; the other inline tasks keep
            // AutoReDownload false, so the timer skips them despite the base default interval of
            // 10.
            Items.Add(new DatasetDownloadTask()
            {
                Name = "Prices",
                Title = "Price data",
                IsCritical = true,
                AutoReDownload = true,
                AutoReDownloadIntervalSec = 3600,   // By default, auto-redownload every 1 hour
                DoWork = () =>
                {
                    Session.LoadPrices();
                },
                DoGetDownloadedCount = () =>
                {
                    return SQLiteDb.Conn.Table<BillingInfo>().Count();
                },
            });

            // Kept in a field so the BookingDownloader property can hand it out.
            m_bookingDownloader = new BookingDatasetDownloader(Session)
            {
                Name = "Bookings",
                Title = "Bookings",
                IsCritical = false,
            };
            Items.Add(m_bookingDownloader);

            // Add Truck downloader
            Items.Add(new TruckDatasetDownloader(Session)
            {
                Name = "Trucks",
                Title = "Trucks",
                IsCritical = false,
            });
            
            // Kept in a field for the CustomerDownloader property.
            m_customerDownloader = new CustomerDatasetDownloader(Session)
            {
                Name = "Customers",
                Title = "Customers",
                IsCritical = false,
            };
            Items.Add(m_customerDownloader);

            // Add waste inventory downloader
            Items.Add(new WasteInventoryDatasetDownloader(Session)
            {
                Name = "WasteInventory",
                Title = "Waste inventory",
                IsCritical = false,
            });

            // Add Suburbs downloader
            var firstTime = true;   // First time, we are downloading suburbs from Workstation, which is much faster because server stored latest built copy
            Items.Add(new DatasetDownloadTask()
            {
                Name = "Suburbs",
                Title = "Suburbs",
                IsCritical = false,
                DoWork = () =>
                {
                    // firstTime is captured by this closure, so only the first run takes the false
                    // path. It flips only after LoadSuburbs returns, so if that first call throws,
                    // the next attempt uses false again.
                    if (firstTime)
                    {
                        Session.LoadSuburbs(false); // Download from Workstation
                        firstTime = false;
                    }
                    else
                    {
                        Session.LoadSuburbs(true);  // Download from server
                    }
                },
                DoGetDownloadedCount = () => SQLiteDb.Conn.Table<Suburb>().Count(),
            });

            // Bind StatusChanged event
            foreach (DatasetDownloadTask item in Items)
            {
                // Only critical tasks are bound, so non-critical downloads never raise the
                // manager's StatusChanged.
                if (item.IsCritical)
                {
                    item.StatusChanged += Item_StatusChanged;
                }
            }
        }
        #region Forward Changed Events

        void Item_StatusChanged(object sender, EventArgs e)
        {
            // Re-raised with the manager, not the task, as sender, so subscribers learn that some
            // critical task changed but not which one; changes can start on the timer's
            // thread-pool thread.
            ThreadMarshaller.InvokeOnMainThread(StatusChanged, this, EventArgs.Empty);
        }

        public event EventHandler StatusChanged;        // Forwarded from child items

        #endregion

        /// <summary>
        /// Session object, used to do download from server.
        /// </summary>
        internal Session Session { get; private set; }

        /// <summary>
        /// Items, all kinds of data downloading tasks are added here.
        /// </summary>
        public List<DatasetDownloadTask> Items { get; }

        /// <summary>
        /// Download all items. Use this to start all downloading.
        /// </summary>
        public void StartAll()
        {
            Logger.Info(LogSource, string.Format("Starting all downloads..."));

            foreach (DatasetDownloadTask item in Items)
            {
                Logger.Info(LogSource, string.Format("Starting \"{0}\"...", item.Title));

                // StartDownload returns at once if the task is already downloading. It sets
                // ErrorOccured without downloading if the last completion was under
                // DownloadMinInterval seconds ago.
                item.StartDownload();
            }

            // Start auto ReDownload timer
            StartAutoReDownload();
        }

        /// <summary>
        /// Cancel all downloading operations.
        /// </summary>
        public void CancelAll()
        {
            Logger.Info(LogSource, string.Format("Cancelling all downloads..."));

            foreach (DatasetDownloadTask item in Items)
            {
                Logger.Info(LogSource, string.Format("Cancelling \"{0}\"...", item.Title));

                // This only requests cancellation; the inline delegates above never check
                // CancellationPending, so they run to the end.
                item.CancelDownload();
            }

            // Stop auto ReDownload timer
            StopAutoReDownload();
        }

        #region Auto Re-Download

        /// <summary>
        /// Null until StartAll runs, and null again after CancelAll.
        /// </summary>
        private System.Threading.Timer m_redownloadTimer;

        /// <summary>
        /// The timer first fires after 1000 ms, then every 1000 ms on a thread-pool thread; the
        /// callback applies each task's own interval, so a re-download starts at most about a
        /// second late.
        /// </summary>
        void StartAutoReDownload()
        {
            // Auto-download every 1 second, let OnAutoReDownloadCallback() check if it is time to redownload
            m_redownloadTimer = new System.Threading.Timer(OnAutoReDownloadCallback, null, 1000, 1000);

            Logger.Info(LogSource, "Auto download thread started.");
        }

        void OnAutoReDownloadCallback(Object state)
        {
            foreach (var item in Items)
            {
                if (!item.AutoReDownload)
                    continue;

                if (item.AutoReDownloadIntervalSec <= 0)
                    continue;

                // LastDownloadAttempt is set only when a worker completes, so a task still on its
                // first download is left alone.
                if (item.LastDownloadAttempt == DateTime.MinValue)
                    continue;

                var spanSinceLastDownload = DateTime.Now - item.LastDownloadAttempt;
                // Example: Prices finishes an attempt at 10:00:00, and the tick at 11:00:00.4 sees
                // 3600.4 ≥ 3600 and restarts it. While that download runs, ticks still see the old
                // time, but StartDownload returns early for a task that is Downloading. Failures
                // update the time too, so a failed attempt waits a full interval.
                if (spanSinceLastDownload.TotalSeconds >= item.AutoReDownloadIntervalSec)
                {
                    Logger.Info(LogSource, string.Format("Task \"{0}\" last download was {1} sec ago. Need to re-download.", item.Name, spanSinceLastDownload.TotalSeconds));

                    item.StartDownload();
                }
            }
        }

        void StopAutoReDownload()
        {
            if (m_redownloadTimer != null)
            {
                m_redownloadTimer.Dispose();
            }
            m_redownloadTimer = null;

            Logger.Info(LogSource, "Auto download thread STOPPED.");
        }

        #endregion

        /// <summary>
        /// When all critical data have been downloaded, we are ready to move to next page.
        /// </summary>
        public bool AllCriticalAreReady
        {
            get
            {
                // Find returns the first critical task whose stored LastCompletedTime is still
                // MinValue. No match means each critical task has succeeded at least once, even if
                // its latest attempt failed.
                return null == Items.Find(item => item.IsCritical && item.NeverBeenDownloaded);
            }
        }

        public CustomerDatasetDownloader CustomerDownloader
        {
            get
            {
                return m_customerDownloader;
            }
        }

        public BookingDatasetDownloader BookingDownloader
        {
            get
            {
                return m_bookingDownloader;
            }
        }

        private static readonly string LogSource = "DatasetDownloadManager";
        
        private CustomerDatasetDownloader m_customerDownloader;
        private BookingDatasetDownloader m_bookingDownloader;

    }
}
