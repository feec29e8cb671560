/*
 * Holds the ticket list state for one logged-in Session. Searches read tickets from the local
 * repository into a single list that is cleared and refilled in place and sorted newest first.
 * Missing truck plate numbers and customer names are then filled in from the session's master data
 * and saved back. A WinForms timer started at construction uploads modified tickets and downloads
 * new ones every minute until LogOff stops it. Changes reach listeners through TicketListUpdated,
 * WarningMessageUpdated and SelectedTicketChanged, and the current warning summarises upload
 * errors or the search count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GenLib.Utils;
using WeighbridgeModule.Model;
using WeighbridgeModule.Repository;
using WeighbridgeModule.Utils;
using WeighbridgeModule.Config;
using WeighbridgeModule.Config.Scale;
using System.Net.Http;
using Newtonsoft.Json;

namespace WeighbridgeModule.ViewModel
{
    internal class MainViewModel
    {
        #region Session

        Session _session = null;

        /// <summary>
        /// The auto-refresh timer is created and started here; LogOff stops it.
        /// </summary>
        private MainViewModel() {
            Filter = new TicketSearchFilter();
            // The first tick arrives only after the 60 second interval; its handler uses Session,
            // which the public constructor sets.
            InitAutoRefreshTimer();
        }

        public MainViewModel(Session session) : this() 
        {
            // New searches are limited to this installation's site.
            Filter.SiteNumber = Program.InstallationSettings.SiteNumber;
            this.Session = session;            
            // Keeps list entries current when the session reports a changed ticket.
            this.Session.TicketUpdated += OnSession_TicketUpdated;
        }

        /// <summary>
        /// Tickets not in the current list are ignored; a match is replaced by number and warnings
        /// are recomputed, but TicketListUpdated is not raised.
        /// </summary>
        private void OnSession_TicketUpdated(object sender, TicketUpdatedEventArgs e)
        {
            if (e.Ticket == null) return;
            int i = _tickets.FindIndex(item => item.TicketNumber == e.Ticket.TicketNumber);
            if (i >= 0) {
                _tickets[i] = e.Ticket;
            }
            this.CheckWarning();
        }


        public Session Session
        {
            get { return _session; }
            private set { _session = value; }
        }

        public void LogOff()
        {
            // Stop auto refresh
            _autoRefreshTimer.Enabled = false;
            // The timer is stopped before the session check, so LogOff ends auto refresh even when
            // no session is set.
            _autoRefreshTimer.Dispose();

            if (_session == null) return;
            this._session.LogOff();
            Logger.Info(LogSource, string.Format("User \"{0}\" is logging off.", _session.Token.User.UserName));
        }

        #endregion

        #region Search Tickets

        public TicketSearchFilter Filter { get; private set; }

        /// <summary>
        /// Only search in local database
        /// </summary>
        /// <returns></returns>
        public async Task SearchLocalTickets()
        {
            await SearchLocalTickets(this.Filter);
        }

        /// <summary>
        /// Only search in local database
        /// </summary>
        /// <returns></returns>
        public async Task SearchLocalTickets(TicketSearchFilter filter)
        {
            // The filter becomes the current Filter even if the query then fails.
            if (filter == null) throw new ArgumentNullException("filter");
            this.Filter = filter;

            try
            {
                var tickets = new List<Ticket>();
                // The repository query runs on a worker thread; the list is touched only after it
                // returns, so if it throws InvalidOperationException the list keeps its previous
                // contents.
                await Task.Run(() => { tickets = TicketRepository.GetTickets(Filter); });

                _tickets.Clear();
                // Contents are replaced in place, so the list returned by Tickets stays the same
                // instance.
                _tickets.AddRange(tickets);
                // Sort by latest:
                // 1. latest generation time
                // 2. largest ticket number
                _tickets.Sort(new TicketComparer(System.Windows.Forms.SortOrder.Descending));
            }
            catch (InvalidOperationException ex)
            {
                // Usually because the database is being modified
                Logger.Warn(LogSource, string.Format("InvalidOperationException thrown when searching local tickets: {0}", Shared.FindInnerMostException(ex).Message));
            }

            // Both run after success or a caught failure, refreshing the warning line and the
            // grid.
            this.CheckWarning();
            this.OnTicketListUpdated();
        }

        /// <summary>
        /// Download data from server and then search local records.
        /// </summary>
        /// <returns></returns>
        public async Task DownloadLatestTickets()
        {
            // On success the search's CheckWarning replaces this loading message; on failure the
            // catch replaces it with the error.
            SetWarningMessage("Retrieving latest data from server...", WarningMessageType.Loading);

            try
            {
                await this.Session.GetLatestTickets();

                await this.SearchLocalTickets(Filter);
            }
            catch (Exception ex)
            {
                string message = string.Format("Failed to get latest tickets from server: {0}", ex.Message);
                SetWarningMessage(message, WarningMessageType.Warning);
            }

            // Runs even when the download failed, over whatever the list holds; an exception from
            // the customer lookup is not caught here.
            UpdateTicketsTruckPlateNumbers();
            await UpdateTicketsCustomerNames();
        }

        System.Windows.Forms.Timer _autoRefreshTimer;

        void InitAutoRefreshTimer()
        {
            _autoRefreshTimer = new System.Windows.Forms.Timer();
            _autoRefreshTimer.Interval = 60 * 1000; // 60 seconds
            _autoRefreshTimer.Enabled = true;
            _autoRefreshTimer.Tick += async (a, b) =>
            {
                Logger.Info(LogSource, "Auto refreshing...");
                // The upload call is not awaited; the handler awaits only the download and
                // re-search.
                Session.StartUploadModifiedTickets();
                await DownloadLatestTickets();
            };
        }

        #endregion

        #region Ticket List (Displaying in dataGridView)

        private static readonly string LogSource = "MainViewModel";

        List<Ticket> _tickets = new List<Ticket>();

        /// <summary>
        /// Returns the live list, not a copy, so callers see later searches and in-place ticket
        /// replacements.
        /// </summary>
        public List<Ticket> Tickets
        {
            get { return _tickets; }
        }


        public event EventHandler TicketListUpdated;


        /// <summary>
        /// Raised synchronously on the calling thread, unlike the warning event.
        /// </summary>
        void OnTicketListUpdated()
        {
            // Redraw the grid
            if (TicketListUpdated != null)
            {
                TicketListUpdated(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Current truck number for search and and is the default truck number for new tickets, only used when filter is set to Open Tickets Only or New Ticket
        /// </summary>
        public string CurrentTruckNumber { get; set; }

        #endregion

        #region Warning Message

        /// <summary>
        /// Orders by GenerationTime, treating a missing time as DateTime.MinValue, then by ticket
        /// number parsed as an int, with unparsable numbers as 0. Descending negates the result:
        /// two tickets at 10:00 numbered 105 and 98 compare as 1, which becomes -1, so 105 is
        /// listed first.
        /// </summary>
        class TicketComparer : IComparer<Ticket>
        {
            public TicketComparer() : this(System.Windows.Forms.SortOrder.Ascending)
            {            }

            System.Windows.Forms.SortOrder _order = System.Windows.Forms.SortOrder.Ascending;

            public TicketComparer(System.Windows.Forms.SortOrder order) {
                _order = order;
            }

            public int Compare(Ticket x, Ticket y) {
                var xGenerationTime = x.GenerationTime.HasValue ? x.GenerationTime.Value : DateTime.MinValue;
                var yGenerationTime = y.GenerationTime.HasValue ? y.GenerationTime.Value : DateTime.MinValue;
                int num = xGenerationTime.CompareTo(yGenerationTime);
                if (num == 0) {
                    int n_x, n_y;
                    int.TryParse(x.TicketNumber, out n_x);
                    int.TryParse(y.TicketNumber, out n_y);
                    num = n_x.CompareTo(n_y);
                }
                return _order == System.Windows.Forms.SortOrder.Descending ? -num : num;
            }
        }

        /// <summary>
        /// Priority runs critical upload error, then any upload error, then a truck filter, then a
        /// plain count; e.g. five tickets with one non-critical error give the Warning-type upload
        /// message regardless of the count.
        /// </summary>
        void CheckWarning()
        {
            int errorCount = 0, criticalErrorCount = 0;
            foreach (var t in _tickets) {
                if (!string.IsNullOrEmpty(t.Sync.LastError)) {
                    errorCount++;
                    if (t.Sync.LastErrorIsCritical) {
                        criticalErrorCount++;
                    }
                }
            }

            if (criticalErrorCount > 0)
            {
                string message = string.Format("Critical error occured while uploading tickets.", criticalErrorCount);
                SetWarningMessage(message, WarningMessageType.Critical);
            }
            else if (errorCount > 0) {
                string message = string.Format("Error occured while uploading tickets.", errorCount);
                SetWarningMessage(message, WarningMessageType.Warning);
            }
            else if (!string.IsNullOrWhiteSpace(this.Filter.TruckNumber)) {
                // A truck-filtered result is shown with the Warning type even when no ticket has
                // an error.
                SetWarningMessage(string.Format("Found {0} item(s) for truck \"{1}\".", _tickets.Count, Filter.TruckNumber), WarningMessageType.Warning);
            }
            else {
                SetWarningMessage(string.Format("Found {0} item(s).", _tickets.Count), WarningMessageType.Normal);
            }
        }

        public WarningMessage CurrentWarning { get; private set; }

        public event EventHandler WarningMessageUpdated;


        /// <summary>
        /// Equality looks only at text and type, so repeated refreshes with the same count raise no
        /// event.
        /// </summary>
        void SetWarningMessage(string msg, WarningMessageType type)
        {
            // only trigger event when the warning is different from the previous one
            if (this.CurrentWarning != null && CurrentWarning.Message == msg && CurrentWarning.MessageType == type)
                return;

            this.CurrentWarning = new WarningMessage { Message = msg, MessageType = type };
            this.OnWarningMessageUpdated();
        }

        void ClearWarningMessage()
        {
            if (this.CurrentWarning == null)
                return;

            this.CurrentWarning = null;
            this.OnWarningMessageUpdated();
        }


        void OnWarningMessageUpdated()
        {
            // Handlers are passed to ThreadMarshaller.InvokeOnMainThread instead of being called
            // directly.
            ThreadMarshaller.InvokeOnMainThread(this.WarningMessageUpdated, this, EventArgs.Empty);
        }

        #endregion

        #region Get detail of trucks and customers

        /// <summary>
        /// Update customer names on tickets with lastest master data.
        /// </summary>
        public async Task UpdateTicketsCustomerNames()
        {
            // Collects each distinct customer number from tickets with no name and asks the
            // session once for all of them; with none, it returns before any lookup or event.
            var customerNumbers = new List<decimal>();

            foreach (var t in _tickets) {
                var customerNum = t.CustomerNumber;

                if (string.IsNullOrEmpty(t.CustomerName) && !customerNumbers.Contains(customerNum))
                {
                    customerNumbers.Add(customerNum);
                }
            }
            if (customerNumbers.Count == 0)
                return;


            var customersDict = await this.Session.Customers.FindCustomers(customerNumbers);

            var modifiedTickets = new List<Ticket>();
            foreach (var t in _tickets)
            {
                if (t.CustomerNumber == 0)
                    continue;

                Customer customer = null;
                customersDict.TryGetValue(t.CustomerNumber, out customer);

                // Every ticket whose number is a key in the result is overwritten, not only those
                // that lacked a name.
                if (customer != null) {
                    t.CustomerName = customer.Name;
                    t.CustomerAddress = customer.GetFormatedAddress();
                    t.CustomerClass = customer.Class;

                    modifiedTickets.Add(t);
                }
            }
            // Saved without the repository's checks; TicketListUpdated is raised even if no ticket
            // changed.
            TicketRepository.SaveTicketsWithoutChecking(modifiedTickets);

            // Redraw the grid
            OnTicketListUpdated();
        }

        /// <summary>
        /// Same pattern as customer names but synchronous: distinct truck numbers of tickets
        /// lacking a plate number are looked up together, and nothing is saved or raised if the
        /// session returns no entries.
        /// </summary>
        public void UpdateTicketsTruckPlateNumbers()
        {
            List<string> truckNumbers = new List<string>();
            foreach (var t in _tickets)
            {
                string truckNum = t.TruckNumber;
                if (string.IsNullOrEmpty(truckNum) || !string.IsNullOrEmpty(t.TruckPlateNumber) || truckNumbers.Contains(truckNum)) {
                    continue;
                }
                truckNumbers.Add(truckNum);
            }

            if (truckNumbers.Count == 0) {
                return;
            }

            var dict = this.Session.Trucks.FindTrucksPlateNumbers(truckNumbers);
            if (dict.Count == 0) {
                return;
            }

            var modifiedTickets = new List<Ticket>();

            foreach (var t in _tickets)
            {
                if (string.IsNullOrEmpty(t.TruckNumber))
                    continue;

                Truck truck = null;
                // An entry with a null Truck is skipped, leaving that ticket's plate unchanged.
                if (dict.TryGetValue(t.TruckNumber, out truck) && truck != null)
                {
                    t.TruckPlateNumber = truck.PlateNumber;
                    modifiedTickets.Add(t);
                }
            }
            TicketRepository.SaveTicketsWithoutChecking(modifiedTickets);
            OnTicketListUpdated();
        }

        #endregion

        #region Load and Edit a ticket

        public bool EditTicketEnabled 
        {
            get
            {
                // True once any ticket number has been selected; SelectTicket(null) disables
                // editing.
                return this._selectedTicketNum != null;
            }
        }

        public Ticket LoadTicketDetails(string num) 
        {
            // A null result leaves the list unchanged; a found ticket replaces its list entry
            // without raising TicketListUpdated.
            var ticket = this.Session.LoadTicketDetail(num);
            if (ticket != null) {
                int i = _tickets.FindIndex(e => e.TicketNumber == ticket.TicketNumber);
                if (i >= 0) {
                    _tickets[i] = ticket;
                }
            }
            return ticket; 
        }

        public void SelectTicket(string num)
        {
            SelectedTicketNum = num;
        }

        string _selectedTicketNum;


        internal string SelectedTicketNum
        {
            get { return _selectedTicketNum; }
            private set
            {
                // Selecting the same number again raises nothing; otherwise the event fires
                // synchronously on the setting thread.
                if (_selectedTicketNum == value) return;
                _selectedTicketNum = value;

                if (this.SelectedTicketChanged != null)
                {
                    this.SelectedTicketChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler SelectedTicketChanged;

        public TicketViewModel AddTicket(string truckNumber, int driverId, string anprScaleId, ScaleDirection anprScaleDirection)
        {
            Ticket ticket = this.Session.CreateNewTicket(truckNumber);
            ticket.ExtDriverId = driverId;
            // The ANPR scale becomes the preselected scale; object initialiser values are set
            // before Init runs, so Init sees them.
            var vm = new TicketViewModel(this.Session, ticket)
            {
                SelectedScaleId = anprScaleId,
                AnprScaleId = anprScaleId,
                AnprScaleDirection = anprScaleDirection
            };

            vm.Init();
            return vm;
        }

        public TicketViewModel EditTicket(string ticketNum, string anprScaleId, ScaleDirection anprScaleDirection)
        {
            if (ticketNum == null) return null;

            // Loads full details, refreshing the list entry, before the ticket view model is
            // built.
            Ticket ticket = LoadTicketDetails(ticketNum.ToString());
            var vm = new TicketViewModel(this.Session, ticket)
            {
                SelectedScaleId = anprScaleId,
                AnprScaleId = anprScaleId,
                AnprScaleDirection = anprScaleDirection
            };

            vm.Init();
            return vm;
        }
        #endregion

        #region Status Bar

        public string UploadStatusText 
        {
            get
            {
                // GetFriendlyTimespan treats this value as UTC.
                var lastTime = this.Session.LastUploadTimeUTC;
                if (lastTime.HasValue)
                {
                    return string.Format("Uploaded {0}.", GetFriendlyTimespan(lastTime.Value));
                }
                else
                {
                    return "No upload yet.";
                }
            }
        }

        /// <summary>
        /// t is taken as UTC: it is subtracted from DateTime.UtcNow and shown via ToLocalTime.
        /// Under a minute, including future times, gives just now; 60 to 61 minutes gives 1 hour
        /// ago; above 120 minutes TotalHours is used so days count, e.g. 150 minutes gives 2 hours
        /// 30 min ago and 26 hours gives 26 hours, where ts.Hours would give 2.
        /// </summary>
        string GetFriendlyTimespan(DateTime t) 
        {
            string localFormatedTime = t.ToLocalTime().ToShortTimeString();

            TimeSpan ts = DateTime.UtcNow - t;
            double totalMinutes = ts.TotalMinutes;

            if (totalMinutes < 1) {
                return "just now";
            }
            else if (totalMinutes < 60) {
                // ts.Minutes here equals the whole minutes elapsed, e.g. 45.7 minutes shows 45 min
                // ago.
                return string.Format("{0} min ago ({1})", ts.Minutes, localFormatedTime);
            }
            else if (totalMinutes < (1 + 60)) {
                return string.Format("1 hour ago ({0})", localFormatedTime);
            }
            else if (totalMinutes < 120) {
                return string.Format("{0} hour {1} min ago ({2})", ts.Hours, ts.Minutes, localFormatedTime);
            }
            else return string.Format("{0} hours {1} min ago ({2})", (int)ts.TotalHours, ts.Minutes, localFormatedTime);
        }

        public string UploadingStatusText
        {
            get
            {
                // Empty when no upload is running, so the status text clears.
                if (!this.Session.UploadInProgress) return string.Empty;

                return string.Format("Uploading {0} of {1}...", this.Session.UploadingIndex, this.Session.UploadPendingCount);
            }
        }

        #endregion
    }
}
