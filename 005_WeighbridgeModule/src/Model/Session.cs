/*
 * Keeps the state of one logged-in session. It creates and numbers tickets, saves them locally
 * through the repositories, and uploads modified tickets and new photos on a one-shot timer that
 * re-arms itself. It also downloads recent tickets, caches reference lists such as service codes,
 * container types, waste types, suburbs and vendors, looks up bookings and routes with a server
 * fallback, and works out ticket charges. Start must run first: it resets tickets left in an
 * uploading state, schedules the first upload run and starts the dataset downloads. The upload
 * counters are shared state copied into each UploadStatusChanged event. Photos removed from
 * tickets wait in a pending list until the next ticket save deletes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using GenLib.Utils;
using GenLib.Periphery.Scale;

using System.IO;
using WeighbridgeModule.Helper;

namespace WeighbridgeModule.Model
{
    /// <summary>
    /// One instance per login. The constructor takes the ticket service and token, Start begins the
    /// background work, and LogOff cancels the downloads. Most reference lists are kept as list
    /// objects that loads clear and refill in place.
    /// </summary>
    class Session
    {
        #region Token
        /// <summary>
        /// Backing field for Token, assigned once by the constructor.
        /// </summary>
        private SessionToken m_token;
        public SessionToken Token
        {
            get { return m_token; }
            private set { m_token = value; }
        }

        /// <summary>
        /// Writes a banner to the log, then asks DownloadManager to cancel its downloads. The
        /// upload timer is not touched here.
        /// </summary>
        public void LogOff()
        {
            Logger.Info(LogSource, "===============================");
            Logger.Info(LogSource, "User logged off.");
            Logger.Info(LogSource, "===============================");
            this.DownloadManager.CancelAll();
        }
        #endregion

        #region Properties

        /// <summary>
        /// When true, every upload run that reaches its end re-arms the timer, so uploads keep
        /// recurring. When false, each run is a single pass until StartUploadModifiedTickets is
        /// called again.
        /// </summary>
        public bool AutoUploadModifiedTickets { get; set; } = true;
        
        /// <summary>
        /// Built in the constructor with this session passed in, so it can reach the session's
        /// service and state.
        /// </summary>
        public DownloadManager.DatasetDownloadManager DownloadManager { get; private set; }

        public WasteInventoryManager WasteInventoryManager { get; private set; }
        
        public InvoiceSetting InvoiceSetting { get; set; }

        /// <summary>
        /// All server calls in this class go through this service; it is set only by the
        /// constructor.
        /// </summary>
        internal Service.ITicketService Service
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by the first Start call so that later calls return at once.
        /// </summary>
        bool _started = false;

        /// <summary>
        /// null if in database cache not available.
        /// </summary>
        public DateTime? LastUploadTimeUTC { get; set; }

        /// <summary>
        /// Item count of the current upload phase. It is the ticket count first, is replaced by the
        /// photo count when the photo phase begins, and is zero when idle.
        /// </summary>
        public int UploadPendingCount { get; private set; }

        /// <summary>
        /// Failures in the current phase only; it is reset to zero when the photo phase starts.
        /// </summary>
        public int UploadFailedCount { get; private set; }

        /// <summary>
        /// Successes in the current phase; it is reset with the other counters at phase start and
        /// at the end of a run.
        /// </summary>
        public int UploadSuccCount { get; private set; }
        
        /// <summary>
        /// One-based position of the item being uploaded in the current phase. It is zero before
        /// the first item and after the run ends.
        /// </summary>
        public int UploadingIndex { get; private set; }

        /// <summary>
        /// Raised on the main thread with a snapshot of the upload counters: before and after each
        /// item, and once with an empty message when a run ends or finds nothing to do.
        /// </summary>
        public event EventHandler<ProgressEventArgs> UploadStatusChanged;

        /// <summary>
        /// Reads the counters at the moment of the call, so each event carries the values in effect
        /// right then. The empty default message marks the idle notifications.
        /// </summary>
        private void OnUploadStatusChanged(string message = "")
        {
            //If UploadInProgress equals false there should be no uploads taking place or pending
            var e = new ProgressEventArgs(message, UploadingIndex, UploadPendingCount, UploadInProgress, UploadFailedCount, UploadSuccCount);
            Logger.Info(LogSource, string.Format("Upload status: \"{0}\", {1} of {2}, Succ: {3}, Failed: {4}", e.Message, e.Current, e.Total, e.Succ, e.Failed));
            // ThreadMarshaller raises the event on the main thread because DoUpload runs on a
            // timer thread.
            ThreadMarshaller.InvokeOnMainThread(this.UploadStatusChanged, this, e);
        }

        public event EventHandler<TicketUpdatedEventArgs> TicketUpdated;

        /// <summary>
        /// Raised around each ticket and photo upload so a view can show the ticket's changing sync
        /// state.
        /// </summary>
        private void OnTicketUpdated(Ticket ticket)
        {
            ThreadMarshaller.InvokeOnMainThread(this.TicketUpdated, this, new TicketUpdatedEventArgs(ticket));
        }
        #endregion

        /// <summary>
        /// Uploads stay unscheduled until Start or StartUploadModifiedTickets is called.
        /// </summary>
        public Session(Service.ITicketService service, SessionToken token)
        {
            this.Service = service;
            this.Token = token;
            // Default retry delay is 5 seconds after a run in which a ticket failed.
            this.RetryUploadIntervalSec = 5;
            this.DownloadManager = new DownloadManager.DatasetDownloadManager(this);
            this.WasteInventoryManager = new WasteInventoryManager();
        }

        #region Upload
        /// <summary>
        /// Starting is idempotent. The order matters: tickets stuck in an uploading state are reset
        /// before the first upload run is scheduled, and downloads start last.
        /// </summary>
        public void Start()
        {
            // The flag is set before any work, so a second call returns even while the first is
            // still running.
            if (_started) return;
            _started = true;

            Logger.Info(LogSource, "Starting the session.");

            // Reset any upload status to none.
            Repository.TicketRepository.ResetUploadingTickets();

            // Offline, the downloads fail before they read the local lists; the session starts with those.
            if (Token.User.OfflineAuthenticatedOnly)
            {
                // With the default forceReload of false, both loads read only the stored lists and
                // make no service call.
                LoadContainerTypes();
                LoadVendors();
            }

            // Schedules the first upload one second from now on a timer thread, so Start returns
            // before any upload work begins.
            StartUploadModifiedTickets();

            // Downloads begin only after the upload timer is armed.
            this.DownloadManager.StartAll();
        }

        /// <summary>
        /// This should be called periodically. e.g. once a minute.
        /// </summary>
        public void StartUploadModifiedTickets()
        {
            // Shortcut that schedules the next upload run one second from now.
            StartUploadModifiedTickets(1);
        }

        /// <summary>
        /// This should be called periodically. e.g. once a minute.
        /// </summary>
        public void StartUploadModifiedTickets(int delaySec)
        {
            // The timer is created once. With only a callback it has no due time, so it stays idle
            // until Change arms it.
            if (_retryUploadTimer == null) _retryUploadTimer = new Timer(OnRetryUploadTimerCallback);
            // A period of -1 makes the timer one-shot. A new call replaces the pending due time
            // rather than queuing another run; for example, delaySec 60 becomes a single callback
            // after 60000 ms.
            _retryUploadTimer.Change(delaySec * 1000, -1); // Must be milli seconds
        }

        /// <summary>
        /// One upload run on the timer thread: every modified ticket first, then every new photo,
        /// then the next run is scheduled and the counters are cleared.
        /// </summary>
        private void DoUpload()
        {
            // A run that overlaps one in progress returns here without rescheduling; the running
            // pass re-arms the timer itself when it finishes.
            if(UploadInProgress)
            {
                Logger.Info(LogSource, "Uploading in progress. Ignore this call");
                return;
            }

            // Set before the lists are read so an overlapping callback sees the run as busy.
            UploadInProgress = true;

            // Both lists are read once at the start, so items modified during this run wait for
            // the next one.
            List<Ticket> mtickets = Repository.TicketRepository.GetModifiedTickets();
            List<Photo> mphotos = Repository.PhotoRepository.GetNewPhotos();

            Logger.Info(LogSource, string.Format("Found {0} modified tickets and {1} photos to upload", mtickets.Count, mphotos.Count));

            string msg = "";

            UploadingIndex = 0;
            // Counters are set up for the ticket phase; the photo phase resets them again.
            UploadPendingCount = mtickets.Count;
            UploadFailedCount = 0;
            UploadSuccCount = 0;

            // With no modified tickets the run ends here. That is before the photo phase and
            // before the rescheduling at the end, so this run neither uploads photos nor re-arms
            // the timer.
            if (UploadPendingCount == 0)
            {
                Logger.Info(LogSource, "Nothing to upload.");
                UploadInProgress = false;
                OnUploadStatusChanged("");
                return;
            }

            // Upload Tickets!
            Logger.Info(LogSource, string.Format("Uploading {0} tickets -------- ", UploadPendingCount));

            foreach (var ticket in mtickets)
            {
                // The index is incremented before the first event, so the first ticket is reported
                // as 1 of n.
                UploadingIndex++;
                msg = string.Format("Uploading {0} of {1} tickets: {2}", UploadingIndex, UploadPendingCount, ticket.TicketNumber);
                // This announces the ticket before its upload starts; a second event after the
                // save reports the outcome.
                OnUploadStatusChanged(msg);

                try
                {
                    Logger.Info(LogSource, msg);

                    // UploadTicket catches failures of the service calls itself and records them
                    // on the ticket. The outcome is therefore read from SyncStatus after saving,
                    // not from an exception.
                    UploadTicket(ticket);

                    var tix = new List<Ticket> { ticket };
                    tix.AddRange(ticket.SubTickets);
                    // Saves the master and its sub-tickets in one call, so the sync state and logs
                    // written by UploadTicket are stored together.
                    Repository.TicketRepository.SaveTicketsWithoutChecking(tix);

                    // SyncStatus is what EndSync left on the ticket, and only Synced counts as a
                    // success here.
                    if (ticket.SyncStatus == SyncStatus.Synced)
                    {
                        UploadSuccCount++;
                        msg = string.Format("Ticket {0} uploaded succ.", ticket.TicketNumber);
                    }
                    else
                    {
                        UploadFailedCount++;
                        msg = string.Format("Ticket {0} uploaded FAILED.", ticket.TicketNumber);
                    }
                }
                catch (Exception x) 
                {
                    // An exception reaching here counts as a failure and the loop moves on. One
                    // bad ticket does not stop the others from uploading.
                    Logger.Warn(LogSource, string.Format("We have a conflict! Error: {0}", x.Message));
                    CrashReporter.TrackEvent("Row Conflict");
                    UploadFailedCount++;
                    msg = string.Format("Ticket {0} uploaded FAILED due to row conflict.", ticket.TicketNumber);
                }

                // Outcome event for this ticket, carrying the success or failure message built
                // above.
                OnUploadStatusChanged(msg);
            }

            Logger.Info(LogSource, string.Format("Ticket upload finished, {0} of {1} succ -------- ", UploadingIndex, UploadPendingCount));

            // The ticket failure count is kept because the photo phase reuses UploadFailedCount,
            // and this value picks the retry delay at the end of the run.
            int failedCountBeforePhotos = UploadFailedCount;
            int failedCountInPhotos = 0;

            // Upload Photos!
            if (mphotos.Count == 0)
            {
                Logger.Info(LogSource, "No photo to upload.");
            }
            else
            {
                // The photo phase reuses the same counters, so listeners see a fresh 1-of-n
                // progress for photos.
                UploadingIndex = 0;
                UploadPendingCount = mphotos.Count;
                UploadFailedCount = 0;
                UploadSuccCount = 0;

                msg = string.Format("Uploading {0} photos ... ", UploadPendingCount);
                OnUploadStatusChanged(msg);
                Logger.Info(LogSource, msg);

                foreach( var photo in mphotos )
                {
                    UploadingIndex++;

                    try
                    {
                        // The photo is reloaded by id and the ticket by the photo's ticket number,
                        // so the upload works on stored state rather than the objects from the
                        // list read at the start.
                        Photo p = Repository.PhotoRepository.GetById(photo.Id.Value);
                        Ticket t = Repository.TicketRepository.GetTicketWithSyncStatus(photo.TicketNumber);

                        msg = string.Format("Uploading {0} of {1} photos...", UploadingIndex, UploadPendingCount);
                        Logger.Info(LogSource, msg + string.Format("Ticket:{0}, File:{1}", t.TicketNumber, p.FileName));
                        OnUploadStatusChanged(msg);

                        // UploadPhoto catches service failures itself, marking the photo's error
                        // and logging on the ticket.
                        UploadPhoto(t, p);
                        Repository.PhotoRepository.Save(p);
                        // The ticket is saved too, because UploadPhoto appended a log entry to it.
                        Repository.TicketRepository.SaveTicket(t);

                        // As with tickets, success is judged only from the photo's SyncStatus
                        // after EndSync.
                        if (p.SyncStatus == SyncStatus.Synced)
                        {
                            UploadSuccCount++;
                            msg = string.Format("Photo uploaded succ. File: {0}", p.FileName);
                        }
                        else
                        {
                            UploadFailedCount++;
                            msg = string.Format("Photo uploaded FAILED. File: {0}", p.FileName);
                        }
                    }
                    catch (Exception x)
                    {
                        // Failures to load or save a photo are counted here and the loop goes on
                        // to the next photo.
                        Logger.Warn(LogSource, string.Format("We have a conflict! Error: {0}", x.Message));
                        UploadFailedCount++;
                        msg = string.Format("Photo uploaded FAILED due to row conflict. File: {0}", photo.FileName);
                    }

                    OnUploadStatusChanged(msg);
                }

                // Photo summary event, reported from the photo-phase counters.
                msg = string.Format("Photo upload finished, {0} of {1} succ.", UploadSuccCount, UploadPendingCount);
                OnUploadStatusChanged(msg);
            }

            // END
            if (AutoUploadModifiedTickets)
            {
                // Normal cadence is one run every 60 seconds. If any ticket failed, the shorter
                // RetryUploadIntervalSec is used instead; for example, with 3 tickets and 1
                // failure the next run comes after 5 seconds by default.
                int wait = 60;
                if (failedCountBeforePhotos > 0 || failedCountInPhotos > 0)
                {
                    wait = RetryUploadIntervalSec;
                    Logger.Info(LogSource, string.Format("Only {0} of {1} tickets uploaded succ, will try in {2} seconds.", UploadSuccCount, UploadPendingCount, wait));
                }

                // Re-arms the one-shot timer, which is what keeps uploads recurring.
                StartUploadModifiedTickets(wait);
            }

            // Set all status var back after success or not
            UploadingIndex = 0;
            // All counters are cleared so the final empty-message event tells listeners that
            // nothing is uploading.
            UploadSuccCount = 0;
            UploadFailedCount = 0;
            UploadPendingCount = 0;
            // Cleared last, after rescheduling, so a new run can start only once this one has
            // fully finished.
            UploadInProgress = false;
            OnUploadStatusChanged("");
        }

        /// <summary>
        /// Uploads one master ticket together with its sub-tickets. The sync state is bracketed by
        /// StartSync and EndSync, and failures are recorded on the tickets rather than thrown.
        /// </summary>
        private void UploadTicket(Ticket ticket)
        {
            // Master and sub-tickets are marked as syncing, and the UI is told, before any server
            // call.
            ticket.Sync.StartSync();
            foreach (var c in ticket.SubTickets) c.Sync.StartSync();
            OnTicketUpdated(ticket);

            try
            {
                // A ticket never uploaded is created on the server; any other is updated.
                if (ticket.Sync.IsNewlyCreated)
                {
                    Service.CreateTicket(ticket);
                }
                else
                {
                    Service.UpdateTicket(ticket);
                }

                // The completed-status call is made only when the ticket is completed and was
                // modified locally after the server last confirmed completion. For example,
                // confirmed at 10:00 and modified at 10:05 means the call is made. A ticket with
                // no modified time uses MinValue and skips it.
                if (ticket.HasCompleted && ((ticket.Sync.LocalModifiedTimeUTC ?? DateTime.MinValue) > ticket.CompletedStatusConfirmedTimeUTC))
                {
                    Service.UpdateCompletedTicket(ticket);
                }

                // One timestamp is shared by the master and all sub-tickets so their upload and
                // confirmation times match.
                var now = DateTime.UtcNow;

                // Recording the confirmation time makes later runs skip UpdateCompletedTicket
                // until the ticket is modified again.
                if (ticket.HasCompleted)
                {
                    ticket.CompletedStatusConfirmedTimeUTC = now;
                    ticket.AppendLog(LogType.Succ, "Confirmed completed on server.");
                }

                // The upload time and the cleared error are written on success only; the catch
                // branch leaves them as they were.
                ticket.Sync.UploadTimeUTC = now;
                ticket.Sync.ResetLastError();
                ticket.AppendLog(LogType.Succ, "Uploaded successfully.");

                foreach (var c in ticket.SubTickets)
                {
                    if (c.HasCompleted)
                    {
                        c.CompletedStatusConfirmedTimeUTC = now;
                        c.AppendLog(LogType.Succ, "Confirmed completed on server.");
                    }

                    c.Sync.UploadTimeUTC = now;
                    c.Sync.ResetLastError();
                }

                Logger.Info(LogSource, string.Format("Upload succ: \"{0}\".", ticket));
                UploadSuccCount++;
                LastUploadTimeUTC = DateTime.UtcNow; // Important: need a new status here.
                OnUploadStatusChanged();
            }
            catch (Exception x)
            {
                // The failure message is stored on the ticket and shown in its log.
                ticket.Sync.LastError = x.Message;

                // Both flags come from the exception's Data dictionary. Convert.ToBoolean of a
                // missing key (null) gives false, so by default a retry is allowed and nothing is
                // reopened.
                ticket.Sync.DoNotRetry = Convert.ToBoolean(x.Data["DoNotRetry"]);
                bool reOpenTicket = Convert.ToBoolean(x.Data["ReOpenTicket"]);

                Logger.Warn(LogSource, string.Format("Failed to upload ticket \"{0}\". Error: {1}, DoNotRetry: {2}, ReOpenTicket: {3}",
                    ticket, x.Message, ticket.Sync.DoNotRetry, reOpenTicket));

                string msg = string.Format("Failed to upload: {0}", x.Message);
                ticket.AppendLog(LogType.Error, msg);
                // Sub-tickets receive the same error and log entry as their master.
                foreach (var c in ticket.SubTickets)
                {
                    c.Sync.LastError = x.Message;
                    c.AppendLog(LogType.Error, msg);
                }

                // Critical errors are also reported as an event through CrashReporter.
                if (ticket.Sync.LastErrorIsCritical)
                {
                    CrashReporter.TrackEvent(string.Format("CriticalError: {0}", ticket.Sync.LastError));
                }

                // Reopening sets the master and every sub-ticket back to Open so they can be
                // edited again; DoUpload saves them right after this returns.
                if (reOpenTicket)
                {
                    Logger.Warn(LogSource, string.Format("Re-opened ticket \"{0}\" due to critical error: {1}", ticket.TicketNumber, ticket.Sync.LastError));

                    ticket.Status = TicketStatus.Open;
                    string msgReopen = string.Format("Re-opened due to critical error: {0}", ticket.Sync.LastError);
                    ticket.AppendLog(LogType.Error, msgReopen);
                    foreach (var c in ticket.SubTickets)
                    {
                        c.Status = TicketStatus.Open;
                        c.AppendLog(LogType.Error, msgReopen);
                    }
                }
            }

            // Runs after success and failure alike. Sub-tickets end their sync before the master,
            // then listeners are notified of the final state.
            foreach (var c in ticket.SubTickets) c.Sync.EndSync();
            ticket.Sync.EndSync();
            OnTicketUpdated(ticket);
        }

        /// <summary>
        /// Uploads one photo attached to the given ticket, recording the result on the photo and a
        /// log line on the ticket. Failures are caught and not rethrown.
        /// </summary>
        private void UploadPhoto(Ticket ticket, Photo photo)
        {
            // The ticket, not the photo, is the subject of the update event, so views that track
            // tickets refresh.
            photo.Sync.StartSync();
            OnTicketUpdated(ticket);

            try
            {
                // The photo is sent along with its owning ticket.
                Service.CreateTicketPhoto(ticket, photo);

                var now = DateTime.UtcNow;
                photo.Sync.UploadTimeUTC = now;
                photo.Sync.ResetLastError();
                ticket.AppendLog(LogType.Succ, string.Format("Photo \"{0}\" uploaded successfully.", photo.FileName));
                CrashReporter.TrackEvent("PhotoUpload: Succ");

                LastUploadTimeUTC = DateTime.UtcNow; // Important: need a new status here.
            }
            catch (Exception x)
            {
                // The error is kept on the photo and its upload time is left unchanged.
                photo.Sync.LastError = x.Message;
                ticket.AppendLog(LogType.Error, string.Format("Failed to upload photo \"{0}\": {1}", photo.FileName, x.Message));
                CrashReporter.TrackEvent("PhotoUpload: Failed");
            }

            // EndSync runs for both outcomes, which settles the SyncStatus that DoUpload checks
            // afterwards.
            photo.Sync.EndSync();
            OnTicketUpdated(ticket);
        }
        #endregion

        /// <summary>
        /// One-shot timer behind every upload run, created on the first scheduling call.
        /// </summary>
        private Timer _retryUploadTimer;

        /// <summary>
        /// True for the whole of a DoUpload run; it is the only guard against overlapping runs.
        /// </summary>
        public bool UploadInProgress { get; private set; }

        /// <summary>
        /// Called on a thread-pool thread when the timer fires.
        /// </summary>
        private void OnRetryUploadTimerCallback(object state)
        {
            DoUpload();
        }

        /// <summary>
        /// Delay in seconds before the next run after a failed ticket; the constructor sets it to
        /// 5.
        /// </summary>
        public int RetryUploadIntervalSec { get; set; }


        /// <summary>
        /// Downloads tickets changed on the server since the newest locally stored update and
        /// merges them. It then re-fetches tickets with errors by number, prunes old local tickets
        /// and refreshes the waste inventory. A failed download is rethrown and skips the remaining
        /// steps.
        /// </summary>
        public async Task GetLatestTickets()
        {
            DateTime? mostRecent = Repository.TicketRepository.GetMostRecentUpdatedTime();
            // With nothing stored, the window starts at midnight DisplayTicketsUpdatedInDays days
            // ago; for example, a setting of 7 fetches everything updated since midnight a week
            // ago.
            if (mostRecent == null || mostRecent == DateTime.MinValue)
            {
                mostRecent = DateTime.Today.AddDays(-Program.Settings.DisplayTicketsUpdatedInDays);
            }

            try
            {
                // The blocking service call runs on the thread pool so the caller's thread stays
                // free while awaiting.
                var latest = await Task.Run(() => { return Service.GetTickets(mostRecent.Value); });
                Repository.TicketRepository.SaveAndMergeDownloadedTickets(latest);
            }
            catch (Exception x)
            {
                Logger.Error(LogSource, string.Format("Failed to get latest tickets from server: {0}", x.Message));
                // Rethrown after logging, so the caller sees the failure and the later steps are
                // skipped.
                throw;
            }

            // Run through errors and ensure we download explicit ticket numbers that may not have been picked up due to modified date.
            var withErrors = Repository.TicketRepository.GetTicketsWithError();
            // Tickets with errors are re-downloaded by number because the date window above may
            // not include them.
            if (withErrors.Count() > 0)
            {
                try
                {
                    string[] ticketNumbers = withErrors.Select(e => e.TicketNumber).ToArray();

                    // A single request fetches all the error ticket numbers.
                    var errorTickets = await Task.Run(() => { return Service.GetTickets(ticketNumbers); });
                    Repository.TicketRepository.SaveAndMergeDownloadedTickets(errorTickets);
                }
                catch (Exception x)
                {
                    Logger.Error(LogSource, string.Format("Failed to get error tickets from server: {0}", x.Message));
                    throw;
                }
            }

            // Old cached/dummy tickets are kept in the database too. Delete.
            var removeBeyond = DateTime.Now.AddDays(-Program.Settings.DisplayTicketsUpdatedInDays);
            // Tickets older than the display window, measured back from the current local time,
            // are deleted from the local store.
            WeighbridgeModule.Repository.TicketRepository.RemoveOldTickets(removeBeyond);

            // Reached only when every earlier step succeeded.
            this.WasteInventoryManager.UpdateWasteInventory();
        }

        public Ticket LoadTicketDetail(string num)
        {
            return Repository.TicketRepository.LoadTicketDetail(num);
        }

        /// <summary>
        /// Picks the customer for a truck. It defaults to the COD customer number and takes the
        /// first truck record found when the lookup returns any.
        /// </summary>
        private decimal GetLinkedCustomer(string truckNumber)
        {
            decimal customerNumber = Customer.CODCustomerNumber;

            List<Truck> trucks = Repository.TruckRepository.GetTrucks(truckNumber);

            if (trucks != null && trucks.Count > 0)
            {
                // With several matching trucks, only the first one's customer is used.
                customerNumber = trucks[0].CustomerNumber;
            }

            return customerNumber;
        }

        /// <summary>
        /// Returns the next ticket number as a string. When none is stored, or the local sequence
        /// reached TicketNumber.MaxLocalSeqNum, the server supplies a new base first. Advancing the
        /// stored number is left to SessionRepository.GenerateNextTicketNumber, which callers
        /// invoke after using the result.
        /// </summary>
        private string GetCurrentTicketNumber()
        {
            var num = Repository.SessionRepository.GetCurrentTicketNumber();
            // Either case requires a server round trip, so ticket creation can fail when offline
            // at that point.
            if( num == null || num.LocalSeqNum >= TicketNumber.MaxLocalSeqNum)
            {
                // Success means an empty error string and a positive sequence number. Anything
                // else throws ApplicationException with the server's message, and the ticket is
                // not created.
                string error = Service.GetNewUniqueSeqNum(out int smallestSeqNum);
                if (string.IsNullOrEmpty(error) && smallestSeqNum > 0)
                {
                    num = Repository.SessionRepository.ResetTicketNumber(smallestSeqNum);
                }
                else
                {
                    throw new ApplicationException(string.Format("Failed to generate new ticket number: {0}", error));
                }
            }

            // Incremented on the returned object so the result is the number after the current
            // one.
            num.LocalSeqNum++;
            Logger.Info(LogSource, string.Format("Current ticket number: {0}", num));
            return num.ToString();
        }

        /// <summary>
        /// Temporary ticket number for sub-ticket.
        /// </summary>
        public static string GetTemporaryTicketNumber()
        {
            // The GUID_ prefix marks a sub-ticket that has no real number yet; adding or saving
            // its master replaces it.
            return string.Format("GUID_{0}", Guid.NewGuid().ToString());
        }

        public static bool IsTemporaryTicketNumber(Ticket ticket)
        {
            // Checks only the prefix written by GetTemporaryTicketNumber.
            return ticket.TicketNumber.StartsWith("GUID_");
        }

        /// <summary>
        /// A blank truck number throws ArgumentNullException before any number is taken.
        /// </summary>
        public Ticket CreateNewTicket(string truckNumber)
        {
            if (string.IsNullOrWhiteSpace(truckNumber))
            {
                throw new ArgumentNullException("truckNumber");
            }

            // InvoiceSetting must be set before this runs because the tax rate is read from it.
            // The ticket number is taken but not yet consumed; DoAddTicket advances it.
            Ticket t = new Ticket
            {
                TicketNumber = GetCurrentTicketNumber(),
                TaxRate = InvoiceSetting.TaxRate,
                SiteNumber = Program.InstallationSettings.SiteNumber,
                TruckNumber = truckNumber,
                CustomerNumber = GetLinkedCustomer(truckNumber)
            };
            
            t.InitTrailerTickets();
            t.AppendLog(LogType.Info, "Created.");
            return t;
        }

        /// <summary>
        /// Create a new ticket for trailer in truck-trailer dockets.
        /// </summary>
        public Ticket CreateNewSubTicket(Ticket master)
        {
            if (master == null)
            {
                throw new ArgumentNullException("master");
            }

            // Builds the sub-ticket through the normal path, so the number lookup, and a possible
            // server call, happen even though that number is discarded on the next line.
            Ticket sub = CreateNewTicket(master.TruckNumber);
            // A temporary number is used until the master is added or saved, which assigns a real
            // one.
            sub.TicketNumber = GetTemporaryTicketNumber();
            sub.MasterTicketNumber = master.TicketNumber;
            // Shared customer and location fields are copied now and again on each SaveTicket, so
            // sub-tickets follow later edits to the master.
            CopyDataToSubTicket(master, sub);

            return sub;
        }

        /// <summary>
        /// Copies the customer, site, container and hauler fields from master to sub-ticket and
        /// leaves the weights and charges alone.
        /// </summary>
        private void CopyDataToSubTicket(Ticket master, Ticket subTicket)
        {
            subTicket.GenerationTime = master.GenerationTime;
            subTicket.CustomerNumber = master.CustomerNumber;
            subTicket.CustomerClass = master.CustomerClass;
            subTicket.CustomerName = master.CustomerName;
            subTicket.CustomerAddress = master.CustomerAddress;
            subTicket.PriceHidden = master.PriceHidden;
            subTicket.PONumber = master.PONumber;
            subTicket.SuburbName = master.SuburbName;
            subTicket.SuburbPostCode = master.SuburbPostCode;
            subTicket.SuburbName = master.SuburbName;
            subTicket.ContainerType = master.ContainerType;
            subTicket.HaulerNumber = master.HaulerNumber;
        }

        /// <summary>
        /// Clears the local session store and deletes the attachment files. It is static so it can
        /// run without a session.
        /// </summary>
        public static void ClearCache()
        {
            Repository.SessionRepository.Clear();

            ClearAttachments();
        }

        /// <summary>
        /// Deletes every file in the attachment folder. A file that cannot be deleted is logged and
        /// skipped.
        /// </summary>
        private static void ClearAttachments()
        {
            try
            {
                DirectoryInfo attachmentFolderInfo = new DirectoryInfo(SessionManager.GetAttachmentFileFolder());
                Logger.Info(LogSource, string.Format("Deleting all files in '{0}'...", attachmentFolderInfo.FullName));

                // EnumerateFiles throws if the folder is missing; the outer catch logs that, so
                // nothing propagates to the caller.
                foreach (var f in attachmentFolderInfo.EnumerateFiles())
                {
                    try
                    {
                        Logger.Info(LogSource, string.Format("Deleting file '{0}'", f.FullName));
                        f.Delete();
                    }
                    catch (Exception x)
                    {
                        Logger.Warn(LogSource, string.Format("Failed to delete file '{0}': {1}", f.FullName, x.Message));
                    }
                }
            }
            catch (Exception x)
            {
                Logger.Warn(LogSource, string.Format("Failed to clear attachment folder: {0}", x.Message));
            }
        }

        /// <summary>
        /// Stores a new ticket as Open. DoAddTicket gives the status rules.
        /// </summary>
        public void AddTicket(Ticket ticket)
        {
            CrashReporter.TrackEvent("AddTicket");
            DoAddTicket(ticket, TicketStatus.Open);
        }

        public void AddTicketAndComplete(Ticket ticket)
        {
            CrashReporter.TrackEvent("AddTicketAndComplete");
            DoAddTicket(ticket, TicketStatus.Completed);
        }

        /// <summary>
        /// Stores a new master ticket and its sub-tickets with the given status. It consumes the
        /// master's ticket number, gives real numbers to sub-tickets still carrying temporary ones,
        /// and adds each sub-ticket before the master.
        /// </summary>
        private void DoAddTicket(Ticket ticket, TicketStatus status)
        {
            // Only a non-null master in New status is accepted; sub-tickets cannot be added on
            // their own.
            AssertTicketStatus(ticket, TicketStatus.New);

            // Setting the local modified time is what makes the ticket show up as modified for the
            // next upload run.
            ticket.Sync.LocalModifiedTimeUTC = DateTime.UtcNow;
            ticket.Status = status;

            // Must increase Ticket number at very last.
            Repository.SessionRepository.GenerateNextTicketNumber();

            // Update the sub tickets if they are not yet uploaded.
            foreach (var sub in ticket.SubTickets)
            {
                sub.Sync.LocalModifiedTimeUTC = DateTime.UtcNow;
                // Sub-tickets take the same status as their master.
                sub.Status = status;

                // If ticket number is temporary it means ticket not uploaded/saved yet.
                // we just replace the ticket number with current one.
                if (IsTemporaryTicketNumber(sub))
                {
                    // Because the master's number was consumed just above, this returns a number
                    // after the master's.
                    sub.TicketNumber = GetCurrentTicketNumber();
                    // Photos are moved to the new number so they stay linked to the sub-ticket.
                    foreach (Photo p in sub.Photos)
                    {
                        p.TicketNumber = sub.TicketNumber;
                    }
                    Repository.SessionRepository.GenerateNextTicketNumber();
                }

                // Each sub-ticket is added before its master.
                Repository.TicketRepository.AddTicket(sub);
            }
         
            // The master goes in last, after all sub-tickets hold real numbers.
            Repository.TicketRepository.AddTicket(ticket);
        }

        /// <summary>
        /// Saves an existing master together with its sub-tickets. It stamps modified times,
        /// deletes photos waiting for removal, refreshes sub-ticket copies of the master's fields,
        /// numbers temporary sub-tickets and writes everything in one call, master first.
        /// </summary>
        private void SaveTicket(Ticket ticket)
        {
            var subtix = new List<Ticket>();
            subtix.Add(ticket);

            Logger.Debug(LogSource, string.Format("SaveTicket: Number={0}, RowVersion={1}", ticket.TicketNumber, ticket.RowVersion));

            ticket.Sync.LocalModifiedTimeUTC = DateTime.UtcNow;

            // The pending removals belong to the whole session, so they are purged on any ticket's
            // save, not only the ticket they came from.
            PurgeRemovedPhotos();

            // Update the sub tickets if they are not yet uploaded.
            foreach (var sub in ticket.SubTickets)
            {
                // Sub-tickets get the master's current customer and location fields on every save.
                CopyDataToSubTicket(ticket, sub);

                // Only sub-tickets still on temporary numbers get real ones here; a number is
                // consumed for each.
                if (IsTemporaryTicketNumber(sub))
                {
                    sub.TicketNumber = GetCurrentTicketNumber();

                    foreach (Photo p in sub.Photos)
                    {
                        p.TicketNumber = sub.TicketNumber;
                    }
                    Repository.SessionRepository.GenerateNextTicketNumber();
                }

                Logger.Debug(LogSource, string.Format("     Save sub-ticket: Number={0}, RowVersion={1}", sub.TicketNumber, sub.RowVersion));

                sub.Sync.LocalModifiedTimeUTC = DateTime.UtcNow;
                subtix.Add(sub);
            }

            // Master and sub-tickets are written in a single call.
            Repository.TicketRepository.SaveTickets(subtix);
        }

        /// <summary>
        /// Deletes each photo queued by RemovePhotoFromTicket, first from the repository and then
        /// its file. A failed file delete is logged and not rethrown.
        /// </summary>
        private void PurgeRemovedPhotos()
        {
            // Returns without touching storage when nothing is queued.
            if (_removedPhotos.Count == 0) return;

            // Remove also the physical files.
            foreach (var p in _removedPhotos)
            {
                // We delete new photos also, as we do not want to upload them to server.
                Repository.PhotoRepository.DeletePhoto(p);

                // Files are looked up by stored name inside AttachmentFileFolder, which must be
                // set.
                string filename = Path.Combine(AttachmentFileFolder, p.FileName);
                Logger.Info(LogSource, string.Format("Deleting image file \"{0}\"...", filename));
                try
                {
                    File.Delete(filename);
                }
                catch (Exception x)
                {
                    Logger.Error(LogSource, string.Format("Error when deleting image file: {0}", x.Message));
                }
            }

            // The queue is cleared only after every photo has been handled; an exception from
            // DeletePhoto leaves it intact.
            _removedPhotos.Clear();
        }

        /// <summary>
        /// Same steps as ModifyOpenTicket but without the tracking event. Neither method checks the
        /// ticket's status.
        /// </summary>
        public void SaveTicketWithoutChecking(Ticket ticket)
        {
            ticket.AppendLog(LogType.Info, "Ticket is modified.");
            ticket.Sync.ResetLastError();
            SaveTicket(ticket);
        }

        /// <summary>
        /// Logs the change, clears the last sync error so the list no longer shows a failure, and
        /// saves.
        /// </summary>
        public void ModifyOpenTicket(Ticket ticket)
        {
            ticket.AppendLog(LogType.Info, "Ticket is modified.");
            ticket.Sync.ResetLastError();
            SaveTicket(ticket);

            CrashReporter.TrackEvent("ModifyOpenTicket");
        }

        /// <summary>
        /// Marks the master and all sub-tickets Completed and clears their errors before saving.
        /// SaveTicket then stamps the modified time that the next upload compares with the
        /// completion confirmation time.
        /// </summary>
        public void CompleteOpenTicket(Ticket ticket)
        {
            ticket.Status = TicketStatus.Completed;
            ticket.Sync.ResetLastError();
            ticket.AppendLog(LogType.Succ, "Ticket is completed.");

            foreach (var c in ticket.SubTickets)
            {
                c.Status = TicketStatus.Completed;
                c.Sync.ResetLastError();
                c.AppendLog(LogType.Succ, "Ticket is completed.");
            }
            
            // Saved after the status change so the completed state is what gets stored and
            // uploaded.
            SaveTicket(ticket);

            CrashReporter.TrackEvent("CompleteOpenTicket");
        }

        /// <summary>
        /// Throws ArgumentNullException for a null ticket, and InvalidOperationException for a
        /// wrong status or a sub-ticket. The checks run in that order.
        /// </summary>
        private void AssertTicketStatus(Ticket ticket, TicketStatus status)
        {
            if (ticket == null)
            {
                throw new ArgumentNullException("ticket");
            }
            if (ticket.Status != status)
            {
                throw new InvalidOperationException(string.Format("Ticket status must be {0}", status));
            }

            // Sub-tickets can only be stored through their master.
            if (ticket.IsSubTicket)
            {
                throw new InvalidOperationException("Cannot save sub ticket directly.");
            }
        }

        #region Service codes and container types
        /// <summary>
        /// The same list object is kept for the whole session, and reloads clear and refill it, so
        /// callers holding ServiceCodes see updates.
        /// </summary>
        private List<ServiceCode> _serviceCodes = new List<ServiceCode>();

        public List<ServiceCode> ServiceCodes
        {
            get { return _serviceCodes; }
        }

        /// <summary>
        /// Downloads and stores the service codes when forced, then always rebuilds the in-memory
        /// list from the stored copy.
        /// </summary>
        private void LoadServiceCodes(bool forceReload)
        {
            List<ServiceCode> serviceCodes;

            if (forceReload)
            {
                serviceCodes = Service.GetServiceCodes();
                Repository.SessionRepository.SaveServiceCodes(serviceCodes);
            }

            // Read from the repository even after a download, so the list always matches what was
            // stored.
            serviceCodes = Repository.SessionRepository.GetServiceCodes();
            _serviceCodes.Clear();
            _serviceCodes.AddRange(serviceCodes);
        }

        /// <summary>
        /// Loaded on first access only; nothing in this class refreshes it later.
        /// </summary>
        private List<ServiceType> _serviceTypes;

        public List<ServiceType> ServiceTypes
        {
            get
            {
                // The first read of ServiceTypes queries the repository.
                if (_serviceTypes == null)
                {
                    _serviceTypes = Repository.SessionRepository.GetServiceTypes();
                }
                return _serviceTypes;
            }
        }

        /// <summary>
        /// Works out each container's operation group from its comma-separated service codes. A
        /// container with no codes becomes Bulk; otherwise the groups of all matching codes are
        /// OR-ed in. For example, codes "A,B" where A is Bulk gives a group that includes Bulk.
        /// Unknown codes are ignored.
        /// </summary>
        private void UpdateContainerServiceTypes(List<ContainerType> containerTypes, List<ServiceCode> serviceCodes)
        {
            // With either list empty, the containers are left as they are, so their stored groups
            // stay unchanged.
            if (containerTypes.Count == 0 || serviceCodes.Count == 0) return;

            foreach (ContainerType containerType in containerTypes)
            {
                // Blank code lists are treated as Bulk containers.
                if (string.IsNullOrWhiteSpace(containerType.ServiceCodes))
                {
                    containerType.OperationGroup = OperationGroup.Bulk;
                    continue;
                }

                // Codes are compared exactly as split, with no trimming, so spaces around the
                // commas stop a match.
                string[] codes = containerType.ServiceCodes.Split(new[] { ',' });
                foreach (string code in codes)
                {
                    ServiceCode serviceCode = serviceCodes.Find(e => string.Equals(e.Id, code));
                    if (serviceCode != null)
                    {
                        // OR-ing adds flags to the group already on the container and never
                        // removes any.
                        containerType.OperationGroup |= serviceCode.OperationGroup;
                    }
                }
            }
        }

        /// <summary>
        /// Holds only the Bulk containers kept by LoadContainerTypes.
        /// </summary>
        private List<ContainerType> _containerTypes = new List<ContainerType>();
        #endregion

        private List<WasteType> _wasteTypes = new List<WasteType>();
        private List<WasteType> _wasteTypesWithPrice = new List<WasteType>();

        public List<WasteType> WasteTypes
        {
            get { return _wasteTypes; }
        }

        public List<WasteType> WasteTypesWithPrice
        {
            get { return _wasteTypesWithPrice; }
        }

        /// <summary>
        /// Uses the stored waste types and downloads them only when forced or when none are stored
        /// yet.
        /// </summary>
        public void LoadWasteTypes(bool forceReload)
        {
            List<WasteType> types = Repository.SessionRepository.GetWasteTypes();

            // An empty store triggers a download even when not forced.
            if (forceReload || types.Count == 0)
            {
                types = Service.GetWasteTypes();
                Repository.SessionRepository.SaveWasteTypes(types);
            }
            _wasteTypes.Clear();
            _wasteTypes.AddRange(types);
        }

        /// <summary>
        /// Builds the priced waste-type list from billing info, one entry per waste code and
        /// service function pair. It then fills descriptions and flags from the plain waste types
        /// by code.
        /// </summary>
        public void LoadWasteTypesWithPrice()
        {
            _wasteTypesWithPrice.Clear();

            var allinfo = Repository.BillingRepository.GetAllBillingInfo();

            foreach (var info in allinfo)
            {
                if (!string.IsNullOrWhiteSpace(info.WasteType))
                {
                    // The pair is combined as "code|function" to form the entry id.
                    string id = string.Join("|", info.WasteType, info.ServiceFunction);
                    decimal siteNum = SiteNumHelper.ConverToDec(info.SiteNumber);
                    WasteType wasteType = _wasteTypesWithPrice.Find(x => x.Id == id);
                    // The first row for a pair creates its entry; later rows may replace the site
                    // number and fields.
                    if (wasteType == null) {
                        wasteType = new WasteType();
                        wasteType.Id = id;
                        _wasteTypesWithPrice.Add(wasteType);
                    }
                    else if (wasteType.SiteNumber > siteNum) {
                        continue;
                    }

                    wasteType.SiteNumber = siteNum;
                    wasteType.Code = info.WasteType;
                    wasteType.ServiceFunction = info.ServiceFunction;
                }
            }

            var dict = new Dictionary<string, WasteType>();
            // May download waste types if none are stored yet.
            LoadWasteTypes(false);
            foreach (var type in _wasteTypes) {
                // When codes repeat, the last waste type with that code wins.
                dict[type.Code] = type;
            }

            foreach (WasteType type in _wasteTypesWithPrice)
            {
                // Priced entries whose code exists in the waste types copy its description,
                // instructions, flags and questions.
                if (dict.ContainsKey(type.Code))
                {
                    WasteType type2 = dict[type.Code];
                    type.Description = type2.Description;
                    if (type2.InstructionServiceFunction == type.ServiceFunction || type2.InstructionServiceFunction == TicketServiceFunction.All)
                    {
                        type.SpecialInstructions = type2.SpecialInstructions;
                    }
                    type.InstructionServiceFunction = type2.InstructionServiceFunction;
                    type.SpecialInstructions = type2.SpecialInstructions;
                    type.Active = type2.Active;
                    type.WasteIdRequired = type2.WasteIdRequired;
                    type.Questions = type2.Questions;
                }
                else
                {
                    // Codes with no waste type get an empty description and are treated as active.
                    type.Description = string.Empty;
                    type.SpecialInstructions = string.Empty;
                    type.Active = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the container list. Service codes are loaded first because the operation groups
        /// are computed from them; the groups are then saved back, and only Bulk containers stay in
        /// memory.
        /// </summary>
        public void LoadContainerTypes(bool forceReload = false)
        {
            // The same forceReload flag applies to the service codes, so a forced load refreshes
            // both lists from the server.
            LoadServiceCodes(forceReload);

            List<ContainerType> containerTypes;

            if (forceReload)
            {
                containerTypes = Service.GetContainerTypes();
                Repository.SessionRepository.SaveContainerTypes(containerTypes);
            }

            // Always read back from storage, so the groups are computed on the stored copy.
            containerTypes = Repository.SessionRepository.GetContainerTypes();
            UpdateContainerServiceTypes(containerTypes, _serviceCodes);
            // Computed operation groups are written back to storage.
            Repository.SessionRepository.SaveContainerTypes(containerTypes);
            
            _containerTypes.Clear();
            _containerTypes.AddRange(containerTypes);
            // Non-Bulk containers are dropped from memory only; they stay stored.
            _containerTypes.RemoveAll(e => !e.OperationGroup.HasFlag(OperationGroup.Bulk));
        }

        public List<ContainerType> ContainerTypes
        {
            get { return _containerTypes; }
        }

        /// <summary>
        /// Read from and written to the session store on every access; there is no in-memory copy.
        /// </summary>
        public string DefaultContainerTypeId
        {
            get { return Repository.SessionRepository.GetGenericInfo<string>("DefaultContainerTypeId"); }
            set { Repository.SessionRepository.SetGenericInfo("DefaultContainerTypeId", value); }
        }


        #region Suburb and state
        /// <summary>
        /// Load (and cache) suburbs from server.
        /// </summary>
        public void LoadSuburbs()
        {
            // Loads from the cache and downloads only when the cache is empty.
            LoadSuburbs(false);
        }

        /// <summary>
        /// Load (and cache) suburbs from server.
        /// </summary>
        /// <param name="forceReload">If true, will download again from server.</param>
        public void LoadSuburbs(bool forceReload)
        {
            // When forcing, the cache is not read at all and the list comes straight from the
            // server.
            List<Suburb> suburbs = forceReload ? null : Repository.SessionRepository.GetSuburbs();

            if (forceReload || suburbs.Count == 0)
            {
                suburbs = Service.GetSuburbs();
                Repository.SessionRepository.SaveSuburbs(suburbs);
            }

            // States are the distinct state names in suburb order. The list object is replaced
            // here rather than refilled, so a list fetched from States earlier does not change.
            _states = suburbs.Select(x => x.State).Distinct().ToList();
            _suburbs.Clear();
            _suburbs.AddRange(suburbs);
        }

        private List<Suburb> _suburbs = new List<Suburb>();

        public List<Suburb> Suburbs
        {
            get { return _suburbs; }
        }

        private List<string> _states = new List<string>();

        public List<string> States
        {
            get { return _states; }
        }
        #endregion

        #region Vendors--Haulers and Sub Locations
        /// <summary>
        /// Load (and cache) vendors from server.
        /// </summary>
        public void LoadVendors()
        {
            // Builds the lists from stored vendors without downloading.
            LoadVendors(false);
        }

        /// <summary>
        /// Load (and cache) vendors from server.
        /// </summary>
        /// <param name="forceReload">If true, will download again from server.</param>
        public void LoadVendors(bool forceReload)
        {
            List<Vendor> vendors;
            // A forced load also downloads and stores the vendor disposal rates, but nothing else
            // in this class uses them.
            if (forceReload)
            {
                Repository.SessionRepository.SaveVendorDisposalRates(Service.GetVendorDisposalRates());
                vendors = Service.GetVendors();
                Repository.SessionRepository.SaveVendors(vendors);
            }
            vendors = Repository.SessionRepository.GetVendors();

            _haulers.Clear();
            // The hauler list always starts with a translated placeholder entry that has only a
            // name, ahead of the real haulers.
            _haulers.Add(new Vendor { Name = Utils.FormTranslator.T("[ALL Haulers]", null, true) });
            _haulers.AddRange(vendors.FindAll(e => e.Classification == VendorClassification.Hauler));

            _subLocations.Clear();

            // The site number setting must be numeric, because Convert.ToDecimal throws on
            // anything else.
            decimal myTipSiteNum = Convert.ToDecimal(Program.InstallationSettings.SiteNumber);
            Vendor myTipSite = vendors.Find(x => x.VendorNumber == myTipSiteNum);

            // If this site is not among the vendors, SubLocations stays empty.
            if (myTipSite != null)
            {
                _subLocations.Add(myTipSite);

                // Sub-locations are matched by vendor number text starting with the site number
                // plus a dot; for example, site 12 matches vendor 12.3 but not 120.
                _subLocations.AddRange(vendors.FindAll(e =>
                    e.Classification == VendorClassification.SubLocation &&
                    e.VendorNumber.ToString().StartsWith(myTipSiteNum.ToString("N0") + ".")));
            }
        }

        private List<Vendor> _haulers = new List<Vendor>();

        public List<Vendor> HaulerNumbers
        {
            get { return _haulers; }
        }

        private List<Vendor> _subLocations = new List<Vendor>();

        public List<Vendor> SubLocations
        {
            get { return _subLocations; }
        }

        /// <summary>
        /// Filters SubLocations for a waste type. Tip sites are always kept. Other vendors need an
        /// id with this site's prefix when the site number parses, and are then kept if they list
        /// the waste type, or list none while no waste type was asked for.
        /// </summary>
        public List<Vendor> GetSubLocations(string wasteType)
        {
            if (string.IsNullOrEmpty(wasteType)) wasteType = string.Empty;

            string myTipSiteNumPattern = string.Empty;
            decimal num;
            // With a site number that does not parse, the prefix check is skipped and every vendor
            // reaches the waste-type tests.
            if (decimal.TryParse(Program.InstallationSettings.SiteNumber, out num))
            {
                myTipSiteNumPattern = string.Format("{0:N0}.", num);
            }

            var list = new List<Vendor>();
            char[] comma = new[] { ',' };
            foreach (Vendor v in _subLocations)
            {
                // Tip sites are included whatever the waste type.
                if (v.Classification == VendorClassification.TipSite)
                {
                    list.Add(v);
                }
                else if (!string.IsNullOrEmpty(myTipSiteNumPattern) && !v.Id.StartsWith(myTipSiteNumPattern))
                {
                    // Vendors belonging to another site's prefix are skipped.
                    continue;
                }
                else if (string.IsNullOrEmpty(v.WasteTypes))
                {
                    // A vendor without a waste-type list fits only a request without a waste type.
                    if (string.IsNullOrEmpty(wasteType)) list.Add(v);
                }
                else if (v.WasteTypes.Split(comma).Contains(wasteType))
                {
                    // Exact comparison against the comma-split entries; for example, "W2" matches
                    // "W1,W2" but not "W1, W2".
                    list.Add(v);
                }
            }
            return list;
        }
        #endregion

        private CustomerManager _customerManager;

        /// <summary>
        /// Each manager is created on first access with this session and then reused.
        /// </summary>
        public CustomerManager Customers
        {
            get
            {
                if (_customerManager == null)
                {
                    _customerManager = new CustomerManager(this);
                }
                return _customerManager;
            }
        }

        private TruckManager _truckManager;

        public TruckManager Trucks
        {
            get
            {
                if (_truckManager == null)
                {
                    _truckManager = new TruckManager(this);
                }
                return _truckManager;
            }
        }

        private ExtDriverManager _driverManager;

        public ExtDriverManager Drivers
        {
            get
            {
                if (_driverManager == null)
                {
                    _driverManager = new ExtDriverManager(this);
                }
                return _driverManager;
            }
        }

        /// <summary>
        /// Upper bound passed to every local booking search.
        /// </summary>
        public int BookingSearchMaxCount = 1000;

        #region Bookings, Routes--Kerbside

        // Bookings are already sorted by runsheet, description/address.
        public List<Booking> FindBookingsByTruck(string keywords, string truckNumber, DateTime startDate, DateTime endDate, bool tryServerIfNotFound)
        {
            // The local store is tried first, with the keyword filter and the count cap.
            List<Booking> bookings = Repository.SessionRepository.GetBookings(keywords, truckNumber, startDate, endDate, BookingSearchMaxCount);
            // The server is asked only when nothing was found locally and the caller allows it.
            if (bookings.Count == 0 && tryServerIfNotFound)
            {
                List<Booking> downloaded = Service.GetBookingListByTruck(truckNumber, startDate, endDate);
                if (downloaded != null && downloaded.Count > 0)
                {
                    Repository.SessionRepository.SaveBookings(downloaded);
                }

                // Re-querying locally applies the keywords and the cap to the downloaded rows as
                // well.
                bookings = Repository.SessionRepository.GetBookings(keywords, truckNumber, startDate, endDate, BookingSearchMaxCount);
            }
            return bookings;
        }

        /// <summary>
        /// Searches the local bookings. When none are found and the caller allows it, downloads
        /// every page of Bulk bookings in the date range into the local store.
        /// </summary>
        public List<Booking> FindBookings(string keywords, DateTime startDate, DateTime endDate, bool tryServerIfNotFound)
        {
            List<Booking> bookings = Repository.SessionRepository.GetBookings(keywords, null, startDate, endDate, BookingSearchMaxCount);
            if (bookings.Count == 0 && tryServerIfNotFound)
            {
                // An empty skip token requests the first page; the server returns the token for
                // the next page.
                string skipToken = string.Empty;
                string todoToken;

                do
                {
                    List<Booking> downloaded = Service.GetBookingList(startDate, endDate, null, OperationGroup.Bulk, skipToken, out todoToken);

                    if (downloaded != null && downloaded.Count > 0)
                    {
                        Repository.SessionRepository.SaveBookings(downloaded);
                    }

                    // The loop ends when the server returns no token for a further page.
                    skipToken = todoToken;
                } while (!string.IsNullOrEmpty(todoToken));
            }

            return bookings;
        }

        /// <summary>
        /// Looks the booking up locally, then on the server if allowed. A downloaded booking is
        /// stored and returned; null means neither source had it.
        /// </summary>
        public Booking FindBooking(string id, bool tryServerIfNotFound)
        {
            Booking booking = Repository.SessionRepository.GetBooking(id);
            if (booking == null && tryServerIfNotFound)
            {
                Booking newBooking = Service.GetBooking(id);
                if (newBooking != null)
                {
                    Repository.SessionRepository.SaveBookings(new List<Booking> { newBooking });
                    // The downloaded object is returned directly rather than being read back from
                    // the store.
                    return newBooking;
                }
            }
            return booking;
        }

        public List<RouteSummary> LoadRouteSummaryList(string truckNumber, DateTime startDate, DateTime endDate)
        {
            return LoadRouteSummaryList(truckNumber, startDate, endDate, false);
        }

        /// <summary>
        /// Returns cached route summaries unless ignoreCache is set. Otherwise asks the server,
        /// stores a non-empty result and returns it as given, which may be null.
        /// </summary>
        public List<RouteSummary> LoadRouteSummaryList(string truckNumber, DateTime startDate, DateTime endDate, bool ignoreCache)
        {
            if (!ignoreCache)
            {
                List<RouteSummary> cached = Repository.SessionRepository.GetRouteSummaries(truckNumber, startDate, endDate);
                // An empty cached result counts as a miss and falls through to the server.
                if (cached.Count > 0)
                {
                    return cached;
                }
            }

            List<RouteSummary> summaries = Service.GetRouteSummaryList(truckNumber, startDate, endDate);
            // Empty or null server results are not stored.
            if (summaries != null && summaries.Count > 0)
            {
                Repository.SessionRepository.SaveRouteSummaries(summaries);
            }
            return summaries;
        }
        #endregion

        #region Billing
        /// <summary>
        /// Computes the charge before tax for an open, unpaid ticket from a billing rate, writing
        /// the rate's fields onto the ticket. The total uses swing rate or tiered pricing and is
        /// then clamped to the rate's minimum or maximum price. For example, a total of 8 with
        /// MinPrice 10 becomes 10 and a note is added.
        /// </summary>
        public TicketChargeInfo RecaculateTotalCharge(Ticket ticket, BillingInfo info)
        {
            // Completed or paid tickets keep their stored charge and the ticket is not modified.
            if (ticket.HasCompleted || ticket.Paid) // For DB Cached only. Didn't change its charge by rate.
            {
                return ticket.GetTotalChargeInfo();
            }

            // Update billing properties of ticket also
            TicketBillingType unitType = info.BillingUnitType;
            decimal minWeight = info.MinWeight;
            ticket.SetEmbeddedRate(info);
            ticket.BillingUnit = info.BillingUnit;
            ticket.BillingRate = info.BillingRate1;
            ticket.BillingMinWeight = minWeight;
            // A positive rate tax overrides the invoice default; zero or less falls back to
            // InvoiceSetting.
            ticket.TaxRate = info.TaxRate > 0 ? info.TaxRate : InvoiceSetting.TaxRate;
            
            int maxTierIndex;
            string detail = string.Empty, swingRateDetail = string.Empty;

            decimal totalExcTax;

            // Swing rating fills swingRateDetail while tiered pricing fills detail; the other one
            // stays empty.
            if (info.SwingRateEnabled)
            {
                CalculateSwing(ticket, info, unitType, minWeight, out maxTierIndex, out swingRateDetail, out totalExcTax);
            }
            else
            {
                CalculateNonSwing(ticket, info, unitType, minWeight, out maxTierIndex, out detail, out totalExcTax);
            }
            
            // Minimum is checked before maximum, and a zero or negative limit disables that check.
            if (info.MinPrice > 0 && totalExcTax < info.MinPrice)
            {
                detail += Environment.NewLine;
                detail += string.Format("** USING MIN. PRICE: {0:c}", info.MinPrice);
                detail += Environment.NewLine;
                totalExcTax = info.MinPrice;
            }
            else if (info.MaxPrice > 0 && totalExcTax > info.MaxPrice)
            {
                detail += Environment.NewLine;
                detail += string.Format("** USING MAX. PRICE: {0:c}", info.MaxPrice);
                detail += Environment.NewLine;
                totalExcTax = info.MaxPrice;
            }

            return new TicketChargeInfo
            {
                TotalChargeExcTax = totalExcTax,
                MaxTieredPriceApplied = maxTierIndex,
                TieredPriceDetail = detail,
                SwingRateDetail = swingRateDetail
            };
        }

        /// <summary>
        /// Swing rate for weight billing, chosen by density in tonnes per cubic metre. Below
        /// SwingDensity it charges net combined weight in tonnes times BillingRate1. From
        /// SwingDensity up to 1 it charges container volume times SwingRatePerM3. At 1 or more it
        /// adds the excess tonnes over the volume at SwingRateExcessPerTonne. maxTierIndex is
        /// always 0.
        /// </summary>
        private void CalculateSwing(Ticket ticket, BillingInfo rate, TicketBillingType unitType, decimal minWeight, out int maxTierIndex, out string detail, out decimal totalCharge)
        {
            maxTierIndex = 0;
            totalCharge = 0;
            detail = string.Empty;

            // Non-weight billing leaves the total at zero and only explains why.
            if (unitType != TicketBillingType.Weight)
            {
                detail = "Cannot calculate Swing Rate by volume." + Environment.NewLine;
                return;
            }

            // A missing container or one with no volume also ends with a zero total and the error
            // as the detail.
            var swingInfo = GetSwingRateInfo(ticket, rate);
            if (!string.IsNullOrEmpty(swingInfo.Error))
            {
                detail = swingInfo.Error;
                return;
            }

            decimal density = swingInfo.Density;
            ContainerType container = swingInfo.Container;

            detail = detail + BillingDetail.FormatField("Rate name:", swingInfo.Name) + Environment.NewLine;

            // The band limits match those in GetSwingRateInfo, so the detail's rate name agrees
            // with the band charged here.
            if (density < rate.SwingDensity)
            {
                detail = detail + BillingDetail.FormatField("Density", string.Format("{0:N2} (< {1:N2})", density, rate.SwingDensity)) + Environment.NewLine;

                // Rounded with BillingInfo.RoundMoney to 4 places, like the other bands.
                totalCharge = BillingInfo.RoundMoney(Convert.ToDecimal(ticket.WeightNetCombined.ConvertTo(UnitOfMessure.Tonne).Amount) * rate.BillingRate1, 4);

                detail = detail + BillingDetail.FormatField("Charged by weight",
                    string.Format("{0:c} x {1}", rate.BillingRate1, WeightData.GetStandardWeightText(swingInfo.NormalizedWeight, true))) + Environment.NewLine;
            }
            else if (density >= rate.SwingDensity && density < 1)
            {
                // For example, 6 cubic metres at 40 per cubic metre charges 240 whatever the
                // weight in this band.
                totalCharge = BillingInfo.RoundMoney(container.VolumeM3 * rate.SwingRatePerM3, 4);

                detail = detail + BillingDetail.FormatField("Density", string.Format("{0:N2} (>= {1:N2})", density, rate.SwingDensity)) + Environment.NewLine;
                detail = detail + BillingDetail.FormatField("Container volume", string.Format("{0:N3} M3", container.VolumeM3)) + Environment.NewLine;
                detail = detail + BillingDetail.FormatField("Charged by volume",
                    string.Format("{0:c} x {1:N3}", rate.SwingRatePerM3, container.VolumeM3)) + Environment.NewLine;
            }
            else // >= 1 tonne/M3
            {
                // The excess is normalized tonnes minus the container volume; for example, 12
                // tonnes in a 10 cubic metre container gives an excess of 2.
                decimal excessInM3 = Convert.ToDecimal(swingInfo.NormalizedWeight.ConvertTo(UnitOfMessure.Tonne).Amount) - container.VolumeM3;
                totalCharge = BillingInfo.RoundMoney(container.VolumeM3 * rate.SwingRatePerM3 + (rate.SwingRateExcessPerTonne * excessInM3), 4);

                detail = detail + BillingDetail.FormatField("Density", string.Format("{0:N2} (> 1.00)", density)) + Environment.NewLine;
                detail = detail + BillingDetail.FormatField("Container volume", string.Format("{0:N3} M3", container.VolumeM3)) + Environment.NewLine;
                detail = detail + BillingDetail.FormatField("Charged by volume",
                    string.Format("{0:c} x {1:N3}", rate.SwingRatePerM3, container.VolumeM3)) + Environment.NewLine;

                detail = detail + BillingDetail.FormatField("  + excess weight", string.Format("{0:c} x {1}", rate.SwingRateExcessPerTonne,
                    WeightData.GetStandardWeightText(new WeightData((float)excessInM3, UnitOfMessure.Tonne), true))) + Environment.NewLine;
            }

            // The total line is added for every band that was charged.
            detail = detail + BillingDetail.FormatField("Total", totalCharge.ToString("c")) + Environment.NewLine;
        }

        /// <summary>
        /// Finds the ticket's container among the Bulk container types and computes density as
        /// normalized weight in tonnes divided by volume. The rate name is picked from settings by
        /// band: 0 below SwingDensity, 1 from SwingDensity up to 1, 2 at 1 and above. For example,
        /// 3 tonnes in 6 cubic metres is 0.5, which is band 1 when SwingDensity is 0.3.
        /// </summary>
        public SwingRateInfo GetSwingRateInfo(Ticket ticket, BillingInfo rate)
        {
            var ret = new SwingRateInfo();

            // Container codes are compared ignoring case.
            ContainerType container = ContainerTypes.Find(x => string.Compare(x.Code, ticket.ContainerType, true) == 0);
            if (container == null || container.VolumeM3 <= 0)
            {
                ret.Error = "Cannot calculate Swing Rate because container type not found or its volume is invalid." + Environment.NewLine;
                return ret;
            }
            ret.Container = container;

            var weight = GetNormalizedWeight(ticket, rate.MinWeight);

            // Volume was checked to be positive above, so this division cannot be by zero.
            decimal weightInM3 = Convert.ToDecimal(weight.ConvertTo(UnitOfMessure.Tonne).Amount) / container.VolumeM3;
            ret.NormalizedWeight = weight;
            ret.Density = weightInM3;

            // Same thresholds as CalculateSwing, so name and charge stay consistent.
            if (weightInM3 < rate.SwingDensity)
            {
                ret.Name = Program.Settings.GetSwingRateName(0);
            }
            else if (weightInM3 >= rate.SwingDensity && weightInM3 < 1)
            {
                ret.Name = Program.Settings.GetSwingRateName(1);
            }
            else
            {
                ret.Name = Program.Settings.GetSwingRateName(2);
            }

            return ret;
        }

        /// <summary>
        /// Net combined weight in the ticket's billing unit, with anything zero or negative set to
        /// 0 and anything positive below the minimum raised to it. For example, with a minimum of
        /// 0.5, 0.2 becomes 0.5 but 0 stays 0.
        /// </summary>
        private static WeightData GetNormalizedWeight(Ticket ticket, decimal minWeight)
        {
            var billingUnit = ticket.GetBillingUnitForWeight();

            decimal w = Convert.ToDecimal(ticket.WeightNetCombined.ConvertTo(billingUnit).Amount);
            // An empty or negative weight is not raised to the minimum.
            if (w <= 0) w = 0;
            else if (w < minWeight) w = minWeight;

            return new WeightData((float)w, billingUnit);
        }

        /// <summary>
        /// Works out the billed quantity by unit type and prices it over three tiers. Weight uses
        /// the same normalization as GetNormalizedWeight, and an unknown unit type leaves the
        /// quantity at 0.
        /// </summary>
        private void CalculateNonSwing(Ticket ticket, BillingInfo info, TicketBillingType unitType, decimal minWeight, out int maxTierIndex, out string detail, out decimal totalCharge)
        {
            decimal qty = 0;
            // Weight is converted into the ticket's billing unit before the minimum is applied.
            if (unitType == TicketBillingType.Weight)
            {
                var billingUnit = ticket.GetBillingUnitForWeight();
                decimal w = Convert.ToDecimal(ticket.WeightNetCombined.ConvertTo(billingUnit).Amount);
                if (w <= 0) w = 0;
                else if (w < minWeight) w = minWeight;
                qty = w;
            }
            else if (unitType == TicketBillingType.Volume)
            {
                qty = ticket.VolumeAmount;
            }
            else if (unitType == TicketBillingType.Quantity)
            {
                qty = Convert.ToDecimal(ticket.Quantity);
            }

            // Tier boundaries and rates are paired by position: MaxQty1 with BillingRate1, and so
            // on.
            totalCharge = CalculateTieredPricing(qty, info.MinQty,
                new decimal[] { info.MaxQty1, info.MaxQty2, info.MaxQty3 },
                new decimal[] { info.BillingRate1, info.BillingRate2, info.BillingRate3 },
                out maxTierIndex, out detail);
        }

        /// <returns>Total, excluding tax</returns>
        private decimal CalculateTieredPricing(decimal amount, decimal min, decimal[] tiers, decimal[] rates, out int maxTierIndex, out string detail)
        {
            // Returns the total before tax, the last tier index used and a fixed-width breakdown.
            var sb = new StringBuilder();
            detail = string.Empty;

            maxTierIndex = 0;

            // With an invalid tier setup the result is amount times the first rate: no minimum, no
            // rounding and an empty breakdown.
            if (!BillingInfo.IsValidTieredPricing(min, tiers))
            {
                Logger.Warn(LogSource, string.Format("Invalid tiered pricing: {0}.", string.Join(",", tiers)));
                
                return rates[0] * amount; // Using BillingRate1
            }
            
            // The minimum quantity is applied before tiering.
            if (amount < min) amount = min;

            bool reached = false;
            decimal total = 0m;
            decimal prev = 0m;
            for (int i = 0; i < tiers.Length; i++)
            {
                maxTierIndex = i;
                decimal tier = tiers[i];

                // A tier boundary of zero or less, or one above the amount, ends the tiers at the
                // amount. For example, boundaries 10, 20, 0 with rates 5, 4, 3 and amount 25 give
                // 10×5 + 10×4 + 5×3 = 105, with maxTierIndex 2.
                if (amount < tier || tier <= 0)
                {
                    tier = amount;
                    reached = true;
                }

                // Each tier charges only the units between the previous boundary and this one.
                decimal units = tier - prev;
                prev = tier;
                // Each tier's cost is rounded before summing, and the sum is rounded again below.
                decimal cost = BillingInfo.RoundMoney(rates[i] * units, 4);
                
                sb.AppendLine(GetTierDetail(string.Format("Tier {0}", i + 1), rates[i], units, cost));
                
                total += cost;

                if (reached) break;
            }
            
            total = BillingInfo.RoundMoney(total, 4);

            // When all boundaries are positive and below the amount, the rest is listed as REMAIN
            // at zero charge; for example, boundaries 10, 20, 25 with amount 30 leave 5 uncharged.
            if (!reached)
            {
                sb.AppendLine(GetTierDetail("REMAIN", 0, amount - prev, 0));
            }
            sb.AppendLine("--------------------------------------------");
            // The total line shows the amount after the minimum was applied.
            sb.AppendLine(string.Format("Total:     {0,20:N3}   {1,10:c}", amount, total));
            detail = sb.ToString();

            Logger.Info(LogSource, string.Format("Tiered pricing (Amount={0}): {1} = {2:c} (Ext. GST)", amount, detail, total));

            return total;
        }

        /// <summary>
        /// Formats one breakdown row in fixed-width columns so the rows line up in the detail text.
        /// </summary>
        private string GetTierDetail(string title, decimal rate, decimal qty, decimal charge)
        {
            return string.Format("{0,6}: {1,10:c} * {2,10:N3} = {3, 10:c}",
                title, rate, qty, charge);
        }


        /// <summary>
        /// Downloads all prices, stores them when any came back, then rebuilds the priced waste
        /// types from storage.
        /// </summary>
        public void LoadPrices()
        {
            List<BillingInfo> allInfo = Service.GetPrices();
            // An empty or null download leaves the stored prices as they were.
            if (allInfo != null && allInfo.Count > 0) Repository.BillingRepository.SaveBillingInfoList(allInfo, true);

            LoadWasteTypesWithPrice();
        }
        #endregion

        #region Attachment

        /// <summary>
        /// Folder for attachment files; it must be set before attachments are added or removed
        /// photos are purged.
        /// </summary>
        public string AttachmentFileFolder { get; set; }

        /// <summary>
        /// Creates the folder when missing. A creation failure is logged and rethrown so the
        /// attachment is not added.
        /// </summary>
        private void EnsureFolderExist(string folder)
        {
            if (!Directory.Exists(folder)) {
                try {
                    Logger.Info(LogSource, string.Format("Creating attachment folder: \"{0}\"...", folder));
                    Directory.CreateDirectory(folder);
                } catch (Exception x){
                    Logger.Error(LogSource, string.Format("Error when creating attachment folder: {0}", x.Message));
                    throw;
                }
            }
        }

        /// <summary>
        /// Create a new Photo with image from camera.
        /// ticket is a model in memory, need to be saved after this call.
        /// </summary>
        /// <returns>New attachment if success.</returns>
        /// <exception cref="ArgumentNullException">Either parameter is null.</exception>
        public Photo AddPhotoToTicket(Ticket ticket, GenLib.Camera.Photo camPhoto)
        {
            if (ticket == null) {
                throw new ArgumentNullException("ticket");
            }
            if (camPhoto == null) {
                throw new ArgumentNullException("camPhoto");
            }
            CrashReporter.TrackEvent("AddPhotoToTicket");

            // GetTempFileName creates a file on disk; ChangeExtension only changes the name
            // string, so the JPEG is written under a .jpg name beside it.
            string tempFilename = Path.ChangeExtension(Path.GetTempFileName(), "jpg");

            Logger.Info(LogSource, string.Format("Saving image to \"{0}\"...", tempFilename));
            try {
                // A failed save is logged and rethrown, so no photo is added.
                ImageHelper.SaveJpeg(camPhoto.Image, tempFilename, 70);
            } catch (Exception x) {
                Logger.Error(LogSource, string.Format("Error when saving image: {0}", x.Message));
                throw;
            }

            // Camera photos get a GUID file name in the attachment folder and no category.
            return AddAttachmentToTicket(ticket, tempFilename, camPhoto.Description, null, true);
        }

        /// <summary>
        /// Copies a file into the attachment folder and adds a Photo for it to the ticket in memory
        /// only; the caller must save the ticket. A failed copy returns null instead of throwing.
        /// </summary>
        public Photo AddAttachmentToTicket(Ticket ticket, string sourceFilename, string description, string category = null, bool useGuidName = false)
        {
            if (ticket == null)
            {
                throw new ArgumentNullException("ticket");
            }
            if (string.IsNullOrEmpty(sourceFilename))
            {
                throw new ArgumentNullException("sourceFilename");
            }
            CrashReporter.TrackEvent("AddAttachmentToTicket");

            // The folder is created if needed before the copy.
            EnsureFolderExist(AttachmentFileFolder);

            // A GUID name keeps only the source extension; otherwise the source file name is
            // reused as is.
            string targetFilename = useGuidName ?
                string.Format("{0}{1}", Guid.NewGuid().ToString(), Path.GetExtension(sourceFilename)) :
                Path.GetFileName(sourceFilename);
            targetFilename = Path.Combine(AttachmentFileFolder, targetFilename);

            try
            {
                // File.Copy does not overwrite, so a target name that already exists fails here
                // and the method returns null.
                File.Copy(sourceFilename, targetFilename);
                Logger.Info(LogSource, string.Format("Copied attachment file '{0}' to '{1}'", sourceFilename, targetFilename));
            }
            catch (Exception x)
            {
                Logger.Warn(LogSource, string.Format("Failed to copy attachment file '{0}' to '{1}': {2}", sourceFilename, targetFilename, x.Message));
                return null;
            }

            // The new photo carries its ticket number, the bare file name and a local modified
            // time, which marks it for upload.
            Photo photo = new Photo();

            photo.TicketNumber = ticket.TicketNumber;
            photo.FileName = Path.GetFileName(targetFilename);
            photo.Sync.LocalModifiedTimeUTC = DateTime.UtcNow;
            photo.Description = description;
            photo.Category = category;

            // Added to the ticket in memory only; the database entry is written when the ticket is
            // saved.
            ticket.Photos.Add(photo);
            return photo;
        }

        /// <summary>
        /// Photos removed from any ticket since the last save, waiting for PurgeRemovedPhotos.
        /// </summary>
        private List<Photo> _removedPhotos = new List<Photo>();

        /// <summary>
        /// Detaches the photo from the ticket right away and queues it; the record and file are
        /// deleted by the next SaveTicket on this session.
        /// </summary>
        public void RemovePhotoFromTicket(Ticket ticket, Photo photo)
        {
            if (ticket == null)
            {
                throw new ArgumentNullException("ticket");
            }

            if (photo == null)
            {
                throw new ArgumentNullException("photo");
            }

            // A photo not on this ticket is ignored, so removing it twice queues it once.
            if (!ticket.Photos.Contains(photo))
            {
                return;
            }

            ticket.Photos.Remove(photo);
            // Queued rather than deleted, so the deletion happens only when a ticket is saved.
            _removedPhotos.Add(photo);
            CrashReporter.TrackEvent("RemovePhotoFromTicket");
        }

        /// <summary>
        /// Stored in the session store and read on every access.
        /// </summary>
        public bool ShouldUploadPrintedDockets
        {
            get { return Repository.SessionRepository.GetGenericInfo<bool>("ShouldUploadPrintedDockets"); }
            set { Repository.SessionRepository.SetGenericInfo("ShouldUploadPrintedDockets", value); }
        }

        #endregion

        /// <summary>
        /// Stored in the session store and read on every access, like the flag above.
        /// </summary>
        public bool ScheduledWeightEnabled
        {
            get { return Repository.SessionRepository.GetGenericInfo<bool>("ScheduledWeightEnabled"); }
            set { Repository.SessionRepository.SetGenericInfo("ScheduledWeightEnabled", value); }
        }

        /// <summary>
        /// Source name passed to every Logger call in this class.
        /// </summary>
        private static readonly string LogSource = "Session";
    }
}
