/*
 * Backs the weighbridge ticket editing screen. It holds one Ticket (an editable copy when the
 * ticket was already saved), fills its weights from the selected scale or from stored tare
 * weights, prices it, validates it, and saves, pays, refunds or completes it through the Session.
 * Edits made through the Set and Update methods are also copied to the extra-item sub tickets, and
 * each sub ticket is handled by a short-lived child view model that EditSubTicket builds. Each
 * real weight change goes through OnWeightUpdated, which starts a background recalculation and
 * re-runs Validate; RecalculateTotalChargeAsync also ends with Validate. The save methods copy the
 * edited fields back onto the original ticket and switch Ticket to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GenLib.Periphery.Scale;
using GenLib.Utils;
using RMSLib.AppData;
using WeighbridgeModule.Config.Scale;
using WeighbridgeModule.Helper;
using WeighbridgeModule.JasperPrinting;
using WeighbridgeModule.Model;
using WeighbridgeModule.Repository;
using WeighbridgeModule.Utils;

namespace WeighbridgeModule.ViewModel
{
    // Do not implement IEqualityComparer<TicketViewModel>. In UI we need to use a single TicketViewModel instance.
    internal class TicketViewModel : IDisposable
    {
        #region Constructors

        /// <summary>
        /// A ticket that is no longer New (it has been saved) is edited on a copy, and the original is kept in
        /// _originalTicket. The save methods later copy the edited fields back onto that original
        /// and switch Ticket to it. A New ticket is edited in place.
        /// </summary>
        public TicketViewModel(Session session, Ticket ticket)
        {
            Session = session;
            if (ticket.Status != TicketStatus.New)
            {
                //Make a copy from the original ticket.
                _originalTicket = ticket;
                Ticket = (Ticket)General.CopyFrom(_originalTicket);
            }
            else
            {
                Ticket = ticket;
            }

            // The rate embedded in the incoming ticket picks the starting price source. An
            // overridden rate is re-applied through OverridePrice, which also starts a
            // recalculation. A booking rate is kept in _bookingRate so that
            // DoUpdateTotalChargeAsync tries it before any other source.
            var customBillingInfo = ticket.GetEmbeddedRate();
            if (customBillingInfo != null)
            {
                ticket.BillingInfoId = customBillingInfo.IdFromServer;
                if (ticket.BillingRateOverriden)
                {
                    OverridePrice(customBillingInfo);
                }
                else if(customBillingInfo.Source==BillingInfoSource.Booking)
                {
                    _bookingRate = customBillingInfo;
                }
            }
            
            // SetTruckNumber enables the truck, and enables the trailer only when the truck has
            // one. The next call then resets both flags from the saved split type, so this order
            // keeps the stored choice. SetTruckNumber also reloads weights, which reads
            // _originalTicket as set above.
            SetTruckNumber(Ticket.TruckNumber);
            UpdateTruckTrailerBySpiltWeightType(Ticket.SplitWeightType);
        }

        /// <summary>
        /// Builds a child view model for an extra item that shares this one's scale selection, ANPR
        /// settings and paid state. MasterTicketIsPaid feeds CriticalFieldsReadOnly, so a paid
        /// master locks its extra items. Init runs last so that the default weights see all of
        /// these settings.
        /// </summary>
        private TicketViewModel GetSubTicketViewModel(Ticket subTicket)
        {
            var vm = new TicketViewModel(Session, subTicket);
            vm.SelectedScaleId = SelectedScaleId;
            vm.AnprScaleId = AnprScaleId;
            vm.AnprScaleDirection = AnprScaleDirection;
            vm.MasterTicketIsPaid = Ticket.Paid;
            if (Trailer != null)
            {
                // The truck flag is false and the trailer flag true, so UpdateSplitWeightType
                // takes its TrailerOnly branch and the split argument has no effect here.
                vm.UpdateSplitWeightType(false, true, true);
            }
            vm.Init();
            return vm;
        }

        /// <summary>
        /// Asks the session for a new sub ticket of the current ticket and wraps it. The caller
        /// owns the returned view model and should dispose it so its scale event handlers are
        /// removed.
        /// </summary>
        public TicketViewModel AddSubTicket()
        {
            var subTicket = Session.CreateNewSubTicket(Ticket);
            return GetSubTicketViewModel(subTicket);
        }

        /// <summary>
        /// Returns a fresh view model on every call, even for the same index. The loops in this
        /// class wrap it in using so its scale handlers are dropped straight away. A sub ticket
        /// that is no longer New is edited on a copy, exactly as in the constructor.
        /// </summary>
        public TicketViewModel EditSubTicket(int index)
        {
            // Valid indexes run from 0 to SubTickets.Count - 1. With no sub tickets, every index
            // throws.
            if (index < 0 || index >= Ticket.SubTickets.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            var subTicket = Ticket.SubTickets[index];
            return GetSubTicketViewModel(subTicket);
        }
        #endregion

        #region Ready & Cleanup
        /// <summary>
        /// Call this after the constructor and after any scale or split settings have been applied,
        /// as GetSubTicketViewModel does. For saved tickets it re-applies the stored split type. It
        /// then fills empty weights with tare or live scale readings through SetDefaultWeights.
        /// </summary>
        public void Init()
        {
            if (Ticket.Status != TicketStatus.New)
            {
                UpdateTruckTrailerBySpiltWeightType(Ticket.SplitWeightType);
            }

            SetDefaultWeights();
        }

        /// <summary>
        /// Turns live capture off, raising WeightCaptureStatusChanged if it was on. It then unhooks
        /// this object from every device scale, not only the selected one, so no scale event keeps
        /// writing into a closed ticket.
        /// </summary>
        public void Dispose()
        {
            CaptureLiveDataFromInScale = false;
            CaptureLiveDataFromOutScale = false;

            foreach (var scale in Device.Instance.Scales)
            {
                EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(scale, this);
            }
        }
        #endregion


        #region Fields
        /// <summary>
        /// The original ticket if the Ticket is created from it.
        /// </summary>
        private Ticket _originalTicket;
        /// <summary>
        /// Set by ModifyTicketTime and read by EnsureTimeIsCorrect during each save, where it
        /// decides whether the weigh, quantity and volume times are restamped with the creation
        /// time.
        /// </summary>
        private bool _ticketTimeModified;

        /// <summary>
        /// Backing flags for live capture. SetDefaultWeights turns on at most one of them, and if
        /// both are on, UpdateWeightWithLiveData writes to Weight In.
        /// </summary>
        private bool m_captureLiveDataFromInScale;
        private bool m_captureLiveDataFromOutScale;
        /// <summary>
        /// Index of the truck or trailer being weighed, as listed on SelectedTrailer; 0 is the
        /// truck.
        /// </summary>
        private int _selectedTrailer;
        /// <summary>
        /// Scale id chosen in the UI. Null, or an id with no matching device, means no scale, and
        /// SelectedScale then returns null.
        /// </summary>
        private string _selectedScaleId;

        /// <summary>
        /// Re-entrancy guard for RecalculateTotalChargeAsync. A call made while a run is in
        /// progress returns at once and is not queued.
        /// </summary>
        private bool _updatingTotalCharge;
        /// <summary>
        /// While true, RecalculateTotalChargeAsync does nothing at all, so several edits can be
        /// made before a single recalculation.
        /// </summary>
        private bool _suppressTotalChargeUpdate;
        /// <summary>
        /// Result of the last Session.RecaculateTotalCharge call. InvalidTotalCharge treats null as
        /// having no valid charge.
        /// </summary>
        private TicketChargeInfo _currentCharge;
        /// <summary>
        /// Text log of the last pricing run. It is cleared at the start of each run and copied to
        /// Ticket.BillingDetails when the run ends, whether it succeeded or failed.
        /// </summary>
        private StringBuilder _billingDetails = new StringBuilder();
        /// <summary>
        /// Message of the last failed recalculation, or null. While it is set, Validate reports
        /// only this error and AllowManualOverride is false.
        /// </summary>
        private string _lastReaclculationError;
        /// <summary>
        /// Rates in pricing order: a booking rate wins, then an overridden rate, then the customer,
        /// customer-class and site lookups, which are stored in _siteRate.
        /// </summary>
        private BillingInfo _bookingRate;
        private BillingInfo _siteRate;
        private BillingInfo _overriddenRate;
        /// <summary>
        /// Booking linked by UpdateBookingRate. Writing it through LinkedBooking raises
        /// LinkedBookingChanged.
        /// </summary>
        private Booking _linkedBooking;

        /// <summary>
        /// Truck position worked out by GetTruckScaleAndDirection and passed to the traffic light
        /// update in TurnTrafficLightToGreen.
        /// </summary>
        private string m_truckOnScaleId;
        private ScaleDirection m_truckDirection;

        /// <summary>
        /// Cache of sub locations for the ticket's waste type. SubLocationIsValid refills it only
        /// when it is empty, and UpdateSubLocation(int) indexes into it.
        /// </summary>
        private List<Vendor> m_matchedSubLocations = new List<Vendor>();
        #endregion

        #region Constants
        private static readonly String LogSource = "TicketViewModel";
        public static readonly int MaxSubTicketCount = 5;

        public static readonly string HiddenPriceMask = "******";

        private static readonly string _dividerLine = string.Empty;
        #endregion

        #region Events
        /// <summary>
        /// Raised synchronously from the two capture flag setters, and only when a flag actually
        /// changes.
        /// </summary>
        public event EventHandler WeightCaptureStatusChanged;
        /// <summary>
        /// Raised by the SelectedTrailer setter before capture is adjusted and default weights are
        /// applied for the new selection.
        /// </summary>
        public event EventHandler SelectedTrailerChanged;
        /// <summary>
        /// Raised after the handlers have moved to the new scale and its latest reading has gone
        /// through the capture rules.
        /// </summary>
        public event EventHandler SelectedScaleIdChanged;
        /// <summary>
        /// Raised directly from RecalAndReportProgress, on whatever thread runs the recalculation,
        /// with the rate that was used.
        /// </summary>
        public event EventHandler<BillingInfo> PriceCalculated;
        public event EventHandler<Booking> LinkedBookingChanged;

        /// <summary>
        /// LinkedBookingChanged is raised only when the new value differs from the current one, so
        /// setting the same booking object twice stays quiet.
        /// </summary>
        internal Booking LinkedBooking
        {
            get { return _linkedBooking; }
            set
            {
                if(_linkedBooking==value)
                {
                    return;
                }
                _linkedBooking = value;
                LinkedBookingChanged?.Invoke(this, value);
            }
        }

        /// <summary>
        /// Raised on the main thread by OnBillingUpdated for each pricing status message, errors
        /// included.
        /// </summary>
        public event EventHandler<StatusMessageEventArgs> BillingUpdated;

        /// <summary>
        /// Raised on the main thread by OnWeightUpdated, after a weight has actually changed.
        /// </summary>
        public event EventHandler WeightUpdated;

        /// <summary>
        /// Raised on the main thread at the end of every Validate run, and also by
        /// SetDefaultContainerType without revalidating.
        /// </summary>
        public event EventHandler ValidationResultUpdated;

        /// <summary>
        /// Raised synchronously by AddAttachmentToTicket, before the ticket is saved.
        /// </summary>
        public event EventHandler AttachmentListUpdated;

        #endregion

        #region Properties

        #region General
        /// <summary>
        /// While on, each reading from the selected scale overwrites Weight In of the weighing
        /// ticket through UpdateWeightWithLiveData.
        /// </summary>
        public bool CaptureLiveDataFromInScale
        {
            get
            {
                return m_captureLiveDataFromInScale;
            }
            set
            {
                if (m_captureLiveDataFromInScale == value)
                {
                    return;
                }
                m_captureLiveDataFromInScale = value;
                if (WeightCaptureStatusChanged != null)
                {
                    WeightCaptureStatusChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Same as the in flag but for Weight Out. Live readings reach Weight Out only while the in
        /// flag is off.
        /// </summary>
        public bool CaptureLiveDataFromOutScale
        {
            get
            {
                return m_captureLiveDataFromOutScale;
            }
            set
            {
                if (m_captureLiveDataFromOutScale == value)
                {
                    return;
                }
                m_captureLiveDataFromOutScale = value;
                if (WeightCaptureStatusChanged != null)
                {
                    WeightCaptureStatusChanged(this, EventArgs.Empty);                	
                }
            }
        }

        /// <summary>
        /// Snapshot of both capture flags, taken when it is created. Restore, or Dispose, writes
        /// them back through the public setters, so events fire only for flags that differ from
        /// their current values. The usual pattern is a using block around PauseWeightCapture.
        /// </summary>
        public class WeightCaptureState : IDisposable
        {
            private TicketViewModel m_vm;
            public WeightCaptureState(TicketViewModel vm)
            {
                m_vm = vm;
                CaptureLiveDataFromInScale = vm.CaptureLiveDataFromInScale;
                CaptureLiveDataFromOutScale = vm.CaptureLiveDataFromOutScale;
            }
            private bool CaptureLiveDataFromInScale { get; set; }
            private bool CaptureLiveDataFromOutScale { get; set; }

            public void Restore()
            {
                m_vm.CaptureLiveDataFromInScale = CaptureLiveDataFromInScale;
                m_vm.CaptureLiveDataFromOutScale = CaptureLiveDataFromOutScale;
            }

            public void Dispose()
            {
                Restore();
            }
        }

        /// <summary>
        /// Temporarily disable live data capture.
        /// </summary>
        /// <returns>A state object that has the original live data capture status. When it is disposed, the original live data capture status will be restored.</returns>
        public WeightCaptureState PauseWeightCapture()
        {
            // The state is taken before the flags are cleared, so disposing it turns capture back
            // on if it was on. The save, pay, refund and complete methods discard the returned
            // state, so capture stays off after them.
            var state = new WeightCaptureState(this);
            CaptureLiveDataFromInScale = false;
            CaptureLiveDataFromOutScale = false;
            return state;
        }

        /// <summary>
        /// Capture is stopped first so that the next scale reading does not overwrite the typed
        /// value. SetWeightIn also clears the in scale id, because the source is not the scale
        /// indicator.
        /// </summary>
        public void UseManualWeightIn(GenLib.Periphery.Scale.WeightData weight)
        {
            CaptureLiveDataFromInScale = false;
            SetWeightIn(weight, TicketWeightSource.ManualInput);
        }

        /// <summary>
        /// Mirror of UseManualWeightIn for the out side.
        /// </summary>
        public void UseManualWeightOut(GenLib.Periphery.Scale.WeightData weight)
        {
            CaptureLiveDataFromOutScale = false;
            SetWeightOut(weight, TicketWeightSource.ManualInput);
        }

        /// <summary>
        /// Set by most edit paths and by OnWeightUpdated. Only the save methods clear it.
        /// </summary>
        public bool TicketIsModified { get; set; }

        public Session Session { get; private set; }
        public Ticket Ticket { get; private set; }

        public Truck Truck { get; private set; }

        public TruckTrailer Trailer { get; private set; }

        /// <summary>
        /// Both enabled flags live on the ticket model, so they are saved with it. The trailer flag
        /// is read and written through Ticket.TrailerTicket.
        /// </summary>
        public bool TruckEnabled
        {
            get { return Ticket.Enabled; }
            private set { Ticket.Enabled = value; }
        }
        public bool TrailerEnabled
        {
            get { return Ticket.TrailerTicket.Enabled; }
            private set { Ticket.TrailerTicket.Enabled = value; }
        }

        /// <summary>
        /// Copied from the master ticket when a sub ticket view model is built, so a paid master
        /// makes its extra items read-only through CriticalFieldsReadOnly.
        /// </summary>
        public bool MasterTicketIsPaid { get; set; }

        /// <summary>
        /// True when a truck is loaded, its customer number is not a COD number according to
        /// Customer.IsCODCustomer, and the ticket's customer differs from the truck's.
        /// </summary>
        public bool LinkedCustomerMismatched
        {
            get
            {
                return (Truck != null && !Customer.IsCODCustomer(Truck.CustomerNumber) && Ticket.CustomerNumber != Truck.CustomerNumber);
            }
        }
        #endregion

        #region Booking
        /// <summary>
        /// Booking search window, from today minus the configured number of days up to today, both
        /// at midnight. With a setting of 7, the window starts seven days before today.
        /// </summary>
        public DateTime BookingStartDate
        {
            get { return DateTime.Today.AddDays(-Program.Settings.SearchBookingsInLastDays); }
        }

        public DateTime BookingEndDate
        {
            get { return DateTime.Today; }
        }
        #endregion

        #region Customer
        /// <summary>
        /// Sets the customer number, details and optional price on the ticket, pushes the customer
        /// fields to every sub ticket, then picks the PO number from the price or the customer.
        /// </summary>
        public void SetCustomer(string custNumText, Model.Customer customer, BillingInfo price = null)
        {
            Ticket base_ticket = Ticket;

            decimal customerNum;
            // Text that is not a decimal number, including an empty box, falls back to the COD
            // customer number. Name, address, class and price-hidden are copied only when a
            // customer object is given; otherwise the previous values stay.
            if (!Decimal.TryParse(custNumText, out customerNum))
            {
                base_ticket.CustomerNumber = Customer.CODCustomerNumber;
            }
            else
            {
                base_ticket.CustomerNumber = customerNum;
            }
            if (customer != null)
            {
                base_ticket.CustomerName = customer.Name;
                base_ticket.CustomerAddress = customer.GetFormatedAddress();
                base_ticket.CustomerClass = customer.Class;
                base_ticket.PriceHidden = customer.PriceHidden;
            }

            foreach (var sub in base_ticket.SubTickets)
            {
                sub.CustomerNumber = base_ticket.CustomerNumber;
                sub.CustomerName = base_ticket.CustomerName;
                sub.CustomerAddress = base_ticket.CustomerAddress;
                sub.CustomerClass = base_ticket.CustomerClass;
                sub.PriceHidden = base_ticket.PriceHidden;
            }

            // A given price becomes the embedded rate and drops any overridden rate, and its waste
            // type, container and hauler are applied. Without a price, the embedded rate is
            // cleared, and the next recalculation falls through to the lookups.
            if (price != null)
            {
                base_ticket.BillingInfoId = price.IdFromServer;
                base_ticket.SetEmbeddedRate(price);
                _overriddenRate = null;
                if (!String.IsNullOrWhiteSpace(price.WasteType))
                {
                    // The waste type must match on both code and service function. When none
                    // matches, the ticket's waste type and service function are left unchanged.
                    var wasteType = Session.WasteTypesWithPrice.Find(x => x.Code == price.WasteType && x.ServiceFunction == price.ServiceFunction);
                    if (wasteType != null)
                    {
                        UpdateWasteType(wasteType);
                    }
                }
                if (!String.IsNullOrWhiteSpace(price.ContainerType))
                {
                    // UpdateContainerType, UpdateWasteType and UpdateHaulerNumber return early on
                    // a locked ticket, so there only the rate and the PO number change.
                    UpdateContainerType(price.ContainerType);
                }
                UpdateHaulerNumber(price.HaulerNumber);
            }
            else
            {
                base_ticket.SetEmbeddedRate(null);
            }


            // A price's PO number takes precedence over the customer's. Example: a customer
            // requires PO "A" and the price has an empty PO that is not required; the result is an
            // empty PONumber with source ServiceLine, not required. With neither a customer nor a
            // price, the PO is cleared, with source Customer.
            var pono_required = false;
            var pono_src = PurchaseOrderNumberSource.Customer;
            string pono = string.Empty;
            if (customer != null)
            {
                pono = customer.PurchaseOrderNum;
                pono_required = customer.PurchaseOrderRequired;
            }
            if (price != null)
            {
                pono = price.PurchaseOrder;
                pono_src = PurchaseOrderNumberSource.ServiceLine;
                pono_required = price.PurchaseOrderRequired;
            }
            PONumber = pono;
            PONumberSource = pono_src;
            PONumberRequired = pono_required;
        }

        /// <summary>
        /// Links the ticket to a booking or, given null, unlinks it. It then updates the booking
        /// rate, blocks until a full recalculation finishes, and repeats the same call for each sub
        /// ticket through a short-lived child view model.
        /// </summary>
        public void SetBooking(Booking booking)
        {
            var t = Ticket;
            
            if (booking == null)
            {
                t.BookingNum = null;
                t.LinkedToExistingBooking = false;

                // Only a PO number that came from a booking is cleared, so a customer's or price's
                // PO survives an unlink.
                if (PONumberSource == PurchaseOrderNumberSource.Booking)
                {
                    PONumber = String.Empty;
                    PONumberRequired = false;
                }
            }
            else
            {
                // The booking's customer number is written directly, without the name, address or
                // class that SetCustomer fills in.
                PONumber = booking.PurchaseOrderNum;
                PONumberRequired = booking.PurchaseOrderRequired;
                PONumberSource = PurchaseOrderNumberSource.Booking;

                t.LinkedToExistingBooking = true;
                t.BookingNum = booking.BookingNum;
                t.CustomerNumber = booking.CustomerNumber;
                t.ContainerType = booking.ContainerType;

                // An empty booking waste type keeps the ticket's current waste type.
                if (!String.IsNullOrEmpty(booking.WasteType))
                {
                    t.WasteType = booking.WasteType;
                }
            }

            // UpdateBookingRate must run before the recalculation so that _bookingRate matches the
            // new link. For a linked ticket it also sets the service function from the booking.
            UpdateBookingRate();
            this.RecalculateTotalChargeAsync().Wait();

            for (int i = 0; i < t.SubTickets.Count; ++i)
            {
                using (var subvm = EditSubTicket(i))
                {
                    subvm.SetBooking(booking);
                }
            }
        }

        public void SetBookingNum(string bookingNum)
        {
            var t = Ticket;
            // An unchanged number is a no-op, so extra items are not revisited; no number (null) and
            // an empty box are the same.
            if (String.Equals(t.BookingNum ?? String.Empty, bookingNum ?? String.Empty))
            {
                Logger.Info(LogSource, $"Booking num unchanged ({t.BookingNum}).");
                return;
            }
            // An empty or null number unlinks through SetBooking(null), which recalculates and
            // updates the sub tickets itself. A non-empty number changes only BookingNum, so
            // LinkedToExistingBooking and the booking rate follow whatever was set before.
            t.BookingNum = bookingNum;

            if (String.IsNullOrEmpty(bookingNum))
            {
                this.SetBooking(null);
            }

            UpdateBookingRate();
            this.RecalculateTotalChargeAsync().Wait();

            for (int i = 0; i < t.SubTickets.Count; ++i)
            {
                using (var subvm = EditSubTicket(i))
                {
                    subvm.SetBookingNum(bookingNum);
                }
            }
        }
        #endregion

        #region Suburb
        /// <summary>
        /// Null clears all three suburb fields to empty strings. The values are then copied to
        /// every sub ticket so that extra items carry the same suburb.
        /// </summary>
        public void SetSuburb(Suburb suburb)
        {
            var ticket = Ticket;
            if (suburb == null)
            {
                ticket.SuburbName = String.Empty;
                ticket.SuburbState = String.Empty;
                ticket.SuburbPostCode = String.Empty;
            }
            else
            {
                ticket.SuburbName = suburb.Name;
                ticket.SuburbState = suburb.State;
                ticket.SuburbPostCode = suburb.PostCode;
            }
            foreach (var subticket in ticket.SubTickets)
            {
                subticket.SuburbName = ticket.SuburbName;
                subticket.SuburbState = ticket.SuburbState;
                subticket.SuburbPostCode = ticket.SuburbPostCode;
            }
        }
        #endregion
		
        #region General Info
        /// <summary>
        /// Only tickets that have not been saved yet can be deleted.
        /// </summary>
        public bool DeleteTicketEnabled
        {
            get
            {
                return Ticket.Status == TicketStatus.New;
            }
        }

        /// <summary>
        /// A null or empty ticket number is shown as N/A.
        /// </summary>
        public static string GetTicketNumberString(Model.Ticket ticket)
        {
            if (!String.IsNullOrEmpty(ticket.TicketNumber))
            {
                return ticket.TicketNumber.ToString();
            }
            else
            {
                return "N/A";
            }
        }

        public string TicketNumber
        {
            get
            {
                return GetTicketNumberString(Ticket);
            }
        }

        /// <summary>
        /// Generation time as a local short date-time, followed by the update stamp in parentheses
        /// when there is one. With neither value, the result is an empty string. The update stamp
        /// is formatted as stored, without ToLocalTime.
        /// </summary>
        public static string GetTicketTimeString(Model.Ticket ticket)
        {
            String r = String.Empty;
            if (ticket.GenerationTime.HasValue)
            {
                DateTime t = ticket.GenerationTime.Value;
                t = t.ToLocalTime();
                r = t.ToString("g");
            }
            if (ticket.UpdateTimeStamp.HasValue)
            {
                r += String.Format(" ({0})", ticket.UpdateTimeStamp.Value.ToString("G"));
            }
            return r;
        }

        public static string GetTicketTimeLongString(Model.Ticket ticket)
        {
            if (ticket.GenerationTime.HasValue)
            {
                DateTime t = ticket.GenerationTime.Value;
                t = t.ToLocalTime();
                return t.ToLongDateString();
            }
            else
            {
                return "N/A";
            }
        }

        /// <summary>
        /// Same local short format as GetTicketTimeString, without the update stamp, and N/A when
        /// no generation time is set.
        /// </summary>
        public string CreateTime
        {
            get
            {
                if (Ticket.GenerationTime.HasValue)
                {
                    DateTime t = Ticket.GenerationTime.Value;
                    t = t.ToLocalTime();
                    return t.ToString("g");
                }
                else
                {
                    return "N/A";
                }
            }
        }

        /// <summary>
        /// The display time is stored in UTC and converted to local time here.
        /// </summary>
        public string UpdateTime
        {
            get
            {
				if(Ticket.UpdateTimeForDisplayUtc.HasValue)
                {
                    DateTime t = Ticket.UpdateTimeForDisplayUtc.Value;
                    t = t.ToLocalTime();
                    return t.ToString("g");
                }
                else
                {
                    return "N/A";
                }
            }
        }

        /// <summary>
        /// Changes the creation time on the ticket and on every sub ticket, and sets
        /// _ticketTimeModified. On the next save, EnsureTimeIsCorrect then restamps the weigh,
        /// quantity and volume times with this value.
        /// </summary>
        public void ModifyTicketTime(DateTime newTime)
        {
            Logger.Warn(LogSource, $"Ticket #{TicketNumber} creation time is changed to \"{newTime:s}\".");
            Ticket.GenerationTime = newTime;
            TicketIsModified = true;
            foreach (var sub in Ticket.SubTickets)
            {
                sub.GenerationTime = newTime;
            }
            _ticketTimeModified = true;   
        }

        public string CriticalErrorMessage
        {
            get
            {
                return Ticket.Sync.LastErrorIsCritical ? Ticket.Sync.LastError : null; // when LastError is null, the UI doesn't deal with it properly
            }
        }

        /// <summary>
        /// Completed tickets also report whether they are paid; any other status shows its enum
        /// name.
        /// </summary>
        public string Status
        {
            get
            {
                if (Ticket.Status == TicketStatus.Completed)
                {
                    if (Ticket.Paid)
                    {
                        return "Completed and paid.";
                    }
                    else
                    {
                        return "Completed but NOT paid yet.";
                    }
                }
                else
                {
                    return Ticket.Status.ToString();
                }
            }
        }
        #endregion

        #region AMC
        /// <summary>
        /// Set only by MakeCorrection, and never cleared in this class. While it is true, live
        /// scale readings are ignored and both weight fields stay editable.
        /// </summary>
        public bool IsMakingCorrection
        {
            get;
            private set;
        }

        /// <summary>
        /// A correction is offered once per view model, only for saved tickets whose critical
        /// fields are still editable.
        /// </summary>
        public bool MakeCorrectionEnabled
        {
            get
            {
                return !IsMakingCorrection && !CriticalFieldsReadOnly && (Ticket.Status != TicketStatus.New);
            }
        }

        /// <summary>
        /// Reads _originalTicket, which the constructor sets for every ticket that is not New, so
        /// call this only while MakeCorrectionEnabled is true. A message is returned only when the
        /// original has no out weight. It names the tare weight for In tickets and the gross weight
        /// otherwise.
        /// </summary>
        public String GetWarningBeforeMakingCorrection()
        {
            if (_originalTicket.WeightOut.IsZero)
            {
                return $"Out Weight ({(_originalTicket.ServiceFunction == TicketServiceFunction.In ? "Tare Weight" : "Gross Weight")}) will be discarded.";
            }
            return null;
        }

        /// <summary>
        /// Puts the saved weights back into the copy, stops live capture, and selects a scale for
        /// the stage the ticket had reached. OnWeightUpdated then recalculates and revalidates.
        /// </summary>
        public void MakeCorrection()
        {
            if (!MakeCorrectionEnabled || IsMakingCorrection)
            {
                return;
            }
            IsMakingCorrection = true;
            Logger.Info(LogSource, $"Making correction to ticket #{Ticket.TicketNumber}");
            CaptureLiveDataFromInScale = false;
            CaptureLiveDataFromOutScale = false;
            ReloadWeights();

            // Inbound when the original has no out weight, otherwise outbound. Changing
            // SelectedScaleId applies the scale's reading only through UpdateWeightWithLiveData,
            // which ignores it now that IsMakingCorrection is set, so the restored weights stay.
            if (_originalTicket.WeightOut.IsZero)
            {
                var scale = GetScale(ScaleDirection.Inbound);
                SelectedScaleId = scale == null ? null : scale.Id;
            }
            else
            {
                var scale = GetScale(ScaleDirection.Outbound);
                SelectedScaleId = scale == null ? null : scale.Id;
            }

            OnWeightUpdated();
        }

        /// <summary>
        /// A completed or paid ticket, or an extra item of a paid master, locks pricing-related
        /// fields. The container, waste type and hauler update methods return early while this is
        /// true.
        /// </summary>
        public bool CriticalFieldsReadOnly
        {
            get
            {
                return Ticket.HasCompleted || Ticket.Paid || MasterTicketIsPaid;
            }
        }

        public bool AllFieldsReadOnly
        {
            get
            {
                return Ticket.HasCompleted;
            }
        }
        public bool ModifyTruckNumberEnabled
        {
            get
            {
                return WasteTypeEnabled;
            }
        }

        /// <summary>
        /// Looks up the truck and its trailer in the local database; an unknown number leaves Truck
        /// and Trailer null and the plate empty. The truck is always enabled and the trailer only
        /// when found. Container types the truck cannot carry are cleared, and weights are reloaded
        /// from the original or discarded. Sub tickets get the same number and plate.
        /// </summary>
        public void SetTruckNumber(string truckNumber)
        {
            Ticket.TruckNumber = truckNumber;

            Truck = Session.Trucks.FindTruckInLocalDatabase(truckNumber);
            Trailer = Truck == null ? null : Session.Trucks.FindTrailerInLocalDatabase(Truck.TrailerId);

            Ticket.TruckPlateNumber = Truck == null ? String.Empty : Truck.PlateNumber;
            Ticket.Enabled = true;
            Ticket.TrailerTicket.Enabled = (Trailer != null);

            ResetContainerTypeIfNeeded(Ticket, Truck);
            ReloadWeights();

            foreach (var sub in Ticket.SubTickets)
            {
                sub.TruckNumber = truckNumber;
                sub.TruckPlateNumber = Ticket.TruckPlateNumber;
                ResetContainerTypeIfNeeded(sub, Truck);
            }
        }
        /// <summary>
        /// An empty container type, no truck, or a truck with no listed container types accepts
        /// anything. Otherwise the type must exactly match one comma-separated entry: with
        /// "BIN,SKIP", "SKIP" passes while "skip" or "HOOK" fail.
        /// </summary>
        public bool ContainerTypeSupportedByTruck(string contType, Truck truck)
        {
            if (String.IsNullOrEmpty(contType) || truck == null)
            {
                return true;
            }
            var containers = new string[0];
            if (!String.IsNullOrEmpty(truck.ContainerTypes))
            {
                containers = truck.ContainerTypes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            if (containers.Length > 0 && !containers.Contains(contType))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Used for the main ticket and for each sub ticket, so an unsupported container is cleared
        /// on all of them.
        /// </summary>
        private void ResetContainerTypeIfNeeded(Ticket ticket, Truck truck)
        {
            if (!ContainerTypeSupportedByTruck(ticket.ContainerType, truck))
            {
                ticket.ContainerType = string.Empty;
            }
        }
        /// <summary>
        /// Container type and hauler follow the master ticket and cannot be edited on an extra
        /// item.
        /// </summary>
        public bool ContainerTypeEnabled
        {
            get
            {
                return WasteTypeEnabled && !Ticket.IsSubTicket;
            }
        }
        /// <summary>
        /// Editable only while the ticket is not locked and is either still New or under
        /// correction.
        /// </summary>
        public bool WasteTypeEnabled
        {
            get
            {
                return (!CriticalFieldsReadOnly && ((Ticket.Status == TicketStatus.New) || IsMakingCorrection));
            }
        }
        public bool HaulerNumberEnabled
        {
            get
            {
                return WasteTypeEnabled && !Ticket.IsSubTicket;
            }
        }
        public bool BookingEditEnabled
        {
            get
            {
                return WasteTypeEnabled;
            }
        }

        public bool UnlinkBookingEnabled
        {
            get
            {
                return BookingEditEnabled && !String.IsNullOrEmpty(Ticket.BookingNum);
            }
        }

        /// <summary>
        /// The customer can be chosen only while no booking number is set, because SetBooking takes
        /// the customer number from the booking.
        /// </summary>
        public bool CustomerEditEnabled
        {
            get
            {
                return WasteTypeEnabled && String.IsNullOrEmpty(Ticket.BookingNum);
            }
        }

        /// <summary>
        /// After the general locks, the original ticket's weights decide. A new ticket allows
        /// Weight In. An original with Weight In recorded but no out weight locks Weight In, so
        /// only Weight Out can be taken. An original with an out weight but no in weight allows
        /// Weight In. With both recorded, Weight In stays locked unless a correction is in
        /// progress.
        /// </summary>
        public bool WeightInEnabled
        {
            get
            {
                if (CriticalFieldsReadOnly)
                {
                    return false;
                }
                //Disable manual input of weight if not weighing this tuck/trailers
                if (!SelectedTrailerEnabled)
                {
                    return false;
                }
                if (IsMakingCorrection)
                {
                    return true;
                }
                if (_originalTicket == null)
                {
                    return true;
                }
                else if (_originalTicket.WeightOut.IsZero)
                {
                    return false;
                }
                else if (_originalTicket.WeightIn.IsZero)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same checks as WeightInEnabled, except that Weight Out is open only while the original
        /// has no out weight. Once Weight Out is recorded, it stays locked until a correction
        /// starts.
        /// </summary>
        public bool WeightOutEnabled
        {
            get
            {
                if (CriticalFieldsReadOnly)
                {
                    return false;
                }
                //Disable manual input of weight if not weighing this tuck/trailers
                if (!SelectedTrailerEnabled)
                {
                    return false;
                }
                if (IsMakingCorrection)
                {
                    return true;
                }
                if (_originalTicket == null)
                {
                    return true;
                }
                else if (_originalTicket.WeightOut.IsZero)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reads ValidationResultForSaving, which stays null until Validate has run at least once.
        /// </summary>
        public bool SaveButtonEnabled
        {
            get
            {
                return !ValidationResultForSaving.HasError;
            }
        }

        public bool CompleteButtonEnabled
        {
            get
            {
                return !Ticket.HasCompleted && !ValidationResultForCompleting.HasError;
            }
        }

        /// <summary>
        /// Checks in order: hidden prices never need payment; a COD number always does; a
        /// booking-linked ticket never does. Otherwise an unknown customer needs payment, and a
        /// known one only when paying by cash, cheque or credit card. Example: an account customer
        /// with any other payment method on an unlinked ticket gives false.
        /// </summary>
        public bool NeedToPay
        {
            get
            {
                if(PriceHidden)
                {
                    return false;
                }
                if (Customer.IsCODCustomer(Ticket.CustomerNumber))
                {
                    return true;
                }
                if(Ticket.LinkedToExistingBooking)
                {
                    return false;
                }
                //Use case:
                //  Scale delivery + linked to customer account + an easy pass transaction id filled in and ticket paid
                //       > no need to show the payment screen because the customer account will be charged eventually when the transaction id is credited.
                //  Scale delivery + linked to Running pad customer
                //       > need to pay
                var cust = Session.Customers.FindCustomer(Ticket.CustomerNumber.ToString(), false);
                if (cust == null)
                {
                    return true;
                }
                return cust.PaymentMethod == CustomerPaymentMethod.Cash || cust.PaymentMethod == CustomerPaymentMethod.Cheque || cust.PaymentMethod == CustomerPaymentMethod.CreditCard;
            }
        }

        /// <summary>
        /// Needs a positive grand total including tax and extra items, no payment yet, prices
        /// shown, and no completion errors. Unlike PriceHidden, this reads only the ticket's own
        /// flag, not the customer's.
        /// </summary>
        public bool ReadyToPay
        {
            get
            {
                return Ticket.GrandTotalChargeIncTax > 0 && !Ticket.Paid && (!Ticket.PriceHidden) && !ValidationResultForCompleting.HasError;
            }
        }

        public bool PrintButtonEnabled
        {
            get
            {
                return Ticket.Status != TicketStatus.Void; //Do not allow printing voided tickets.
            }
        }

        #endregion

        #region Weight

        /// <summary>
        /// A zero weight shows as N/A. Other weights are converted to the rate's weight unit before
        /// formatting, so a scale reading in kilograms may be shown in tonnes.
        /// </summary>
        public string FormatWeightText(WeightData weight)
        {
            if (weight.IsZero)
            {
                return "N/A";
            }
            UnitOfMessure unit = Ticket.GetBillingUnitForWeight();
            weight = weight.ConvertTo(unit);
            return WeightData.GetStandardWeightText(weight, true);
        }

        /// <summary>
        /// Zero unless both the truck and the trailer have a tare; otherwise their sum plus the
        /// container tare. Example: truck 10 t, trailer 6 t and container 2 t give 18 t. A truck
        /// with no tare gives zero even when the trailer has one.
        /// </summary>
        public WeightData TruckAndTrailerAndContainerTareWeight
        {
            get
            {
                if (TruckTareWeight.IsZero || TrailerTareWeight.IsZero)
                {
                    return WeightData.Zero;
                }
                var r = TruckTareWeight + TrailerTareWeight;
                if (!r.IsZero)
                {
                    return r + ContainerTareWeight;
                }
                else
                {
                    return r;
                }
            }
        }

        /// <summary>
        /// Container tare is added only when the truck tare is known, so a missing truck tare never
        /// yields a container-only tare.
        /// </summary>
        public WeightData TruckAndContainerTareWeight
        {
            get
            {
                var r = TruckTareWeight;
                if (!r.IsZero)
                {
                    return r + ContainerTareWeight;
                }
                else
                {
                    return r;
                }
            }
        }
        /// <summary>
        /// Extra items never take the truck tare, so tare defaults apply only to the main ticket. A
        /// stored tare of zero or less counts as none.
        /// </summary>
        public WeightData TruckTareWeight
        {
            get
            {
                if (!Ticket.IsSubTicket && Truck != null && Truck.TareWeightInKg > 0)
                {
                    return Truck.TareWeight;
                }
                else
                {
                    return WeightData.Zero;
                }
            }
        }

        /// <summary>
        /// Writes the new tare, the current time and an expiry a configured number of days ahead
        /// onto the shared Truck object, then saves it. On failure, the three old values are put
        /// back before the exception is rethrown, so the in-memory truck matches what is stored.
        /// With no truck loaded, nothing happens.
        /// </summary>
        public async Task SaveTruckTareWeight(WeightData weight)
        {
            if (Truck == null)
            {
                return;
            }

            var origWeight = Truck.TareWeightInKg;
            var origDate = Truck.TareWeightDate;
            var origExpiry = Truck.TareWeightExpiryDate;

            Truck.TareWeightInKg = Convert.ToDecimal(weight.AmountInKg);
            Truck.TareWeightDate = DateTime.Now;
            Truck.TareWeightExpiryDate = DateTime.Now.AddDays(Program.Settings.TruckTareWeightExpiryDays);

            try
            {
                await Session.Trucks.SaveTruckTareWeight(Truck);
            }
            catch (Exception)
            {
                Truck.TareWeightInKg = origWeight;
                Truck.TareWeightDate = origDate;
                Truck.TareWeightExpiryDate = origExpiry;

                throw;
            }
        }

        /// <summary>
        /// Container tare is added only when the trailer tare is known.
        /// </summary>
        public WeightData TrailerAndContainerTareWeight
        {
            get
            {
                var r = TrailerTareWeight;
                return r.IsZero ? r : r + ContainerTareWeight;
            }
        }
        /// <summary>
        /// A trailer tare of zero or less is treated as unknown, which switches off the tare
        /// defaults that depend on it.
        /// </summary>
        public WeightData TrailerTareWeight
        {
            get
            {
                if (Trailer != null && Trailer.TareWeightInKg > 0)
                {
                    return Trailer.TareWeight;
                }
                else
                {
                    return WeightData.Zero;
                }
            }
        }

        /// <summary>
        /// Same write, save and roll-back pattern as SaveTruckTareWeight. Trailers also use the
        /// truck expiry setting.
        /// </summary>
        public async Task SaveTrailerTareWeight(WeightData weight)
        {
            if (Trailer == null)
            {
                return;
            }

            var origWeight = Trailer.TareWeightInKg;
            var origDate = Trailer.TareWeightDate;
            var origExpiry = Trailer.TareWeightExpiryDate;

            Trailer.TareWeightInKg = Convert.ToDecimal(weight.AmountInKg);
            Trailer.TareWeightDate = DateTime.Now;
            Trailer.TareWeightExpiryDate = DateTime.Now.AddDays(Program.Settings.TruckTareWeightExpiryDays);

            try
            {
                await Session.Trucks.SaveTruckTrailerTareWeight(Trailer);
            }
            catch (Exception)
            {
                Trailer.TareWeightInKg = origWeight;
                Trailer.TareWeightDate = origDate;
                Trailer.TareWeightExpiryDate = origExpiry;

                throw;
            }
        }

        /// <summary>
        /// Matches the ticket's container code against the session's container types and parses the
        /// configured tare with its unit. An unknown code, or a value WeightData cannot parse,
        /// yields zero, which the tare sums treat as no container.
        /// </summary>
        public WeightData ContainerTareWeight
        {
            get
            {
                var container = Session.ContainerTypes.Find(x => x.Code == Ticket.ContainerType);
                if (container != null)
                {
                    var weight = WeightData.Zero;
                    if (WeightData.TryParse(container.TareWeight.ToString(), container.TareWeightUom, out weight))
                    {
                        return weight;
                    }
                }
                return WeightData.Zero; //use zero weight if no tare weight has been configured for the currently selected container type
            }
        }
        /// <summary>
        /// True if expired.
        /// </summary>
        public bool TruckTareWeightExpired
        {
            // A truck without an expiry date never counts as expired. A date before today does,
            // while today's date is still valid.
            get
            {
                if (Truck != null)
                {
                    return Truck.TareWeightExpiryDate != null && Truck.TareWeightExpiryDate < DateTime.Today;
                }
                else
                {
                    return false;
                }
            }
        }

        public String TruckTareWeightDesc { get; private set; }

        /// <summary>
        /// Fallback order: first the scale the user selected; then the first configured scale whose
        /// ValidDirections include the direction, looked up as a device; then the single device
        /// showing a non-zero reading. Returns null when none of these applies.
        /// </summary>
        private ScaleDevice GetScale(ScaleDirection direction)
        {
            var scale = SelectedScale;
            if (scale == null)
            {
                scale = GetFirstValidScale(direction);
            }
            if (scale == null)
            {                
                scale = GetOnlyScaleHasData();
            }
            return scale;
        }

        /// <summary>
        /// Only the first configured match is tried. If no device has its id, the result is null
        /// rather than the next match.
        /// </summary>
        private ScaleDevice GetFirstValidScale(ScaleDirection direction)
        {
            var scale = Program.Settings.Scales.FirstOrDefault(e => e.ValidDirections.HasFlag(direction));
            if (scale == null)
            {
                return null;
            }
            return Device.Instance.FindScale(scale.Id);
        }

        /// <summary>
        /// Returns a scale only when exactly one device reads non-zero. With one scale at 12 t and
        /// the rest at zero, it returns that scale. With two non-zero readings, or none, it returns
        /// null and leaves the choice open.
        /// </summary>
        private ScaleDevice GetOnlyScaleHasData()
        {
            ScaleDevice scale = null;
            foreach (var e in Device.Instance.Scales)
            {
                if (!e.LatestWeight.Weight.IsZero)
                {
                    if (scale != null)
                    {
                        return null;
                    }
                    scale = e;
                }
            }
            return scale;
        }

        /// <summary>
        /// Restores weights and their times from the saved original, or discards them for a new
        /// ticket. With an Unknown service function, weights are discarded even for a saved ticket,
        /// and the scale selection is cleared, which also unhooks the old scale's handler.
        /// </summary>
        public void ReloadWeights()
        {
            if (Ticket.ServiceFunction != TicketServiceFunction.Unknown)
            {
                if (_originalTicket != null)
                {
                    Ticket.WeightIn = _originalTicket.WeightIn;
                    Ticket.WeightInTime = _originalTicket.WeightInTime;
                    Ticket.WeightOut = _originalTicket.WeightOut;
                    Ticket.WeightOutTime = _originalTicket.WeightOutTime;
                }
                else
                {
                    Ticket.DiscardWeightIn();
                    Ticket.DiscardWeightOut();
                }
            }
            else
            {
                Ticket.DiscardWeightIn();
                Ticket.DiscardWeightOut();
                SelectedScaleId = null;
            }
        }

        /// <summary>
        /// Fills only the empty weights of the ticket being weighed. The in side takes the stored
        /// tare for Out tickets; otherwise it arms capture on an inbound scale and takes its
        /// current reading. The out side does the mirror for In tickets, but arms capture only if
        /// the in side is not already capturing, so at most one flag ends up on.
        /// </summary>
        private void SetDefaultWeights()
        {
            var sf = Ticket.ServiceFunction;

            //Default to no live data.
            CaptureLiveDataFromInScale = false;
            CaptureLiveDataFromOutScale = false;

            // A disabled truck or trailer keeps both capture flags off and its weights untouched.
            if (!WeighingTicket.Enabled)
            {
                Logger.Info(LogSource, "Weighing ticket is disabled, SetDefaultWeights is aborted.");
                return;
            }

            // Tare comes from the trailer for trailer tickets and from the truck otherwise, each
            // with the container tare added when known.
            var tareWeight = WeighingTicket.IsTrailerTicket ? TrailerAndContainerTareWeight : TruckAndContainerTareWeight;

            if (WeighingTicket.WeightIn.IsZero)
            {
                var scale = GetScale(ScaleDirection.Inbound);

                //Set default WeightIn
                if (!tareWeight.IsZero && sf == TicketServiceFunction.Out)
                {
                    SetWeightIn(tareWeight, TicketWeightSource.TruckTareWeight);
                }
                else if(scale!=null)
                {
                    //Input weight from scale reader.
                    if (!IsMakingCorrection)//Because the in-weight will be discarded during calibration.
                    {
                        UsedScaleIdForInWeight = scale.Id;
                        SetWeightIn(scale.LatestWeight.Weight, TicketWeightSource.ScaleIndicator);                        
                    }
                    // Capture stays armed during a correction, but UpdateWeightWithLiveData
                    // ignores readings then, so the restored in weight is kept.
                    CaptureLiveDataFromInScale = true;
                    SelectedScaleId = scale.Id;
                }
            }

            // Example: on a new In ticket with no tare, the in side arms inbound capture, so this
            // branch sets nothing and Weight Out is left empty for now.
            if (WeighingTicket.WeightOut.IsZero)
            {
                var scale = GetScale(ScaleDirection.Outbound);

                //Set default WeightOut
                if (!tareWeight.IsZero && sf == TicketServiceFunction.In)
                {
                    SetWeightOut(tareWeight, TicketWeightSource.TruckTareWeight);
                }
                else if(scale!=null && !CaptureLiveDataFromInScale)
                {
                    //Input weight from scale reader.
                    if (!IsMakingCorrection)
                    {
                        SetWeightOut(scale.LatestWeight.Weight, TicketWeightSource.ScaleIndicator);
                    }
                    CaptureLiveDataFromOutScale = true;
                    SelectedScaleId = scale.Id;
                }
            }
        }

        /// <summary>
        /// Re-applies the tare after a container change, but only on a side whose current source is
        /// TruckTareWeight, so weights taken from a scale or typed by hand are never replaced.
        /// </summary>
        public void UpdateTruckTareWeight()
        {
            var tareWeight = WeighingTicket.IsTrailerTicket ? TrailerAndContainerTareWeight : TruckAndContainerTareWeight;

            if (tareWeight.IsZero)
            {
                return;
            }

            if (WeighingTicket.ServiceFunction == TicketServiceFunction.In && WeighingTicket.WeightOutSource == TicketWeightSource.TruckTareWeight)
            {
                SetWeightOut(tareWeight, TicketWeightSource.TruckTareWeight);
            }
            else if (WeighingTicket.ServiceFunction == TicketServiceFunction.Out && WeighingTicket.WeightInSource == TicketWeightSource.TruckTareWeight)
            {
                SetWeightIn(tareWeight, TicketWeightSource.TruckTareWeight);
            }
        }

        /// <summary>
        /// Puts the tare on the empty-truck side: Weight Out for In tickets, Weight In for Out
        /// tickets. With noContainer, the bare truck or trailer tare is used instead of the sum
        /// with the container tare. An Unknown service function or a zero tare changes nothing.
        /// </summary>
        public void UseTruckTareWeight(bool noContainer)
        {
            var ticket = WeighingTicket;

            var tareWeight = ticket.IsTrailerTicket ? TrailerAndContainerTareWeight : TruckAndContainerTareWeight;
            if(noContainer)
            {
                tareWeight = ticket.IsTrailerTicket ? Trailer.TareWeight : Truck.TareWeight;
            }

            if (tareWeight.IsZero)
            {
                return;
            }

            //Set WeightOut/WeightIn to tare weight.
            if (ticket.ServiceFunction == TicketServiceFunction.In)
            {
                ticket.WeightOutSource = TicketWeightSource.TruckTareWeight;
                this.SetWeightOut(tareWeight, TicketWeightSource.TruckTareWeight);
            }
            else if (ticket.ServiceFunction == TicketServiceFunction.Out)
            {
                ticket.WeightInSource = TicketWeightSource.TruckTareWeight;
                this.SetWeightIn(tareWeight, TicketWeightSource.TruckTareWeight);
            }
        }
        #endregion Weight

        #region Quantity

        public int MaxQuantity
        {
            get
            {
                return 99999;
            }
        }
        /// <summary>
        /// Returns an error message, or null when the input is valid. Example: "abc" is invalid,
        /// "0" is too small, "100000" is above 99999, and "250" passes with n = 250.
        /// </summary>
        public String ValidateQuantityInput(string text, out int n)
        {
            n = 0;
            if (!Int32.TryParse(text, out n))
            {
                return "Invalid number.";
            }
            else if (n <= 0)
            {
                return "Quantity must be greater than 0.";
            }
            else if (n > MaxQuantity)
            {
                return $"Quantity must be less than {MaxQuantity}.";
            }
            return null;
        }

        /// <summary>
        /// Out-of-range values are stored as zero, which Validate then reports as an error. The
        /// recalculation runs without being awaited and ends with its own Validate; the direct
        /// Validate call updates the result straight away.
        /// </summary>
        public void UpdateQuantity(int qty)
        {
            if (qty < 0 || qty > MaxQuantity)
            {
                qty = 0;
            }
            Ticket.Quantity = qty;
            Ticket.QuantityUpdatedTime = Shared.EnsureLocalTime(DateTime.Now);
            RecalculateTotalChargeAsync().FireAndForget();

            TicketIsModified = true;
            Validate();
        }
        #endregion

        #region Volume

        /// <summary>
        /// The rate's unit is normalised first. When it reads M3, in any letter case, the limit is
        /// 10,000; for any other unit it is 10,000,000.
        /// </summary>
        public decimal MaxVolume
        {
            get
            {
                var u = BillingUnit;
                UnitOfMessure unit;
                if (WeightData.TryParseUnitOfMeasurement(u, out unit))
                {
                    u = WeightData.GetStandardUomText(unit);
                }
                if (String.Equals(u, "M3", StringComparison.OrdinalIgnoreCase))
                {
                    return 10000;
                }
                else
                {
                    return 10000000;
                }
            }
        }
        /// <summary>
        /// Same checks as for quantity. The limit message is formatted in the ticket's billing
        /// unit, with three decimals for M3.
        /// </summary>
        public String ValidateVolumeInput(string text, out decimal n)
        {
            n = 0;
            if (!Decimal.TryParse(text, out n))
            {
                return "Invalid number.";
            }
            else if (n <= 0)
            {
                return "Volume must be greater than 0.";
            }
            else if (n > MaxVolume)
            {
                return $"Volume must be less than {GetVolumeText(MaxVolume, Ticket.BillingUnit,true)}.";
            }
            return null;
        }

        /// <summary>
        /// Like UpdateQuantity: a bad value becomes zero, and Validate flags it.
        /// </summary>
        public void UpdateVolume(decimal volume)
        {
            Logger.Info(LogSource, $"UpdateVolume: {volume}");
            if (volume < 0 || volume > MaxVolume)
            {
                volume = 0m;
            }
            Ticket.VolumeAmount = volume;
            Ticket.VolumeUpdatedTime = Shared.EnsureLocalTime(DateTime.Now);
            RecalculateTotalChargeAsync().FireAndForget();

            TicketIsModified = true;
            Validate();
        }

        /// <summary>
        /// M3 amounts get three decimals and other units none, both with thousand separators; uom
        /// must not be null. Example in an English culture: 1234.5 with "M3" and the unit gives
        /// "1,234.500 M3", while 1234.4 with "L" gives "1,234 L".
        /// </summary>
        public static string GetVolumeText(decimal volume, string uom, bool includingUom)
        {
            var f = "{0:#,##0}";
            if(uom.Equals("M3", StringComparison.OrdinalIgnoreCase))
            {
                f = "{0:#,##0.000}";
            }
            if(includingUom)
            {
                f = f + " {1}";
            }
            return String.Format(f, volume, uom);
        }
        #endregion

        #region WeightQuantityText
        /// <summary>
        /// Fills the outputs by billing type. For weight, all three are the combined
        /// truck-and-trailer values in the billing unit, with zero values left empty. For quantity
        /// and volume, only net is set. Any other type leaves all three empty.
        /// </summary>
        public static void GetWeightQuantityText(Model.Ticket ticket, out string gross, out string tare, out string net)
        {
            gross = tare = net = String.Empty;

            if (ticket.BillingUnitType == TicketBillingType.Weight)
            {
                var unit = ticket.GetBillingUnitForWeight();

                gross = GetWeightText(ticket.WeightGrossCombined.ConvertTo(unit));
                tare = GetWeightText(ticket.WeightTareCombined.ConvertTo(unit));
                net = GetWeightText(ticket.WeightNetCombined.ConvertTo(unit));
            }
            else if (ticket.BillingUnitType == TicketBillingType.Quantity)
            {
                net = String.Format("Quantity: {0}", ticket.Quantity);
            }
            else if (ticket.BillingUnitType == TicketBillingType.Volume)
            {
                net = GetVolumeText(ticket.VolumeAmount, ticket.BillingUnit, true);
            }
        }

        public static String GetWeightText(WeightData w)
        {
            if (!w.IsZero)
            {
                return WeightData.GetStandardWeightText(w, true);
            }
            else
            {
                return String.Empty;
            }
        }
        #endregion

        #region Container

        /// <summary>
        /// Ignored while critical fields are locked. On a real change it marks the ticket modified,
        /// copies the type to the sub tickets, and re-applies the tare if it is in use, since the
        /// container tare is part of it. No recalculation is started here.
        /// </summary>
        public void UpdateContainerType(String id)
        {
            if (CriticalFieldsReadOnly)
            {
                return;
            }
            Logger.Info(LogSource, String.Format("UpdateContainerType: {0}", id));
            if (Ticket.ContainerType != id)
            {
                Ticket.ContainerType = id;
                TicketIsModified = true;
                foreach (var sub in Ticket.SubTickets)
                {
                    sub.ContainerType = id;
                }
                UpdateTruckTareWeight();
            }
        }

        /// <summary>
        /// Stores the session-wide default and re-raises ValidationResultUpdated, which lets
        /// listeners refresh IsDefaultContainerTypeSelected without a new Validate.
        /// </summary>
        public void SetDefaultContainerType(String id)
        {
            Session.DefaultContainerTypeId = id;
            OnValidationResultUpdated();
        }

        public bool IsDefaultContainerTypeSelected
        {
            get { return Ticket.ContainerType == Session.DefaultContainerTypeId; }
        }
        #endregion

        #region WasteType

        /// <summary>
        /// A null waste type clears the code and sets the service function to Unknown. A
        /// booking-linked ticket keeps its service function whatever the waste type says. Any
        /// change re-reads the booking rate but does not recalculate the charge.
        /// </summary>
        public void UpdateWasteType(WasteType wasteType)
        {
            if (CriticalFieldsReadOnly)
            {
                return;
            }
            TicketServiceFunction sf = TicketServiceFunction.Unknown;
            string id = string.Empty;
            if (wasteType != null)
            {
                id = wasteType.Code;
                sf = wasteType.ServiceFunction;
                WasteIdRequired = wasteType.WasteIdRequired;
                if (Ticket.LinkedToExistingBooking)
                {
                    sf = Ticket.ServiceFunction; //Not changing order SF.
                }
            }
            else
            {
                WasteIdRequired = false;
            }
            Logger.Info(LogSource, $"UpdateWasteType: {id}, {sf}");

            bool modifiedTicket = false;
            if (!String.Equals(Ticket.WasteType, id, StringComparison.Ordinal))
            {
                Ticket.WasteType = id;
                modifiedTicket = true;
            }

            // A change of service function swaps which side the tare and the live capture belong
            // to, so weights are reloaded and the defaults re-applied. Moving to Unknown discards
            // both weights first.
            if (Ticket.ServiceFunction != sf)
            {
                if (sf == TicketServiceFunction.Unknown)
                {
                    Ticket.DiscardWeightIn();
                    Ticket.DiscardWeightOut();
                }
                Ticket.ServiceFunction = sf;
                ReloadWeights();//reload in weight & out weight if service function is changed.
                SetDefaultWeights();
                modifiedTicket = true;
            }
            if (modifiedTicket)
            {
                UpdateBookingRate();
                TicketIsModified = true;
            }
        }

        /// <summary>
        /// Set by UpdateWasteType from the chosen waste type, and checked by Validate against
        /// Ticket.WasteId.
        /// </summary>
        public bool WasteIdRequired { get; set; }
        #endregion Waste Type

        #region SubLocation
        /// <summary>
        /// Compared with SiteNumHelper.IsSame rather than plain string equality. Unlike most
        /// updates here, the value is not copied to the sub tickets.
        /// </summary>
        public void UpdateSubLocation(string id)
        {
            Logger.Info(LogSource, String.Format("UpdateSubLocation: {0}", id));
            if (!SiteNumHelper.IsSame(Ticket.SubLocationId, id))
            {
                Ticket.SubLocationId = id;
                TicketIsModified = true;
            }
        }
        #endregion

        #region HaluerNumber
        /// <summary>
        /// An out-of-range index gives hauler number 0. An int argument binds to this overload, so
        /// any int value passed here is read as a list index, not as a hauler number.
        /// </summary>
        public void UpdateHaulerNumber(int index)
        {
            decimal number = 0;
            if(index>=0 && index<Session.HaulerNumbers.Count)
            {
                number = Session.HaulerNumbers[index].VendorNumber;
            }
            UpdateHaulerNumber(number);
        }

        /// <summary>
        /// Ignored while locked. On a change, the number is copied to every sub ticket.
        /// </summary>
        public void UpdateHaulerNumber(decimal id)
        {
            if (CriticalFieldsReadOnly)
            {
                return;
            }
            Logger.Info(LogSource, String.Format("UpdateHaulerNumber: {0}", id));

            if (Ticket.HaulerNumber != id)
            {
                Ticket.HaulerNumber = id;
                TicketIsModified = true;

                foreach (var sub in Ticket.SubTickets)
                {
                    sub.HaulerNumber = id;
                }
            }
        }
        #endregion

        /// <summary>
        /// Printer that is linked to the currently selected scale. This method will NOT return a printer if scale is set to None, even if a printer have been selected manually.
        /// </summary>
        public String SelectedScalePrinter
        {
            get
            {
                // A linked printer of "None", in any letter case, counts as no printer.
                var s = Program.Settings.FindScale(_selectedScaleId);
                if (s != null)
                {
                    var p = s.LinkedPrinter;
                    if (!String.Equals(p, "None", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return p;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Walks the installed printers in system order and returns the first one any configured
        /// scale links to. If none is linked, it returns the configured default printer when that
        /// is installed, and otherwise null.
        /// </summary>
        public String GetDefaultLinkedPrinter()
        {
            String firstPrinter = null;

            foreach (String printer in PrinterSettings.InstalledPrinters)
            {
                if (printer == Program.Settings.DefaultPrinter)
                {
                    firstPrinter = printer;
                }

                var scale = Program.Settings.Scales.Find(s => s.LinkedPrinter == printer);
                if (scale != null)
                {
                    return printer;
                }
            }
            return firstPrinter;
        }

        #region Print
        /// <summary>
        /// Use the selected jasper to generate a pdf file which will be printed later.
        /// </summary>
        /// <param name="pdfFilename">File name of the PDF file generated.</param>
        /// <param name="jasperFilename">file name</param>
        /// <returns>Error if any.</returns>
        public String GeneratePrintDocket(out String pdfFilename, out String jasperFilename)
        {
            String r = null;
            pdfFilename = null;
            jasperFilename = null;
            var ticket = Ticket;
            // A weight ticket with no out weight gets the first-weight docket, otherwise the tax
            // invoice. Quantity and volume tickets have their own templates. Any other billing
            // type leaves the file name null and fails below with an empty type name in the
            // message.
            var isFirstTicket = ticket.WeightOut.IsZero;

            String jasperType = string.Empty;
            if (ticket.BillingUnitType == TicketBillingType.Weight)
            {
                jasperFilename = isFirstTicket ? Program.Settings.DocketTemplaetForFirstTicket : Program.Settings.DocketTemplaetForTaxInvoice;
                jasperType = isFirstTicket ? "First Weight" : "Tax Invoice";
            }
            else if(ticket.BillingUnitType == TicketBillingType.Quantity)
            {
                jasperFilename = Program.Settings.DocketTemplaetForBillByQuantity;
                jasperType = "Bill by Quantity";
            }
            else if (ticket.BillingUnitType == TicketBillingType.Volume)
            {
                jasperFilename = Program.Settings.DocketTemplaetForBillByVolume;
                jasperType = "Bill by Volume";
            }

            if (string.IsNullOrWhiteSpace(jasperFilename))
            {
                r = $"Unable to print a \"{jasperType}\" docket because no Jasper file has been specified for it.";
                Logger.Info(LogSource, r);
                return r;
            }

            // A customer that is not found is passed to the builder as null. The builder reports
            // its own problems through r.
            var customer = Session.Customers.FindCustomer(ticket.CustomerNumber.ToString(), false);
            var driver = Repository.ExtDriverRepository.FindById(ticket.ExtDriverId);
            pdfFilename = DocketPdfBuilder.CreatePdf(Session, ticket, customer, driver, jasperFilename, out r);
            // Without a PDF the builder's own message is returned, or a general one when it gave
            // none. Callers should check the return value rather than pdfFilename.
            if (!File.Exists(pdfFilename))
            {
                r = string.IsNullOrEmpty(r) ? "Failed to generate PDF file." : r;
                Logger.Error(LogSource, r);
            }
            return r;
        }

        /// <summary>
        /// Same flow as GeneratePrintDocket, but the PDF is built from the offence record alone
        /// with the overweight notice template.
        /// </summary>
        public String GeneratePrintDocketForOverweightNotice(ExtDriverOffence offence, out String pdfFilename, out String jasperFilename)
        {
            String r = null;
            pdfFilename = null;
            jasperFilename = null;
            var ticket = Ticket;

            jasperFilename = Program.Settings.DocketTemplaetForOverweightNotice;

            if (string.IsNullOrWhiteSpace(jasperFilename))
            {
                r = $"Unable to print a overweight warning noice because no Jasper file has been specified for it." ;
                Logger.Info(LogSource, r);
                return r;
            }          
                        
            pdfFilename = DocketPdfBuilder.CreatePdfForOverweightNotice(offence, jasperFilename, out r);
            if (!File.Exists(pdfFilename))
            {
                r = string.IsNullOrEmpty(r) ? "Failed to generate PDF file." : r;
                Logger.Error(LogSource, r);
            }
            return r;
        }
        #endregion
        #endregion Ticket

        #region Truck
        /// <summary>
        /// 0=Truck, 1=Trailer #1, 2=Trailer #2
        /// </summary>
        public int SelectedTrailer
        {
            get
            {
                return _selectedTrailer;
            }
            // The order is: raise SelectedTrailerChanged, stop any capture whose side already has
            // a weight on the new weighing ticket, then run SetDefaultWeights, which clears both
            // flags and re-arms capture for an empty side.
            set
            {
                if(_selectedTrailer == value)
                {
                    return;
                }
                _selectedTrailer = value;

                if(SelectedTrailerChanged!=null)
                {
                    SelectedTrailerChanged(this, EventArgs.Empty);
                }

                //Restore default capture mode for new selection.
                if (WeighingTicket != null)
                {
                    if (CaptureLiveDataFromInScale)
                    {
                        if (!WeighingTicket.WeightIn.IsZero)
                        {
                            CaptureLiveDataFromInScale = false;
                        }
                    }
                    if (CaptureLiveDataFromOutScale)
                    {
                        if (!WeighingTicket.WeightOut.IsZero)
                        {
                            CaptureLiveDataFromOutScale = false;
                        }
                    }

                    SetDefaultWeights();
                }
            }
        }

        /// <summary>
        /// The truck uses Ticket.Enabled; every trailer index reads the first trailer ticket's
        /// flag.
        /// </summary>
        public bool SelectedTrailerEnabled
        {
            get
            {
                return (_selectedTrailer == 0 ? Ticket.Enabled : Ticket.TrailerTicket.Enabled);
            }
        }

        /// <summary>
        /// 0; Truck Only
        /// 1: Trailer Only
        /// 2: Split
        /// 3: Combined
        /// </summary>
        public SplitWeightType SplitTruckTrailerWeight
        {
            get
            {
                return Ticket.SplitWeightType;
            }
            // Setting TruckOnly or Combined moves the selection back to the truck, which re-runs
            // SetDefaultWeights through the SelectedTrailer setter. TrailerOnly and Split keep the
            // current selection.
            private set
            {
                Ticket.SplitWeightType = value;
                if (value == SplitWeightType.TruckOnly || value == SplitWeightType.Combined) //non of split
                {
                    SelectedTrailer = 0; //Select Truck (note: this triggers SelectedTrailerChanged event)
                }
            }
        }

        /// <summary>
        /// Both weighed gives Split or Combined, depending on split. Trailer off gives TruckOnly,
        /// even when the truck is off too. Truck off with the trailer on gives TrailerOnly. The
        /// enabled flags are stored as given, so (false, false, x) gives TruckOnly with both
        /// disabled.
        /// </summary>
        public void UpdateSplitWeightType(bool weighTruck, bool weighTrailer, bool split)
        {
            TruckEnabled = weighTruck;
            TrailerEnabled = weighTrailer;
            if (weighTruck && weighTrailer)
            {
                SplitTruckTrailerWeight = split ? SplitWeightType.Split : SplitWeightType.Combined;
            }
            else if (!weighTrailer)
            {
                SplitTruckTrailerWeight = SplitWeightType.TruckOnly;
            }
            else if (!weighTruck)
            {
                SplitTruckTrailerWeight = SplitWeightType.TrailerOnly;
            }
        }

        /// <summary>
        /// Inverse mapping used when loading: TrailerOnly disables the truck, TruckOnly disables
        /// the trailer, and Split or Combined enable both.
        /// </summary>
        public void UpdateTruckTrailerBySpiltWeightType(SplitWeightType split)
        {
            TruckEnabled = split != SplitWeightType.TrailerOnly;
            TrailerEnabled = split != SplitWeightType.TruckOnly;
        }

        /// <summary>
        /// Truck of Trailer is the currently Weighing Ticket.
        /// </summary>
        public Ticket WeighingTicket
        {
            // Any SelectedTrailer above 0 selects the first trailer ticket. The weight setters and
            // SetDefaultWeights all write through this property.
            get
            {
                return SelectedTrailer > 0 ? Ticket.TrailerTicket : Ticket;
            }
        }
        #endregion

        #region Scale


        /// <summary>
        /// Scale that is selected by the user. Could also be "None" which yields a null value of SelectedScale.
        /// </summary>
        public String SelectedScaleId
        {
            get
            {
                return _selectedScaleId;
            }
            // An equal id returns early, so re-selecting the same scale does not re-read it.
            // Otherwise the old scale's handlers are removed, the new scale is subscribed, and its
            // latest reading is applied at once under the capture rules before
            // SelectedScaleIdChanged is raised. Null or an unknown id only unhooks.
            set
            {
                if (_selectedScaleId == value)
                {
                    return;
                }
                var oldId = _selectedScaleId;
                _selectedScaleId = value;

                //Clena up - remove event handler from old scale, if any.
                var old = Device.Instance.FindScale(oldId);
                if (old != null)
                {
                    EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(old, this);
                }

                //Prepare - add weight event handler to the new scale.
                var scale = Device.Instance.FindScale(_selectedScaleId);
                if (scale != null)
                {
                    scale.WeightUpdated += SelectedScale_WeightUpdated;
                    UpdateWeightWithLiveData(scale.LatestWeight.Weight, scale.Id);                    
                }

                if (SelectedScaleIdChanged != null)
                {
                    SelectedScaleIdChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Handles readings from the selected scale only; they follow the same capture rules as the
        /// first reading applied on selection.
        /// </summary>
        private void SelectedScale_WeightUpdated(Object sender, WeightUpdatedEventArgs e)
        {
            var scale = sender as ScaleDevice;
            UpdateWeightWithLiveData(e.Weight, scale.Id);            
        }

        /// <summary>
        /// Readings are ignored during a correction and for non-weight billing. Weight In wins when
        /// both flags are on. The scale id is recorded so GetTruckScaleAndDirection can later tell
        /// which scale the truck is on.
        /// </summary>
        private void UpdateWeightWithLiveData(WeightData weight, String scaleId)
        {
            if (IsMakingCorrection)
            {
                return;
            }
            if(BillingUnitType!=TicketBillingType.Weight)
            {
                return;
            }
            if (CaptureLiveDataFromInScale)
            {
                UsedScaleIdForInWeight = scaleId;
                SetWeightIn(weight, TicketWeightSource.ScaleIndicator);
            }
            else if (CaptureLiveDataFromOutScale)
            {
                UsedScaleIdForOutWeight = scaleId;
                SetWeightOut(weight, TicketWeightSource.ScaleIndicator);
            }
        }

        public ScaleDevice SelectedScale
        {
            get
            {
                return Device.Instance.FindScale(_selectedScaleId);//SelectedScaleId can be empty if "None" is selected
            }
        }

        /// <summary>
        /// One-shot capture: stops live data, then copies the current reading once. With no
        /// selected scale, nothing changes.
        /// </summary>
        public void UpdateWeightInUsingSelectedScale()
        {
            var scale = SelectedScale;
            if (scale == null)
            {
                return;
            }
            CaptureLiveDataFromInScale = false; //Stop live data.
            SetWeightIn(scale.LatestWeight.Weight, TicketWeightSource.ScaleIndicator);
        }

        public void UpdateWeightOutUsingSelectedScale()
        {
            var scale = SelectedScale;
            if (scale == null)
            {
                return;
            }
            CaptureLiveDataFromOutScale = false; //Stop live data.
            SetWeightOut(scale.LatestWeight.Weight, TicketWeightSource.ScaleIndicator);
        }

        /// <summary>
        /// Writes to the weighing ticket, which is the truck or the selected trailer. The time is
        /// set to now for any non-zero weight, even when the value is unchanged, and cleared for
        /// zero. A source other than the scale indicator clears the in scale id. OnWeightUpdated
        /// runs only when the weight itself changes.
        /// </summary>
        private void SetWeightIn(WeightData weight, TicketWeightSource source)
        {
            if (weight.IsZero)
            {
                WeighingTicket.WeightInTime = null;
            }
            else
            {
                WeighingTicket.WeightInTime = DateTime.Now;
            }
            if (source != TicketWeightSource.ScaleIndicator)
            {
                UsedScaleIdForInWeight = null;
            }

            WeighingTicket.WeightInSource = source;
            if (WeighingTicket.WeightIn != weight)
            {
                WeighingTicket.WeightIn= weight;
                OnWeightUpdated();
            }
        }

        /// <summary>
        /// Mirror of SetWeightIn for the out side, using the out scale id.
        /// </summary>
        private void SetWeightOut(WeightData weight, TicketWeightSource source)
        {
            if (weight.IsZero)
            {
                WeighingTicket.WeightOutTime = null;
            }
            else
            {
                WeighingTicket.WeightOutTime = DateTime.Now;
            }
            if (source != TicketWeightSource.ScaleIndicator)
            {
                UsedScaleIdForOutWeight = null;
            }
            WeighingTicket.WeightOutSource = source;
            if (WeighingTicket.WeightOut != weight)
            {
                WeighingTicket.WeightOut = weight;
                OnWeightUpdated();
            }
        }

        public bool TruckHasGrossWeight
        {
            get { return !Ticket.WeightGross.IsZero; }
        }

        public bool TrailerHasGrossWeight
        {
            get { return Ticket.TrailerTicket != null && !Ticket.TrailerTicket.WeightGross.IsZero; }
        }

        /// <summary>
        /// A zero gross or a zero limit means there is nothing to check. A threshold above zero,
        /// built in tonnes, skips the check for gross Amounts below it. Otherwise the gross must be
        /// strictly greater than the limit, so a gross equal to the limit passes.
        /// </summary>
        private bool HasExeededLimit(WeightData gross, WeightData max)
        {
            if (gross.IsZero || max.IsZero)
            {
                return false;
            }

            var truckGrossLimitThreshold = new WeightData(Convert.ToSingle(Model.TruckManager.GrossMassLimitValidationThreshold), UnitOfMessure.Tonne);
            if (truckGrossLimitThreshold.Amount > 0 && gross.Amount < truckGrossLimitThreshold.Amount)
            {
                return false;//validation threshold is set and gross weight it too small, do not perform validation.
            }

            return gross > max;
        }

        /// <summary>
        /// To check if the gross weights of the truck and trailers exceeded the max limit.
        /// </summary>
        /// <returns>Limit info for the combined truck & trailer, the truck and the trailer.</returns>
        public List<GrossWeightLimitInfo> GetTrailerGrossWeightLimitInfo()
        {
            var list = new List<GrossWeightLimitInfo>();  

            // The split type decides which entries apply: the combined limit for Combined and
            // Split, the truck limit for TruckOnly and Split, the trailer limit for TrailerOnly
            // and Split. All three entries are always returned, and ShouldCheck tells callers
            // which ones to act on.
            var sf = Ticket.SplitWeightType;
            var combinedOrSplit = sf == SplitWeightType.Combined || sf == SplitWeightType.Split;
            var singleOrSplit = (sf == SplitWeightType.TruckOnly || sf == SplitWeightType.Split);
            var multipleOrSplit = (sf == SplitWeightType.TrailerOnly || sf == SplitWeightType.Split);

            var trailerMax = Trailer != null ? Trailer.GrossMassLimit : WeightData.Zero;
            var truckMax = Truck != null ? Truck.GrossMassLimit : WeightData.Zero;
            var currentGross = this.Ticket.WeightGrossCombined;
            
            //Combined Gross Limit
            var max = truckMax.IsZero || trailerMax.IsZero ? WeightData.Zero : truckMax + trailerMax;            
            // The combined limit is known only when both the truck and trailer limits are.
            // Example: 20 t and 15 t give 35 t, and a combined gross of 37 t is flagged, subject
            // to the threshold.
            list.Add(new GrossWeightLimitInfo() {
                TrailerIndex = -1,
                MaxWeight = max,
                GrossWeight = currentGross,
                IsCombined = true,
                Detail = string.Format(FormTranslator.T("Truck & trailer's combined gross weight exceeds the max limit ({0}).", null, true), this.FormatWeightText(max)),
                ShouldCheck = combinedOrSplit,
                Exceeded = HasExeededLimit(currentGross, max)
            }); 

            //Truck gross limit
            max = truckMax;            
            list.Add(new GrossWeightLimitInfo() {
                TrailerIndex = 0,
                MaxWeight = max,
                GrossWeight = this.Ticket.WeightGross,
                Detail = string.Format(FormTranslator.T("Truck's gross weight exceeds its max limit ({0}).", null, true), this.FormatWeightText(max)),
                ShouldCheck = singleOrSplit,
                Exceeded = HasExeededLimit(this.Ticket.WeightGross, max)
            }); 

            //Trailer 0 gross limit
            max = trailerMax;
            list.Add(new GrossWeightLimitInfo() {
                TrailerIndex = 1,
                MaxWeight = max,
                GrossWeight = this.Ticket.TrailerTicket.WeightGross,
                Detail = string.Format(FormTranslator.T("Trailer's gross weight exceeds its max limit ({0}).", null, true), this.FormatWeightText(max)),
                ShouldCheck = multipleOrSplit,
                Exceeded = HasExeededLimit(this.Ticket.TrailerTicket.WeightGross, max)
            }); 
            
            return list;
        }

        /// <summary>
        /// NONE marks a truck or trailer that is not being weighed, while N/A marks a zero weight.
        /// </summary>
        public String WeightInText
        {
            get
            {
                if (!SelectedTrailerEnabled)
                {
                    return "NONE";
                }
                return FormatWeightText(WeighingTicket.WeightIn);
            }
        }

        public String WeightOutText
        {
            get
            {
                if (!SelectedTrailerEnabled)
                {
                    return "NONE";
                }
                return FormatWeightText(WeighingTicket.WeightOut);
            }
        }

        public String WeightNetText
        {
            get
            {
                if (!SelectedTrailerEnabled)
                {
                    return "NONE";
                }
                return FormatWeightText(WeighingTicket.WeightNet);
            }
        }

        /// <summary>
        /// Parses a plain number as a weight in the rate's billing unit, so "12.5" becomes 12.5 of
        /// that unit; anything else returns false with a default weight.
        /// </summary>
        private bool TryParseWeight(String s, out WeightData weight)
        {
            var unit = Ticket.GetBillingUnitForWeight();

            float w;
            if (Single.TryParse(s, out w))
            {
                weight = new WeightData(w, unit);
                return true;
            }
            else
            {
                weight = default(WeightData);
                return false;
            }
        }

        /// <summary>
        /// Every real weight change recalculates in the background, notifies listeners on the main
        /// thread, marks the ticket modified and revalidates. The recalculation validates once more
        /// when it finishes.
        /// </summary>
        private void OnWeightUpdated()
        {
            RecalculateTotalChargeAsync().FireAndForget();
            ThreadMarshaller.InvokeOnMainThread(WeightUpdated, this, EventArgs.Empty);
            this.TicketIsModified = true;
            Validate();
        }
        #endregion Scale

        #region PO Number

        public bool PONumberRequired
        {
            get;
            set;
        }

        /// <summary>
        /// Locked tickets are read-only. A required but empty PO stays editable, even on a
        /// booking-linked ticket; otherwise a booking-linked ticket locks the PO.
        /// </summary>
        public bool PONumberReadOnly
        {
            get
            {
                if (CriticalFieldsReadOnly)
                {
                    return true;
                }
                //Keep setable if PO required but empty.
                if (PONumberRequired && String.IsNullOrEmpty(Ticket.PONumber))
                {
                    return false;
                }
                return Ticket.LinkedToExistingBooking;
            }
        }

        /// <summary>
        /// Stored trimmed, with null stored as an empty string.
        /// </summary>
        public String PONumber
        {
            get
            {
                return Ticket.PONumber;
            }
            set
            {
                Ticket.PONumber = String.IsNullOrEmpty(value) ? string.Empty : value.Trim();
            }
        }
        /// <summary>
        /// Records where the current PO number came from, so SetBooking(null) clears only a PO that
        /// a booking supplied.
        /// </summary>
        public enum PurchaseOrderNumberSource
        {
            Unknown, Customer, ServiceLine, Booking
        }
        public PurchaseOrderNumberSource PONumberSource { get; set; }
        #endregion

        #region Validation

        /// <summary>
        /// Validates each extra item in its own short-lived view model and merges the results. The
        /// master's own results are not included.
        /// </summary>
        public void ValidateSubTickets(out ValidationResult forComplete, out ValidationResult forSave)
        {
            forComplete = new ValidationResult();
            forSave = new ValidationResult();
            for (int i = 0; i < Ticket.SubTickets.Count; ++i)
            {
                using (var subvm = EditSubTicket(i))
                {
                    subvm.Validate();
                    forComplete = ValidationResult.Combine(forComplete, subvm.ValidationResultForCompleting);
                    forSave = ValidationResult.Combine(forSave, subvm.ValidationResultForSaving);
                }
            }
        }

        /// <summary>
        /// Builds two result sets: errors in forSave block saving, and errors in forComplete block
        /// completing and paying. Some checks go only into the completion set, such as an empty
        /// container type or a missing out weight, so a first-weight ticket can still be saved.
        /// </summary>
        public void Validate()
        {
            var forComplete = new ValidationResult();
            var forSave = new ValidationResult();

            // A failed price calculation hides every other check until a later recalculation
            // succeeds.
            if (!String.IsNullOrEmpty(_lastReaclculationError))
            {
                var error = new ValidationResultItem(ValidationResultType.Error, string.Empty, _lastReaclculationError);
                forComplete.Add(error);
                forSave.Add(error);

                ValidationResultForCompleting = forComplete;
                ValidationResultForSaving = forSave;
                OnValidationResultUpdated();
                return;
            }

            // The PO requirement applies only to customer-referenced tickets.
            if (Ticket.ReferenceType == TicketReferenceType.Customer && PONumberRequired && String.IsNullOrWhiteSpace(Ticket.PONumber))
            {
                var item = new ValidationResultItem(ValidationResultType.Error, "PONumber", FormTranslator.T("PO Num is required and cannot be empty.", null, true));
                forSave.Add(item);
                forComplete.Add(item);
            }
            if(String.IsNullOrEmpty(Ticket.ContainerType))
            {
                var item = new ValidationResultItem(ValidationResultType.Error, "ContainerType", FormTranslator.T("Container Type cannot be empty.", null, true));
                forComplete.Add(item);
            }
            if (String.IsNullOrEmpty(Ticket.WasteType))
            {
                var item = new ValidationResultItem(ValidationResultType.Error, "WasteType", FormTranslator.T("Waste Type cannot be empty.", null, true));
                forComplete.Add(item);
                forSave.Add(item);
            }
            else if(!String.IsNullOrEmpty(Ticket.WasteTypeQuestionsAnswers) && !Question.AllQuestionsAnswered(Ticket.WasteTypeQuestionsAnswers))
            {
                var item = new ValidationResultItem(ValidationResultType.Error, "WasteType", FormTranslator.T("Waste Type questions not yet answered.", null, true));
                forComplete.Add(item);
                forSave.Add(item);
            }

            if(String.IsNullOrWhiteSpace(Ticket.WasteId) && WasteIdRequired)
            {
                var item = new ValidationResultItem(ValidationResultType.Error, "WasteId", FormTranslator.T("Waste ID is required.", null, true));
                forComplete.Add(item);
                forSave.Add(item);
            }

            // The first session sub location carries the mandatory flag, and selecting that first
            // entry is treated the same as selecting nothing.
            if (Session.SubLocations.Count > 0)
            {
                var subLoc = Session.SubLocations[0];
                if (subLoc.SubLocationMandatory)
                {
                    if (String.IsNullOrEmpty(Ticket.SubLocationId) || SiteNumHelper.IsSame(Ticket.SubLocationId, subLoc.Id))
                    {
                        var item = new ValidationResultItem(ValidationResultType.Error, "SubLocationId", string.Format(FormTranslator.T("Sub Location is mandatory.", null, true), Ticket.SubLocationId));
                        forComplete.Add(item);
                        forSave.Add(item);
                    }
                }
            }
            // An unmatched sub location is an error. Otherwise, for In or Unknown tickets, a waste
            // inventory at the chosen sub location that is past its warning level adds a warning.
            if (!SubLocationIsValid)
            {
                var item = new ValidationResultItem(ValidationResultType.Error, "SubLocationId", string.Format(FormTranslator.T("Sub Location ({0}) is invalid.", null, true), Ticket.SubLocationId));
                forComplete.Add(item);
                forSave.Add(item);
            }
            else if (Ticket.ServiceFunction == TicketServiceFunction.In || Ticket.ServiceFunction == TicketServiceFunction.Unknown)
            {
                var waste = this.GetMatchedWasteInventory().FirstOrDefault(x=>SiteNumHelper.IsSame(x.SubLocationVendorId, Ticket.SubLocationId));
                if (waste != null && waste.HasExceededWarningPercent())
                {
                    String msg = FormTranslator.T("Waste Inventory has exceeded warning capacity.", null, true);
                    var item = new ValidationResultItem(ValidationResultType.Warning, "SubLocationId", msg);
                    forComplete.Add(item);
                    forSave.Add(item);
                }
            }

            if(Ticket.HaulerNumber<0)
            {
                var item = new ValidationResultItem(ValidationResultType.Error, "HaulerNumber", FormTranslator.T("Hauler number is invalid.", null, true));
                forComplete.Add(item);
                forSave.Add(item);
            }

            #region Validate weights
            // Weights are checked only for weight billing. The truck is checked when enabled.
            // Trailers are walked through the TrailerTicket chain only in Split mode or when the
            // truck is disabled, so in Combined mode only the main ticket's weights are checked.
            if (this.BillingUnitType == TicketBillingType.Weight)
            {
                if (Ticket.Enabled)
                {
                    ValidateWeight(forComplete, forSave, Ticket, GetTrailerValidationFieldnamePrefix(0));
                }
                bool validateTrailers = false;
                for (var chain = Ticket.TrailerTicket; (SplitTruckTrailerWeight == SplitWeightType.Split || Ticket.Enabled == false) && chain != null; chain = chain.TrailerTicket)
                {
                    if (chain.Enabled)
                    {
                        validateTrailers = true;
                        var fnPrefix = GetTrailerValidationFieldnamePrefix(chain.TrailerIndex);
                        ValidateWeight(forComplete, forSave, chain, fnPrefix);
                    }
                }

                // If neither the truck nor any trailer was validated, nothing is being weighed.
                if (!Ticket.Enabled && !validateTrailers)
                {
                    var item = new ValidationResultItem(ValidationResultType.Error, "WeightNet", FormTranslator.T("No truck OR trailer is selected.", null, true));
                    forComplete.Add(item);
                    forSave.Add(item);
                }

                var detail = string.Empty;
                string fieldNamePrefix = string.Empty;
                // Only the first applicable exceeded limit is reported, in the order combined,
                // truck, trailer. It is an error for Out tickets and a warning for all others.
                foreach (var info in GetTrailerGrossWeightLimitInfo())
                {
                    if (info != null && info.ShouldCheck && info.Exceeded)
                    {
                        detail = info.Detail;
                        fieldNamePrefix = GetTrailerValidationFieldnamePrefix(info.TrailerIndex);
                        break;
                    }
                }
                if (!String.IsNullOrEmpty(detail))
                {
                    var item = new ValidationResultItem(Ticket.ServiceFunction == TicketServiceFunction.Out? ValidationResultType.Error:ValidationResultType.Warning, "WeightGross", detail);
                    item.Category = fieldNamePrefix;
                    forComplete.Add(item);
                    forSave.Add(item);
                }
            }
            //Validate quantity input
            else if (this.BillingUnitType == TicketBillingType.Quantity)
            {
                if (Ticket.Quantity <= 0 || Ticket.Quantity > MaxQuantity)
                {
                    var item = new ValidationResultItem(ValidationResultType.Error, "Quantity", String.Format(FormTranslator.T("Quantity must be greater than 0 and less than {0}", null, true), MaxQuantity));
                    forComplete.Add(item);
                    forSave.Add(item);
                }
            }
            //Validate volume input
            else if (this.BillingUnitType == TicketBillingType.Volume)
            {
                if (Ticket.VolumeAmount <= 0 || Ticket.VolumeAmount > MaxVolume)
                {
                    var item = new ValidationResultItem(ValidationResultType.Error, "VolumeAmount", String.Format(FormTranslator.T("Volume must be greater than 0 and less than {0}", null, true), MaxVolume));
                    forComplete.Add(item);
                    forSave.Add(item);
                }
            }
            #endregion
            // A customer whose status is not Account gives a warning. A status without a case in
            // the switch gives a warning with empty text.
            var c = Session.Customers.FindCustomer(Ticket.CustomerNumber.ToString(), false);
            if (c != null && c.Status != CustomerStatus.Account)
            {
                String statusDetail = String.Empty;
                switch (c.Status)
                {
                    case CustomerStatus.CreditHold:
                        statusDetail = FormTranslator.T("The Customer is on credit hold.", null, true);
                        break;
                    case CustomerStatus.Legal:
                        statusDetail = FormTranslator.T("The Customer has status \"Legal\".", null, true);
                        break;
                    case CustomerStatus.NonCustomer:
                        statusDetail = FormTranslator.T("The Customer has status \"Non Customer\".", null, true);
                        break;
                    case CustomerStatus.Terminated:
                        statusDetail = FormTranslator.T("The Customer is terminated.", null, true);
                        break;
                    default:
                        break;
                }
                var item = new ValidationResultItem(ValidationResultType.Warning, "CustomerName", statusDetail);
                forSave.Add(item);
                forComplete.Add(item);
            }
            // A credit limit of zero or less disables this check. Example: with a limit of 1,000,
            // an outstanding 1,100 is an error, an outstanding 900 plus a 150 charge is a warning,
            // and an outstanding 800 plus a 150 charge passes.
            if (c != null && c.CreditLimit > 0)
            {
                ValidationResultItem item = null;
                if (c.CreditOutstanding > c.CreditLimit)
                {
                    item = new ValidationResultItem(ValidationResultType.Error, "CreditLimit", FormTranslator.T("The customer's credit limit has been exceeded.", null, true));
                }
                else if (c.CreditOutstanding + Ticket.TotalChargeIncTax > c.CreditLimit)
                {
                    item = new ValidationResultItem(ValidationResultType.Warning, "CreditLimit", FormTranslator.T("The total charge plus the outstanding amount will exceed this customer's credit limit.", null, true));
                }
                if (item != null)
                {
                    forSave.Add(item);
                    forComplete.Add(item);
                }
            }

            if (Program.Settings.SuburbMandatory && String.IsNullOrEmpty(Ticket.SuburbName))
            {
                var item = new ValidationResultItem(ValidationResultType.Error, "SuburbName", FormTranslator.T("Suburb is mandatory.", null, true));
                forSave.Add(item);
                forComplete.Add(item);
            }
            
            // The scheduled weight warning needs a linked booking with a valid schedule and the
            // feature switched on in the session. It compares the combined net weight.
            if (this.LinkedBooking != null && this.LinkedBooking.ScheduledWeightIsValid && Session.ScheduledWeightEnabled)
            {
                String detail = String.Empty;
                if (Booking.GetScheduledWeightWarning(this.Ticket.WeightNetCombined, LinkedBooking.ScheduledWeight, LinkedBooking.ScheduledWeightTolerance, out detail))
                {
                    var item = new ValidationResultItem(ValidationResultType.Warning, "ScheduledWeight", detail);
                    forSave.Add(item);
                    forComplete.Add(item);
                }
            }   



            ValidationResultForCompleting = forComplete;
            ValidationResultForSaving = forSave;
            OnValidationResultUpdated();
        }

        /// <summary>
        /// A zero in weight blocks both saving and completing; a zero out weight blocks only
        /// completing. Equal weights in kilograms block both, which also happens when both are
        /// zero. A negative net is an error. The prefix is added to the message and stored as
        /// Category.
        /// </summary>
        private void ValidateWeight(ValidationResult forComplete, ValidationResult forSave, Ticket ticket, string msgPrefix)
        {
            if (ticket.WeightIn.IsZero)
            {
                var item = new ValidationResultItem(ValidationResultType.Error, "WeightInText", msgPrefix + FormTranslator.T("Weight In is invalid.", null, true));
                item.Category = msgPrefix;
                forComplete.Add(item);
                forSave.Add(item);
            }
            if (ticket.WeightOut.IsZero)
            {
                var item = new ValidationResultItem(ValidationResultType.Error, "WeightOutText", msgPrefix + FormTranslator.T("Weight Out is invalid.", null, true));
                item.Category = msgPrefix;
                forComplete.Add(item);
            }
            if (ticket.WeightIn.AmountInKg == ticket.WeightOut.AmountInKg)
            {
                var item = new ValidationResultItem(ValidationResultType.Error, "WeightOutText", msgPrefix + FormTranslator.T("Weight In and Weight Out cannot be the same.", null, true));
                item.Category = msgPrefix;
                forComplete.Add(item);
                forSave.Add(item);
            }
            if (ticket.WeightNet.Amount < 0)
            {
                var item = new ValidationResultItem(ValidationResultType.Error, "WeightNet", msgPrefix + FormTranslator.T("Net Weight is invalid.", null, true));
                item.Category = msgPrefix;
                forComplete.Add(item);
                forSave.Add(item);
            }            
        }

        /// <summary>
        /// Example: -1 gives "Truck &amp; trailer: ", 0 gives "Truck: ", and 2 gives "Trailer #2:
        /// ".
        /// </summary>
        public static string GetTrailerValidationFieldnamePrefix(int i)
        {
            if (i<0)
            {
                return "Truck & trailer: ";
            }
            if (i == 0)
            {
                return "Truck: ";
            }
            return String.Format("Trailer #{0}: ", i);
        }

        /// <summary>
        /// Null until Validate first runs; every run replaces them with new objects.
        /// </summary>
        public ValidationResult ValidationResultForCompleting { get; set; }
        public ValidationResult ValidationResultForSaving { get; set; }

        private void OnValidationResultUpdated()
        {
            ThreadMarshaller.InvokeOnMainThread(ValidationResultUpdated, this, EventArgs.Empty);
        }

        /// <summary>
        /// Merges both result sets and looks for an item on the ContainerType field, so Validate
        /// must have run first.
        /// </summary>
        public bool IsContainerTypeValid {
            get
            {
                var e = ValidationResult.Combine(this.ValidationResultForSaving, this.ValidationResultForCompleting);
                return e.FindByFieldName("ContainerType") == null;
            }
        }
        #endregion Validation

        #region Charge

        /// <summary>
        /// Logged on every set, even when the value is unchanged.
        /// </summary>
        public bool SuppressTotalChargeUpdate
        {
            get { return _suppressTotalChargeUpdate; }
            set 
            {
                _suppressTotalChargeUpdate = value;
                Logger.Info(LogSource, $"SuppressTotalChargeUpdate={_suppressTotalChargeUpdate}");
            }
        }

        public TicketChargeInfo CurrentCharge
        {
            get { return _currentCharge; }
            set { _currentCharge = value; }
        }

        /// <summary>
        /// Prices are hidden when the ticket says so or when the customer record does. An unknown
        /// customer does not hide them.
        /// </summary>
        public bool PriceHidden
        {
            get
            {
                if(Ticket.PriceHidden)
                {
                    return true;
                }
                var customer = Session.Customers.FindCustomer(Ticket.CustomerNumber.ToString(), false);
                return (customer != null) && customer.PriceHidden;
            }
        }

        /// <summary>
        /// Total charge = (WeightInKg - WeightOutKg) x billingInfo.BillingRate + Container Charge
        /// </summary>
        /// <returns></returns>
        public async Task RecalculateTotalChargeAsync(bool forceReload = false)
        {
            // Skipped while suppressed or while a run is already in progress. A skipped call is
            // not repeated later, so a change made during a run needs another call.
            if (SuppressTotalChargeUpdate)
            {
                return;
            }
            if (_updatingTotalCharge)
            {
                return;
            }

            _updatingTotalCharge = true;
            // Clearing the error first lets a successful run lift the error-only validation state.
            _lastReaclculationError = null;

            try
            {
                // Any exception, including the no-price error from DoUpdateTotalChargeAsync, drops
                // the embedded rate and becomes the stored error and a billing error event; it is
                // not rethrown.
                await DoUpdateTotalChargeAsync(forceReload);
            }
            catch (Exception ex)
            {
                Ticket.SetEmbeddedRate(null); //Discard price if failed to load.
                _lastReaclculationError = $"ERROR: {ex.Message}";
                OnBillingUpdated(StatusMessageType.Error, _lastReaclculationError);
            }
            finally
            {
                // The pricing log is copied to the ticket whatever the outcome, and the guard is
                // released before Validate runs.
                Ticket.BillingDetails = _billingDetails.ToString();
                _updatingTotalCharge = false;
            }
            Validate();
        }

        /// <summary>
        /// Pricing for locked tickets. A booking-linked ticket rebuilds its log from the booking
        /// rate and recalculates its extra items. Any other ticket computes a charge from its
        /// embedded rate for display and keeps its stored log text. In neither path is the main
        /// charge written onto the ticket with SetTicketTotalCharge.
        /// </summary>
        private async Task UpdateReadonlyTicketChargeAsync()
        {
            var ticket = Ticket;

            //When we confirm a ticket and completed a payment, Recalculate is triggered because the ticket's status changes.
            //  In this case the wast type must be loaded by ticket.
            _siteRate = null;
            _overriddenRate = null;

            var tmsg = "Ticket is now read-only. Recalculation is disabled.";
            OnBillingUpdated(StatusMessageType.Info, tmsg);

            _billingDetails.Clear();

            //If the truck does not come from a scale delivery, update the booking rate first.
            if (ticket.LinkedToExistingBooking)
            {
                AppendTitle();
                AppendWeightDetails();
                UpdateBookingRate();

                _currentCharge = Session.RecaculateTotalCharge(Ticket, _bookingRate);
                this.OnBillingUpdated(StatusMessageType.Info, $"Using the disposal rate of the selected booking (#{Ticket.BookingNum})");
                AppendBillingInfoDetails(_bookingRate);
                AppendTotalChargeDetails();

                if (!Ticket.IsSubTicket)
                {
                    for (int i = 0; i < ticket.SubTickets.Count; ++i)
                    {
                        using (var subvm = EditSubTicket(i))
                        {
                            await subvm.RecalculateTotalChargeAsync();
                            _billingDetails.AppendLine(subvm.BillingDetails);
                        }
                    }
                    UpdateSubTicketsTotalCharge();
                    AppendGrandTotalChargeDetails();
                }
            }
            else
            {
                // _billingDetails was cleared above, so after this it holds the ticket's previous
                // log.
                var ticketRate = Ticket.GetEmbeddedRate();
                _currentCharge = Session.RecaculateTotalCharge(Ticket, ticketRate);

                OnBillingUpdated(StatusMessageType.Info, $"Using billing rate of this ticket.");
                _billingDetails.AppendLine(Ticket.BillingDetails);
            }
        }

        /// <summary>
        /// Tries rates in a fixed order and stops at the first one that applies: the booking rate;
        /// the overridden rate for the same waste type and service function; the ticket's embedded
        /// customer rate if every key still matches; then lookups by customer number, customer
        /// class and site waste type. If none applies, it throws, and the caller turns that into a
        /// validation error.
        /// </summary>
        private async Task DoUpdateTotalChargeAsync(bool forceReload)
        {
            if(this.CriticalFieldsReadOnly)
            {
                await UpdateReadonlyTicketChargeAsync();
                return;
            }

            var ticket = Ticket; //Ticket
            _billingDetails.Clear();
            AppendTitle();

            // Validate reports a missing waste type itself, so this run ends with a message and
            // without throwing.
            if (String.IsNullOrEmpty(ticket.WasteType))
            {
                var msgEmpty = FormTranslator.T("Unable to calculate without Waste Type.", null, true);
                OnBillingUpdated(StatusMessageType.Error, msgEmpty);//don't use exception to indicate a validation error
                return;
            }

            //validate weight
            if (ticket.WeightGross.IsZero)
            {
                // A zero gross or tare weight is only reported; pricing still continues.
                OnBillingUpdated(StatusMessageType.Error, "Gross weight is invalid.");
            }
            if (ticket.WeightTare.IsZero)
            {
                OnBillingUpdated(StatusMessageType.Error, "Tare weight is invalid.");
            }
            AppendWeightDetails();

            String wasteType;
            bool done = false;

            #region Choose from three possible rates: current price after signing in, rate from booking, rate from linked ticket. Use overridden rate if available.

            #region Load rate from booking
            // A linked booking's rate always wins, even over a manual override.
            if (_bookingRate != null)
            {
                RecalAndReportProgress(_bookingRate);
                done = true;
            } 
            #endregion

            #region Try override rate
            // An override survives only while its waste type and service function match the
            // ticket; after either changes, the lookups below run instead.
            if (!done && _overriddenRate != null
                && _overriddenRate.WasteType == Ticket.WasteType && _overriddenRate.ServiceFunction == Ticket.ServiceFunction)
            {
                RecalAndReportProgress(_overriddenRate);
                done = true;
            }
            #endregion 
            #endregion

            #region Try rate from ticket
            // The embedded rate is reused only when it came from a customer lookup and still
            // matches id, site, service function, customer, waste type, container and hauler.
            // Otherwise a charge is computed from it as an interim result, but done stays false,
            // so the lookups below replace it.
            if (!done)
            {
                var ticketRate = Ticket.GetEmbeddedRate();
                if (ticketRate != null && ticketRate.Source == BillingInfoSource.Customer && ticketRate.IdFromServer == Ticket.BillingInfoId
                    && SiteNumHelper.IsSame(ticketRate.SiteNumber, Ticket.SiteNumber)
                    && ticketRate.ServiceFunction == Ticket.ServiceFunction && ticketRate.CustomerNumber == Ticket.CustomerNumber
                    && ticketRate.WasteType == Ticket.WasteType && ticketRate.ContainerType == Ticket.ContainerType
                    && ticketRate.HaulerNumber == Ticket.HaulerNumber)
                {
                    RecalAndReportProgress(ticketRate);
                    done = true;
                }
                else//fall back to use ticket billing constants.
                {
                    _currentCharge = Session.RecaculateTotalCharge(Ticket, ticketRate);
                    this.OnBillingUpdated(StatusMessageType.Info, $"Using billing rate of this ticket.");
                }
            }
            #endregion

            // A forced reload refreshes the session prices on a worker thread before the lookups.
            if (forceReload)//Try to load billing rates again.
            {
                await Task.Run(() => { Session.LoadPrices(); });
            }

            #region Choose from possible rates: rate from customer, rate from customer class, rate from waste type

            #region Try rate from customer
            // Customer number 0 skips the per-customer lookup. A failed lookup is logged and
            // reported, and the next source is tried.
            if (!done && ticket.CustomerNumber != 0)
            {
                OnBillingUpdated(default(StatusMessageType), $"Searching price for customer #\"{ticket.CustomerNumber:0.0##}\"...");
                try
                {
                    _siteRate = BillingRepository.GetBillingInfo(ticket, BillingInfoSource.Customer);
                    if (_siteRate != null)
                    {
                        RecalAndReportProgress(_siteRate);
                        done = true;
                    }
                    else
                    {
                        _billingDetails.AppendLine($"Price for customer #\"{ticket.CustomerNumber:0.0##}\": Not found.");
                    }
                }
                catch (Exception e)
                {
                    var msg = $"Failed to load price for customer #\"{ticket.CustomerNumber:0.0##}\": {e.Message}";
                    Logger.Warn(LogSource, msg);
                    _billingDetails.AppendLine(msg);
                    // No-op: try to laod price based on waste type code
                    OnBillingUpdated(StatusMessageType.Error, $"Failed to load price for customer #\"{ticket.CustomerNumber:0.0##}\".");
                }
                _billingDetails.AppendLine(_dividerLine);
            }
            #endregion

            #region Try rate from customer class
            // A customer class of "*" is treated the same as no class.
            if (!done && !string.IsNullOrEmpty(ticket.CustomerClass) && ticket.CustomerClass != "*")
            {
                OnBillingUpdated(default(StatusMessageType), $"Searching price for customer class \"{ticket.CustomerClass}\"...");
                try
                {
                    _siteRate = BillingRepository.GetBillingInfo(ticket, BillingInfoSource.CustomerClass);
                    if (_siteRate != null)
                    {
                        RecalAndReportProgress(_siteRate);
                        done = true;
                    }
                    else
                    {
                        _billingDetails.AppendLine($"Price for customer class \"{ticket.CustomerClass}\": Not found.");
                    }
                }
                catch (Exception e)
                {
                    var msg = $"Failed to load price for  customer class \"{ticket.CustomerClass}\": {e.Message}";
                    Logger.Warn(LogSource, msg);
                    _billingDetails.AppendLine(msg);
                    OnBillingUpdated(StatusMessageType.Error, $"Failed to load price for customer class \"{ticket.CustomerClass}\".");
                }
                _billingDetails.AppendLine(_dividerLine);
            }
            #endregion
                        
            wasteType = ticket.WasteType;
            if (!done && !String.IsNullOrEmpty(wasteType))
            {
                OnBillingUpdated(default(StatusMessageType), $"Searching price for \"{wasteType}\"");
                try
                {
                    // Throwing here sends a not-found result through the catch below, which logs
                    // it. The exception stays inside this method, and done stays false.
                    _siteRate = BillingRepository.GetBillingInfo(ticket, BillingInfoSource.ScaleSite);
                    if (_siteRate != null)
                    {
                        RecalAndReportProgress(_siteRate);
                        done = true;
                    }
                    else
                    {
                        _billingDetails.AppendLine(String.Format(FormTranslator.T("Price for waste type \"{0}\": Not found.", null, true), wasteType));
                        _billingDetails.AppendLine(_dividerLine);
                        throw new ApplicationException("Price info not found");
                    }
                }
                catch (Exception e)
                {
                    var msg = String.Format(FormTranslator.T("Failed to load price for waste type \"{0}\": {1}", null, true), wasteType, e.Message);
                    Logger.Warn(LogSource, msg);
                    _billingDetails.AppendLine(msg);
                    _billingDetails.AppendLine(_dividerLine);

                    OnBillingUpdated(StatusMessageType.Error, String.Format(FormTranslator.T("Failed to load price for \"{0}\"", null, true), wasteType));
                }
            }
            #endregion


            // Reaching this point without a rate ends the run with an exception, which
            // RecalculateTotalChargeAsync catches.
            if(!done)
            {
                throw new ApplicationException(FormTranslator.T("No price is found.", null, true));
            }
            
            if(ticket.BillingUnitType == TicketBillingType.Weight)
            {
                // A negative combined net zeroes the pre-tax charge and reports an error.
                if (ticket.WeightNetCombined.Amount < 0)
                {
                    ticket.TotalChargeExcTax = 0;
                    OnBillingUpdated(StatusMessageType.Error, FormTranslator.T("Net weight cannot be negative.", null, true));
                }
            }
            
            #region Handle sub ticket
            // Extra items are priced first so UpdateSubTicketsTotalCharge sums their fresh totals
            // before the grand total is logged. Each extra item's log is appended to this one.
            if (!ticket.IsSubTicket) //Update sub tickets (extra item) first, then update the grand total.
            {
                for (int i = 0; i < ticket.SubTickets.Count; ++i)
                {
                    using (var subvm = EditSubTicket(i))
                    {
                        await subvm.RecalculateTotalChargeAsync(forceReload);
                        _billingDetails.AppendLine(subvm.BillingDetails);
                    }
                }
                UpdateSubTicketsTotalCharge();
                AppendGrandTotalChargeDetails();
            } 
            #endregion
        }

        /// <summary>
        /// Example: extra items at 10 and 5 before tax, with taxes of 1 and 0.50, give 15 and 1.50
        /// on the master. The sums always start from zero.
        /// </summary>
        public void UpdateSubTicketsTotalCharge()
        {
            Ticket.SubTicketsTotalChargeExcTax = 0;
            Ticket.SubTicketsTax = 0;
            foreach (var sub in Ticket.SubTickets)
            {
                Ticket.SubTicketsTotalChargeExcTax += sub.TotalChargeExcTax;
                Ticket.SubTicketsTax += sub.Tax;
            }
        }

        public string BillingDetails
        {
            get { return _billingDetails.ToString(); }
        }

        /// <summary>
        /// A temporary ticket number is printed as NEW.
        /// </summary>
        private void AppendTitle()
        {
            var ticket = Ticket; //this TicketViewModel
            _billingDetails.AppendLine($"################# Ticket {(Model.Session.IsTemporaryTicketNumber(ticket) ? "NEW" : ticket.TicketNumber)} ##################");
            _billingDetails.AppendLine(BillingDetail.FormatField("Ticket number", Model.Session.IsTemporaryTicketNumber(ticket) ? "NEW" : ticket.TicketNumber, ticket.IsSubTicket ? "(Extra item)" : string.Empty));
            _billingDetails.AppendLine(BillingDetail.FormatField(FormTranslator.T("Status", null, true), ticket.Status));
            _billingDetails.AppendLine();
            _billingDetails.AppendLine(BillingDetail.FormatField(FormTranslator.T("Site", null, true), ticket.SiteNumber));
            _billingDetails.AppendLine(BillingDetail.FormatField(FormTranslator.T("Container", null, true), ticket.ContainerType));
            _billingDetails.AppendLine(BillingDetail.FormatField(FormTranslator.T("Waste Type", null, true), ticket.WasteType));
            _billingDetails.AppendLine(BillingDetail.FormatField(FormTranslator.T("Hauler", null, true), $"{ticket.HaulerNumber:0.###}"));
            _billingDetails.AppendLine(_dividerLine);
        }

        /// <summary>
        /// Weight section. When there is a trailer ticket, the truck and each enabled trailer are
        /// listed for in and out, followed by the combined net. Trailers are numbered from
        /// TrailerIndex + 1.
        /// </summary>
        private void AppendWeightDetails()
        {
            _billingDetails.AppendLine(_dividerLine);
            if (this.BillingUnitType == TicketBillingType.Weight)
            {
                UnitOfMessure unit = Ticket.GetBillingUnitForWeight();
                var unitDesc = WeightData.GetStandardUomText(unit);

                if (Ticket.TrailerTicket != null)
                {
                    _billingDetails.AppendLine(BillingDetail.FormatField("Weight In - Truck", Ticket.Enabled ? FormatWeightText(Ticket.WeightIn) : "NONE"));

                    var chain = Ticket.TrailerTicket;
                    while (chain != null)
                    {
                        if (chain.Enabled)
                        {
                            _billingDetails.AppendLine(BillingDetail.FormatField($"     - Trailer #{chain.TrailerIndex + 1}", chain.Enabled ? FormatWeightText(chain.WeightIn) : "NONE"));
                        }
                        chain = chain.TrailerTicket;
                    }

                    _billingDetails.AppendLine(BillingDetail.FormatField("Weight Out - Truck", Ticket.Enabled ? FormatWeightText(Ticket.WeightOut) : "NONE"));

                    chain = Ticket.TrailerTicket;
                    while (chain != null)
                    {
                        if (chain.Enabled)
                        {
                            _billingDetails.AppendLine(BillingDetail.FormatField($"     - Trailer #{chain.TrailerIndex + 1}", chain.Enabled ? FormatWeightText(chain.WeightOut) : "NONE"));
                        }
                        chain = chain.TrailerTicket;
                    }

                    _billingDetails.AppendLine(BillingDetail.FormatField("Combined Net Weight", FormatWeightText(Ticket.WeightNetCombined)));
                }
                else
                {
                    _billingDetails.AppendLine(BillingDetail.FormatField("Weight In", FormatWeightText(Ticket.WeightIn)));
                    _billingDetails.AppendLine(BillingDetail.FormatField("Weight Out", FormatWeightText(Ticket.WeightOut)));
                    _billingDetails.AppendLine(BillingDetail.FormatField("Net Weight", FormatWeightText(Ticket.WeightNet)));
                }
            }
            else if (this.BillingUnitType == TicketBillingType.Quantity)
            {
                _billingDetails.AppendLine(BillingDetail.FormatField("Quantity", Ticket.Quantity));
            }
            else if (this.BillingUnitType == TicketBillingType.Volume)
            {
                var u = Ticket.BillingUnit;
                _billingDetails.AppendLine(BillingDetail.FormatField("Volume:", Ticket.VolumeAmount, u));
            }
            _billingDetails.AppendLine(_dividerLine);
        }

        /// <summary>
        /// Totals come from the formatted properties, so they show N/A whenever InvalidTotalCharge
        /// is true.
        /// </summary>
        private void AppendTotalChargeDetails()
        {
            _billingDetails.AppendLine(_dividerLine);
            if (Ticket.MaxTieredPriceApplied > 0)
            {
                _billingDetails.AppendLine(String.Format("Tiered:       \t{0} = ", Ticket.TieredPriceDetail, Ticket.TotalChargeExcTax));
                _billingDetails.AppendLine(_dividerLine);
            }
            _billingDetails.AppendLine(BillingDetail.FormatField("Sub Total", String.Format("{0:c}", TotalChargeExcTax), $"({ExcTaxName})"));
            _billingDetails.AppendLine(BillingDetail.FormatField(TaxName, String.Format("{0:c}", Tax)));
            _billingDetails.AppendLine(BillingDetail.FormatField("Total Charge", String.Format("{0:c}", TotalChargeIncTax), $"({IncTaxName})"));
            _billingDetails.AppendLine();
        }

        private void AppendGrandTotalChargeDetails()
        {
            _billingDetails.AppendLine("***************** Grand Total *****************");
            _billingDetails.AppendLine();
            _billingDetails.AppendLine(BillingDetail.FormatField("Grand Total", String.Format("{0:c}", GrandTotalChargeExcTax), $"({ExcTaxName})"));
            _billingDetails.AppendLine(BillingDetail.FormatField(TaxName, String.Format("{0:c}", GrandTax)));
            _billingDetails.AppendLine(BillingDetail.FormatField("Total Charge", String.Format("{0:c}", GrandTotalChargeIncTax), $"({IncTaxName})"));
            _billingDetails.AppendLine();
            _billingDetails.AppendLine("***********************************************");
        }

        /// <summary>
        /// With no rate given, a temporary BillingInfo is filled from the ticket's stored billing
        /// fields so the same lines can be printed. Tier lines appear when tiered pricing was
        /// applied; otherwise the single rate is shown, with the swing values when swing pricing is
        /// enabled. A zero minimum or maximum price shows N/A.
        /// </summary>
        private void AppendBillingInfoDetails(BillingInfo info)
        {
            var b = _billingDetails;
            if (info == null)
            {
                info = new BillingInfo(BillingInfoSource.Ticket);
                info.BillingUnit = Ticket.BillingUnit;
                info.BillingRate1 = Ticket.BillingRate;
                info.MinWeight = Ticket.BillingMinWeight;
                info.TaxRate = Ticket.TaxRate;
                b.AppendLine(FormTranslator.T("Billing info in the ticket:", null, true));
            }
            else
            {
                b.AppendLine(BillingDetail.FormatField(FormTranslator.T("ID:", null, true), info.IdFromServer));
                b.AppendLine(BillingDetail.FormatField(FormTranslator.T("ServiceID:", null, true), info.ServiceID));
                b.AppendLine(BillingDetail.FormatField(FormTranslator.T("- Site: ", null, true), SiteNumHelper.IsEmpty(info.SiteNumber) ? "Any" : info.SiteNumber));
                b.AppendLine(BillingDetail.FormatField(FormTranslator.T("- Container: ", null, true), String.IsNullOrEmpty(info.ContainerType) ? "Any" : info.ContainerType));
                b.AppendLine(BillingDetail.FormatField(FormTranslator.T("- Waste Type: ", null, true), String.IsNullOrEmpty(info.WasteType) ? "Any" : info.WasteType));
                if (info.Source == BillingInfoSource.Customer)
                {
                    b.AppendLine(BillingDetail.FormatField(FormTranslator.T("- Hauler", null, true), info.HaulerNumber == 0 ? "Any" : info.HaulerNumber.ToString("0.###")));
                }
            }

            String cleanUom = info.BillingUnit;
            UnitOfMessure unit;
            if (WeightData.TryParseUnitOfMeasurement(info.BillingUnit, out unit))
            {
                cleanUom = WeightData.GetStandardUomText(unit);
            }

            if (info.BillingUnitType == TicketBillingType.Weight)
            {
                b.AppendLine(BillingDetail.FormatField("- Min. Weight", MinimumWeight));
            }
            b.AppendLine(BillingDetail.FormatField("- Billing Unit", cleanUom));
            if (Ticket.MaxTieredPriceApplied > 0)
            {
                b.AppendLine($"- Tiered pricing{(info.HasValidTieredPricing ? string.Empty : " (INVALID!)")}:");
                b.AppendLine(BillingDetail.FormatField("  - Tier 1", String.Format("{0:c}", info.BillingRate1), String.Format("(0 to {0:N3}, min.:{1:N3})", info.MaxQty1, info.MinQty)));
                b.AppendLine(BillingDetail.FormatField("  - Tier 2", String.Format("{0:c}", info.BillingRate2), GetTierPriceDesc(info.MaxQty1, info.MaxQty2)));
                b.AppendLine(BillingDetail.FormatField("  - Tier 3", String.Format("{0:c}", info.BillingRate3), GetTierPriceDesc(info.MaxQty2, info.MaxQty3)));
            }
            else
            {
                b.AppendLine(BillingDetail.FormatField("- Billing Rate", String.Format("{0:c}", info.BillingRate1)));
                if (info.SwingRateEnabled)
                {
                    b.AppendLine(BillingDetail.FormatField("- Swing Density", String.Format("{0:n2}", info.SwingDensity)));
                    b.AppendLine(BillingDetail.FormatField("- Swing Rate", String.Format("{0:c} /M3", info.SwingRatePerM3)));
                    b.AppendLine(BillingDetail.FormatField("- Swing Excess Rate", String.Format("{0:c} /t", info.SwingRateExcessPerTonne)));
                }
            }

            b.AppendLine(BillingDetail.FormatField("- Min. Price", info.MinPrice > 0 ? String.Format("{0:c}", info.MinPrice) : "N/A"));
            b.AppendLine(BillingDetail.FormatField("- Max. Price", info.MaxPrice > 0 ? String.Format("{0:c}", info.MaxPrice) : "N/A"));
            var startDate = Shared.ParseDateString(info.StartDate);
            b.AppendLine(BillingDetail.FormatField("- Start Date", startDate.HasValue ? startDate.Value.ToShortDateString() : "N/A"));
            var endDate = Shared.ParseDateString(info.EndDate);
            b.AppendLine(BillingDetail.FormatField("- End Date", endDate.HasValue ? endDate.Value.ToShortDateString() : "N/A"));
        }

        /// <summary>
        /// Example: lower 1.5 and upper 3 give "(1.500 to 3.000)", while an upper of 0 gives
        /// "(Above 1.500)".
        /// </summary>
        private String GetTierPriceDesc(decimal lower, decimal upper)
        {
            if (upper <= 0)
            {
                return String.Format("(Above {0:N3})", lower);
            }
            else
            {
                return String.Format("({0:N3} to {1:N3})", lower, upper);
            }
        }

        /// <summary>
        /// Computes the charge with the given rate and writes it onto the ticket. It then records
        /// whether the price was overridden and which server id was used, and logs a message for
        /// the rate's source, the rate details and any tiered or swing breakdown. PriceCalculated
        /// is raised directly, not through ThreadMarshaller.
        /// </summary>
        private void RecalAndReportProgress(BillingInfo info)
        {
            String msg = String.Empty;
            _currentCharge = Session.RecaculateTotalCharge(Ticket, info);
            Ticket.SetTicketTotalCharge(_currentCharge);
            
            Ticket.BillingRateOverriden = (info.Source == BillingInfoSource.OverriddenPrice);
            Ticket.BillingInfoId = info.IdFromServer;


            if (info.Source == BillingInfoSource.Booking)
            {
                msg = String.Format(FormTranslator.T("Using the disposal rate of the selected booking (#{0})", null, true), Ticket.BookingNum);
                OnBillingUpdated(StatusMessageType.Info, msg);
            }
            else if (info.Source == BillingInfoSource.Ticket)
            {
                msg = FormTranslator.T("Using billing rate of this ticket.", null, true);
                OnBillingUpdated(StatusMessageType.Info, msg);
            }
            else if (info.Source == BillingInfoSource.ScaleSite)
            {
                msg = String.Format(FormTranslator.T("Using price code \"{0}\".", null, true), info.PriceCode);
                OnBillingUpdated(StatusMessageType.Info, msg);
            }
            else if (info.Source == BillingInfoSource.CustomerClass)
            {
                var custClass = info.CustomerClass;
                msg = String.Format(FormTranslator.T("Using price code \"{0}\" for customer class \"{1}\".", null, true), info.PriceCode, custClass);
                OnBillingUpdated(StatusMessageType.Info, msg);
            }
            else if (info.Source == BillingInfoSource.Customer)
            {
                string cust = info.CustomerNumber.ToString("0.0##");
                // The customer's name is added only when the rate belongs to this ticket's
                // customer.
                if (info.CustomerNumber == this.Ticket.CustomerNumber && !String.IsNullOrEmpty(Ticket.CustomerName))
                {
                    cust = $"[{cust}] {Ticket.CustomerName}";
                }

                msg = String.Format(FormTranslator.T("Using price for customer \"{0}\".", null, true), cust);
                OnBillingUpdated(StatusMessageType.Info, msg);
            }
            else if (info.Source == BillingInfoSource.OverriddenPrice)
            {
                msg = String.Format(FormTranslator.T("Using OVERRIDDEN price.", null, true));
                OnBillingUpdated(StatusMessageType.Info, msg);
            }

            _billingDetails.AppendLine(msg);
            AppendBillingInfoDetails(info);

            if (!String.IsNullOrEmpty(_currentCharge.TieredPriceDetail))
            {
                _billingDetails.AppendLine();
                _billingDetails.AppendLine("---------- Tiered pricing details ----------");
                _billingDetails.AppendLine(_currentCharge.TieredPriceDetail);
            }
            if (!String.IsNullOrEmpty(_currentCharge.SwingRateDetail))
            {
                _billingDetails.AppendLine();
                _billingDetails.AppendLine("---------- Swing rate details --------------");
                _billingDetails.AppendLine(_currentCharge.SwingRateDetail);
            }

            if (PriceCalculated != null)
            {
                PriceCalculated(this, info);
            }
        }

        /// <summary>
        /// An unlinked ticket drops the booking rate and the booking. For a linked ticket, the rate
        /// is rebuilt only when it is missing or belongs to another booking number, so repeated
        /// calls reuse it. A booking that cannot be found falls back to the embedded rate. A found
        /// booking supplies the PO, service function and weight unit, is linked, and sets the
        /// ticket's service function.
        /// </summary>
        private void UpdateBookingRate()
        {
            if (!Ticket.LinkedToExistingBooking)
            {
                _bookingRate = null;
                this.LinkedBooking = null;
                return;
            }

            String bookingNum = Ticket.BookingNum;
            if (_bookingRate == null || _bookingRate.BookingNum != bookingNum)
            {
                var booking = Session.FindBooking(bookingNum, true);
                if (booking == null)
                {
                    Logger.Warn(LogSource, $"Unable to find billing info for booking #{bookingNum}");
                    _bookingRate = Ticket.GetEmbeddedRate();
                    return;
                }
                _bookingRate = new BillingInfo(BillingInfoSource.Booking);
                _bookingRate.PurchaseOrderRequired = booking.PurchaseOrderRequired;
                _bookingRate.PurchaseOrder = booking.PurchaseOrderNum;
                _bookingRate.ServiceFunction = booking.ServiceFunction;
                _bookingRate.BookingNum = bookingNum;
                _bookingRate.AllowManualOverride = false;
                _bookingRate.BillingUnit = (booking!=null)?booking.WeightUom:string.Empty;

                LinkedBooking = booking;

                Ticket.ServiceFunction = _bookingRate.ServiceFunction;
            }
        }

        public BillingInfo CurrentRate
        {
            get
            {
                return Ticket.GetEmbeddedRate();
            }
        }

        /// <summary>
        /// Changes the given object in place: manual override allowed, source set to
        /// OverriddenPrice, minimum quantity and minimum weight cleared. DoUpdateTotalChargeAsync
        /// uses it only while it matches the ticket's waste type and service function.
        /// </summary>
        public void OverridePrice(BillingInfo info)
        {
            _overriddenRate = info;
            _overriddenRate.AllowManualOverride = true;
            _overriddenRate.Source = BillingInfoSource.OverriddenPrice;
            _overriddenRate.MinQty = 0;
            _overriddenRate.MinWeight = 0;
            RecalculateTotalChargeAsync().FireAndForget();
        }

        /// <summary>
        /// Once the override is dropped, the next run falls back to the other rate sources.
        /// </summary>
        public void DiscardOverriddenPrice()
        {
            _overriddenRate = null;
            RecalculateTotalChargeAsync().FireAndForget();
        }

        /// <summary>
        /// Shows N/A for a zero minimum or a booking rate. Otherwise the amount is shown with its
        /// normalised unit text; for example, 1234.5 prints as "1,234.5" followed by the unit.
        /// </summary>
        public String MinimumWeight
        {
            get
            {
                var rate = this.CurrentRate;
                decimal w = rate.MinWeight;
                String uom = rate.BillingUnit;

                if(w == 0 || rate.Source==BillingInfoSource.Booking)
                {
                    return "N/A";
                }

                UnitOfMessure unit;
                if (WeightData.TryParseUnitOfMeasurement(uom, out unit))
                {
                    var y = new WeightData(Convert.ToSingle(w), unit);
                    w = Convert.ToDecimal(y.Amount);
                    uom = WeightData.GetStandardUomText(y.Unit);
                }

                return String.Format("{0:#,##0.###} {1}", w, uom);
            }
        }

        public TicketBillingType BillingUnitType
        {
            get { return CurrentRate.BillingUnitType; }
        }

        public String BillingUnit
        {
            get
            {
                return CurrentRate.BillingUnit; 
            }
        }

        public String BillingUnitStandardFormat
        {
            get
            {
                var u = BillingUnit;
                UnitOfMessure unit;
                if (WeightData.TryParseUnitOfMeasurement(u, out unit))
                {
                    u = WeightData.GetStandardUomText(unit);
                }
                
                return u;
            }
        }

        /// <summary>
        /// Shows TIERED PRICING when tiers were applied. Otherwise it shows the first rate as
        /// currency, prefixed with "(Swing)" when swing pricing is on.
        /// </summary>
        public string BillingRateText
        {
            get
            {
                if(Ticket.MaxTieredPriceApplied>0)
                {
                    return "TIERED PRICING";
                }

                var rate = CurrentRate.BillingRate1;
                if (CurrentRate.SwingRateEnabled)
                {
                    return String.Format("(Swing) {0}", rate.ToString("c"));
                }
                return rate.ToString("c");
            }
        }

        /// <summary>
        /// Manual overrides are not offered while the last recalculation failed.
        /// </summary>
        public bool AllowManualOverride
        {
            get
            {
                return CurrentRate.AllowManualOverride && String.IsNullOrEmpty(_lastReaclculationError);
            }
        }

        /// <summary>
        /// Example in an English culture: a tax code GST with a rate of 0.1 shows as "GST (10.0%)".
        /// </summary>
        public String TaxName
        {
            get
            {
                return $"{Session.InvoiceSetting.TaxCode} ({Ticket.TaxRate:p1})";
            }
        }

        public String Tax
        {
            get
            {
                return InvalidTotalCharge() ? "N/A" : Ticket.Tax.ToString("c");
            }
        }

        public String IncTaxName
        {
            get
            {
                return $"inc. {Session.InvoiceSetting.TaxCode}";
            }
        }

        public String ExcTaxName
        {
            get
            {
                return $"exc. {Session.InvoiceSetting.TaxCode}";
            }
        }

        /// <summary>
        /// By billing method, net cannot be negative
        /// </summary>
        /// <returns></returns>
        public bool InvalidTotalCharge()
        {
            // A non-positive amount for the billing type, or no computed charge yet, makes every
            // total show N/A. A zero net weight also counts as invalid.
            if (BillingUnitType == TicketBillingType.Weight && Ticket.WeightNetCombined.Amount <= 0)
            {
                return true;
            }
            if (BillingUnitType == TicketBillingType.Quantity && Ticket.Quantity <= 0)
            {
                return true;
            }
            if (BillingUnitType == TicketBillingType.Volume && Ticket.VolumeAmount <= 0)
            {
                return true;
            }

            if (CurrentCharge == null)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// The pre-tax figure reads CurrentCharge, while the figures including tax read the ticket.
        /// </summary>
        public String TotalChargeExcTax
        {
            get
            {
                return InvalidTotalCharge() ? "N/A" : CurrentCharge.TotalChargeExcTax.ToString("c");
            }
        }

        public String TotalChargeIncTax
        {
            get
            {
                return InvalidTotalCharge() ? "N/A" : Ticket.TotalChargeIncTax.ToString("c");
            }
        }

        public String ExtraItemTitle
        {
            get
            {
                return $"Extra Items ({Ticket.SubTickets.Count}):";
            }
        }

        /// <summary>
        /// Extra-item figures show N/A when there are no extra items, and otherwise the sums left
        /// by UpdateSubTicketsTotalCharge.
        /// </summary>
        public String ExtraItemChargeExcTax
        {
            get
            {
                if (Ticket.SubTickets.Count == 0)
                {
                    return "N/A";
                }
                return Ticket.SubTicketsTotalChargeExcTax.ToString("c");
            }
        }

        public String ExtraItemTax
        {
            get
            {
                if (Ticket.SubTickets.Count == 0)
                {
                    return "N/A";
                }
                return Ticket.SubTicketsTax.ToString("c");
            }
        }

        public String ExtraItemChargeIncTax
        {
            get
            {
                if (Ticket.SubTickets.Count == 0)
                {
                    return "N/A";
                }
                return (Ticket.SubTicketsTotalChargeExcTax + Ticket.SubTicketsTax).ToString("c");
            }
        }

        public String GrandTotalChargeExcTax
        {
            get
            {
                return InvalidTotalCharge() ? "N/A" : Ticket.GrandTotalChargeExcTax.ToString("c");
            }
        }

        public String GrandTotalChargeIncTax
        {
            get
            {
                return InvalidTotalCharge() ? "N/A" : Ticket.GrandTotalChargeIncTax.ToString("c");
            }
        }

        public String GrandTax
        {
            get
            {
                return InvalidTotalCharge() ? "N/A" : Ticket.GrandTax.ToString("c");
            }
        }

        /// <summary>
        /// Logs every status message and raises BillingUpdated on the main thread.
        /// </summary>
        private void OnBillingUpdated(StatusMessageType type, string message)
        {
            Logger.Info(LogSource, $"BillingUpdate: {type} - {message}");
            ThreadMarshaller.InvokeOnMainThread(BillingUpdated, this, new StatusMessageEventArgs(type, message));
        }

        #endregion Charge

        #region SubLocation
        /// <summary>
        /// Reloads the cache for the current waste type. Call it after the waste type changes,
        /// since SubLocationIsValid refills only an empty cache.
        /// </summary>
        public List<Vendor> GetMatchedSubLocations()
        {
            m_matchedSubLocations = Session.GetSubLocations(Ticket.WasteType);
            return m_matchedSubLocations;
        }

        /// <summary>
        /// If the waste type has no sub locations, no sub location is valid, and the reload is
        /// tried again on every read.
        /// </summary>
        public bool SubLocationIsValid
        {
            get
            {
                if (m_matchedSubLocations.Count == 0)
                {
                    GetMatchedSubLocations();
                }

                return m_matchedSubLocations.Find(e => SiteNumHelper.IsSame(e.Id, Ticket.SubLocationId)) != null;
            }
        }

        /// <summary>
        /// The index refers to the cached list; out-of-range or unchanged selections are ignored.
        /// </summary>
        public void UpdateSubLocation(int selectedIndex)
        {
            if (selectedIndex >= 0 && selectedIndex < m_matchedSubLocations.Count && !SiteNumHelper.IsSame(Ticket.SubLocationId, m_matchedSubLocations[selectedIndex].Id))
            {
                Ticket.SubLocationId = m_matchedSubLocations[selectedIndex].Id;
                TicketIsModified = true;
            }
        }

        /// <summary>
        /// First inventory row for the waste type at one sub location, or null. The overload
        /// without an id returns rows for all sub locations.
        /// </summary>
        public WasteInventory GetMatchedWasteInventory(string subLocationId)
        {
            return SessionRepository.GetWasteInventory(Ticket.WasteType, subLocationId).FirstOrDefault();
        }

        public IList<WasteInventory> GetMatchedWasteInventory()
        {
            return SessionRepository.GetWasteInventory(Ticket.WasteType, null);
        }
        #endregion SubLocation

        #region Save & Payment

        /// <summary>
        /// In Combined mode, the trailer ticket's own weights are zeroed before saving, leaving the
        /// measured weights on the main ticket only. Nothing happens when both the truck and the
        /// trailer are disabled.
        /// </summary>
        private void SaveSplitWeightInfo()
        {
            var ticket = Ticket;

            if (!TruckEnabled && !TrailerEnabled)
            {                
                Logger.Warn(LogSource, $"SaveSplitWeightInfo is called but neither truck or trailer has enabled.");
                return;
            }


            //Carry out WeightIn, WeightOut
            if (ticket.SplitWeightType == SplitWeightType.Combined && TrailerEnabled)
            {
                ticket.TrailerTicket.WeightIn = WeightData.Zero;
                ticket.TrailerTicket.WeightOut = WeightData.Zero;
            }
        }

        /// <summary>
        /// When the creation time was edited, every weigh, quantity and volume time that is set on
        /// the ticket and its sub tickets is replaced by it; times that are not set stay null.
        /// </summary>
        private void EnsureTimeIsCorrect()
        {
            if (_ticketTimeModified)
            {
                var newTime = Ticket.GenerationTime;
                Logger.Info(LogSource, $"User has modified the ticket time to: {newTime:s}");
                if (Ticket.WeightInTime.HasValue)
                {
                    Ticket.WeightInTime = newTime;
                }
                if (Ticket.WeightOutTime.HasValue)
                {
                    Ticket.WeightOutTime = newTime;
                }
                if (Ticket.QuantityUpdatedTime.HasValue)
                {
                    Ticket.QuantityUpdatedTime = newTime;
                }
                if (Ticket.VolumeUpdatedTime.HasValue)
                {
                    Ticket.VolumeUpdatedTime = newTime;
                }

                foreach (var sub in Ticket.SubTickets)
                {
                    if (sub.WeightInTime.HasValue)
                    {
                        sub.WeightInTime = newTime;
                    }
                    if (sub.WeightOutTime.HasValue)
                    {
                        sub.WeightOutTime = newTime;
                    }
                    if (sub.QuantityUpdatedTime.HasValue)
                    {
                        sub.QuantityUpdatedTime = newTime;
                    }
                    if (sub.VolumeUpdatedTime.HasValue)
                    {
                        sub.VolumeUpdatedTime = newTime;
                    }
                }
            }  
            else 
            {
                Logger.Info(LogSource, $"User has NOT modified the ticket time.");
            }

            //Ensure WeightIn <= WeightOut
            if (Ticket.WeightInTime.HasValue && Ticket.WeightOutTime.HasValue)
            {
                // Example: in at 10:05 and out at 09:50 become in 09:50 and out 10:05. Only the
                // main ticket's times are swapped.
                if (Ticket.WeightInTime > Ticket.WeightOutTime)
                {
                    var origIn = Ticket.WeightInTime;
                    Ticket.WeightInTime = Ticket.WeightOutTime;
                    Ticket.WeightOutTime = origIn;

                    Logger.Info(LogSource, $"Swapped weight in & out time. Now IN: {Ticket.WeightInTime:s}, OUT: {Ticket.WeightOutTime:s}");
                }
            }
        }

        /// <summary>
        /// Stops capture, fixes times and split weights, then persists. A sub ticket only gets
        /// status Open here, and nothing is sent to the session for it. A new ticket is added. For
        /// a saved one, the copy's fields are written onto the original, which is stored and
        /// becomes Ticket, so later edits go straight to it.
        /// </summary>
        public void Save()
        {
            this.PauseWeightCapture();
            this.EnsureTimeIsCorrect();
            this.SaveSplitWeightInfo();

            if (Ticket.IsSubTicket)
            {
                Ticket.Status = TicketStatus.Open;
                return;
            }


            Logger.Info(LogSource, $"Saving ticket: {Ticket}");
            if (Ticket.Status == TicketStatus.New)
            {
                Session.AddTicket(Ticket);
            }
            else if (_originalTicket != null)
            {
                Logger.Debug(LogSource, $"Overwriting original fields with: {Ticket}");
                //This is a ticket loaded from Current Tickets for edit.
                General.OverwriteFieldValues(Ticket, _originalTicket); // Existing PO Number not updated, so it needs to be overwritten
                Session.ModifyOpenTicket(_originalTicket);
                Ticket = _originalTicket;
            }

            TicketIsModified = false;
        }

        /// <summary>
        /// The payment is recorded on the working ticket first so that it is part of what is saved.
        /// New tickets are added and completed, or only added when completeAfterPay is false. Saved
        /// tickets in Open, AcceptedBySpotter, RejectedBySpotter or Completed status are written
        /// back to the original and saved without checks. Any other status gets the payment but no
        /// save call here.
        /// </summary>
        public void PayAndSave(decimal voucher, bool voucherInPercentage, decimal cash, decimal card, String transactionId, String receipt = null, bool completeAfterPay = true)
        {
            this.PauseWeightCapture();
            this.EnsureTimeIsCorrect();
            this.SaveSplitWeightInfo();

            //Make Payment -> Save();
            Ticket.Pay(voucher, voucherInPercentage, cash, card, transactionId, receipt);

            if (Ticket.Status == TicketStatus.New)
            {
                if (completeAfterPay)
                {
                    Session.AddTicketAndComplete(Ticket);
                }
                else
                {
                    Session.AddTicket(Ticket);
                }
            }
            else if (Ticket.Status == TicketStatus.Open || Ticket.Status == TicketStatus.AcceptedBySpotter || Ticket.Status == TicketStatus.RejectedBySpotter || Ticket.Status == TicketStatus.Completed)
            {
                //This is a ticket loaded from Current Tickets for edit.
                General.OverwriteFieldValues(Ticket, _originalTicket);
                Session.SaveTicketWithoutChecking(_originalTicket);
                Ticket = _originalTicket;

                TicketIsModified = false;
            }
        }

        /// <summary>
        /// Throws unless the ticket is paid. The refund is recorded on the working ticket and
        /// always written back through the original-ticket path, the same way as for a ticket
        /// loaded for editing.
        /// </summary>
        public void RefundAndSave(decimal amount, string transactionId)
        {
            if (!Ticket.Paid)
            {
                throw new InvalidOperationException("Ticket must be paid before it can be refunded.");
            }
            //Ticket.Paid must be true to reach here.
            this.PauseWeightCapture();
            this.EnsureTimeIsCorrect();
            this.SaveSplitWeightInfo();

            //Make Payment -> Save();
            Ticket.Refund(amount, transactionId);

            //This is a ticket loaded from Current Tickets for edit.
            General.OverwriteFieldValues(Ticket, _originalTicket);
            Session.SaveTicketWithoutChecking(_originalTicket);
            Ticket = _originalTicket;

            TicketIsModified = false;
        }

        /// <summary>
        /// New tickets are added and completed in one step. Open and spotter-status tickets are
        /// completed, through the original when a copy is being edited. A ticket in any other
        /// status is not saved here, and TicketIsModified stays set.
        /// </summary>
        public void SaveAsCompleted()
        {
            this.PauseWeightCapture();
            this.EnsureTimeIsCorrect();
            this.SaveSplitWeightInfo();

            Logger.Info(LogSource, $"Saving As Completed ticket: {Ticket}");
            if (Ticket.Status == TicketStatus.New)
            {
                Session.AddTicketAndComplete(Ticket);
            }
            else if (Ticket.Status == TicketStatus.Open || Ticket.Status == TicketStatus.AcceptedBySpotter || Ticket.Status == TicketStatus.RejectedBySpotter)
            {
                if (_originalTicket != null)
                {
                    //This is a ticket loaded from Current Tickets for edit.
                    General.OverwriteFieldValues(Ticket, _originalTicket);
                    Session.CompleteOpenTicket(_originalTicket);
                    Ticket = _originalTicket;
                }
                else
                {
                    Session.CompleteOpenTicket(Ticket);
                }

                TicketIsModified = false;
            }
        }
        #endregion

        #region ANPR
        /// <summary>
        /// When set, this scale and direction take precedence in GetTruckScaleAndDirection.
        /// GetSubTicketViewModel copies both to extra items.
        /// </summary>
        public string AnprScaleId { get; set; }
        public ScaleDirection AnprScaleDirection { get; set; }

        /// <summary>
        /// To determine the truck & scale location when the ticket is saved.
        /// </summary>
        private string UsedScaleIdForInWeight { get; set; }
        /// <summary>
        /// To determine the truck & scale location when the ticket is saved.
        /// </summary>
        private string UsedScaleIdForOutWeight { get; set; }

        private bool GetTruckScaleAndDirection()
        {
            //Take care! 
            //If the vehicle is captured from the ANPR source, use AnprScaleId & AnprScaleDirection
            //  Note: Weight can be entered or un-entered, irrelevant to this case.
            //Else
            //  Weight in & out is used determine the truck location - NOT the value of SubType.currentTruckScaleId
            //      i.e. weights entered from AnprScaleId, SubTicket.currentTruckScaleId is then switched to "None". - SubTicket.currentTruckScaleId is triggered by events

            if (!String.IsNullOrEmpty(AnprScaleId))
            {
                m_truckOnScaleId = AnprScaleId;
                m_truckDirection = AnprScaleDirection;

                Logger.Info(LogSource, "Got truck scale and direction from ANPR source.");

                return true;
            }
            else if (!String.IsNullOrEmpty(UsedScaleIdForOutWeight))
            {
                //To determine the truck location, Weight-out takes presedence over Weight-in
                //e.g. trucks pass the 1st scale and scales only 2 mins for it to passes the 2nd scale.
                //     In this case, the user may handle the truck at the 1st scale for a few mins, then switched to the 2nd scale to key in the weights from the displays of both scales.
                //     IN is from the 1st scale. OUT is from the 2nd scale
                //     truck's last recorded scale is 1st scale because the user handled the truck at that scale for long.
                //But we shall keep the location as the 2nd scale because the truck would be on it when the ticket is submitted, all subsequent deliveries ((until scales see the truck leaving)
                //   will be routed to the 2nd scale as a starting point.

                m_truckOnScaleId = UsedScaleIdForOutWeight;
                m_truckDirection = ScaleDirection.Outbound;

                Logger.Info(LogSource, $"Got truck scale and direction because UsedScaleIdForOutWeight={UsedScaleIdForOutWeight}");

                return true;
            }
            else if (!String.IsNullOrEmpty(UsedScaleIdForInWeight))
            {
                m_truckOnScaleId = UsedScaleIdForInWeight;
                m_truckDirection = ScaleDirection.Inbound;

                Logger.Info(LogSource, $"Got truck scale and direction because UsedScaleIdForInWeight={UsedScaleIdForInWeight}");
                return true;
            }


            // When no source is found, both position fields keep their previous values.
            return false;
        }

        /// <summary>
        /// To determine the next scale that shall handle the currnet truck, traffic light of the scale nearer to the truck will be set to green, all other scales will be set to red.
        /// Do not call this method directly! This method is reseult from:
        /// Rule #1
        ///     Completed order: confirmed.
        ///     Ticket authorisation:5a -Save ticket - detect which inscale, outscale was used, i.e. set traffic lights when it saves the record.
        /// 
        /// Rule #2
        ///     The starting point of routing a truck shall be the scale nearer to the truck.
        ///     This can be determined by checking scale-trucK-last seen (ScaleHistory) OR the weight in-out is from a scale (boundweight was set)?
        /// </summary>
        public void TurnTrafficLightToGreen()
        {
            // When no source is found, only a warning is logged. The traffic light update still
            // runs with the fields' current values, which start as null and the enum's default.
            if (!GetTruckScaleAndDirection())
            {
                Logger.Warn(LogSource, "Unable to determine truck's scale id or direction. No traffic light will be switched.");
            }

            Logger.Info(LogSource, $"Truck scale id: {m_truckOnScaleId}, direction: {m_truckDirection}");
            Device.Instance.UpdateTrafficLightWhenTicketIsSaved(m_truckOnScaleId, m_truckDirection);
        }

        #endregion ANPR

        #region Attachment
        /// <summary>
        /// Adds the file through the session, notifies listeners, then saves the current Ticket
        /// object without validation checks.
        /// </summary>
        public Photo AddAttachmentToTicket(String sourceFilename, String description, String category = null)
        {
            var ret = Session.AddAttachmentToTicket(this.Ticket, sourceFilename, description, category, false);
            AttachmentListUpdated?.Invoke(this, EventArgs.Empty);
            this.Session.SaveTicketWithoutChecking(this.Ticket);
            return ret;
        }

        #endregion Attachment
    }

}
