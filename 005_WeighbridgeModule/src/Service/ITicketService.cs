using System;
using System.Collections.Generic;
using WeighbridgeModule.Model;

namespace WeighbridgeModule.Service
{
    internal interface ITicketService
    {
        LoginResult Login(User user, Action<string> reportProgress);
        void        Logoff();
        void        StartRecovery(User user);

        /// <summary>
        /// Returns the sequence number as a string and also hands back its numeric form through
        /// usn, so callers get both from one call.
        /// </summary>
        string      GetNewUniqueSeqNum(out int usn);

        Session     CurrentSession { get; }

        List<ServiceCode>       GetServiceCodes();
        List<ContainerType>     GetContainerTypes();
        List<WasteType>         GetWasteTypes();
        List<Suburb>            GetSuburbs();
        List<Vendor>            GetVendors();
        List<VendorDisposalRate> GetVendorDisposalRates();

        /// <summary>
        /// Paged fetch: call again with offset advanced by count while hasMore comes back true;
        /// updatedAfter limits results to customers changed since that time.
        /// </summary>
        List<Customer>          GetCustomers(DateTime updatedAfter, int offset, int count, out bool hasMore);
        /// <summary>
        /// Looks up several customers at once by number, in contrast to the single-number search
        /// overload below.
        /// </summary>
        List<Customer>          FindCustomers(IList<decimal> custNum);
        List<Customer>          FindCustomers(decimal custNum, string name, string addr);
        Customer                GetCustomer(decimal custNumber);
        /// <summary>
        /// Gets information about the customer's credit.
        /// </summary>
        /// <param name="customer">The customer whose credit information to fetch. The value of <see cref="Customer.CreditRef"/> is used to retrieve additional information from PelvoZa.</param>
        void                    GetCustomerCreditInfo(Customer customer);

        /// <summary>
        /// Gets the quantity booked of a book service
        /// </summary>
        /// <param name="serviceID">Ticket ServiceID of the service</param>
        decimal                 GetQuantityDelivered(string serviceID);

        /// <summary>
        /// Gets tickets added or updated since the specified date.
        /// </summary>
        List<Ticket>            GetTickets(DateTime updatedAfter);

        /// <summary>
        /// Gets the list of tickets.
        /// </summary>
        List<Ticket> GetTickets(string[] ticketNumbers);

        Ticket                  GetTicketDetail(string ticketId);
        /// <summary>
        /// The service fills in the ticket's Id, so read it back from the passed object after this
        /// call.
        /// </summary>
        void                    CreateTicket(Ticket ticket); // the Ticket's Id will be populated.
        void                    UpdateTicket(Ticket ticket);
        /// <summary>
        /// Kept apart from UpdateTicket so tickets that are already completed go through their own
        /// update path.
        /// </summary>
        void                    UpdateCompletedTicket(Ticket ticket);
        void                    DeleteTicket(Ticket ticket);
        /// <summary>
        /// Takes the owning ticket, so that ticket should exist before any photo is attached to it.
        /// </summary>
        void                    CreateTicketPhoto(Ticket ticket, Photo photo);

        /// <summary>
        /// Same paging contract as GetCustomers: keep advancing offset while hasMore is true.
        /// </summary>
        List<Truck>             GetTrucks(int offset, int count, out bool hasMore);
        /// <summary>
        /// searches previously saved trucks using the pass string.
        /// </summary>
        /// <param name="truckOrPlateNum">truck number or plate number</param>
        /// <returns>The list of trucks matches that truck or plate number.</returns>
        List<Truck>             GetTrucks(string truckOrPlateNum);
        void                    UpdateTruckTareWeight(Truck truck);
        void                    CreateNewTruck(Truck truck);

        /// <summary>
        /// Paged like GetTrucks, using offset, count and hasMore.
        /// </summary>
        List<TruckTrailer>      GetTruckTrailers(int offset, int count, out bool hasMore);
        void                    SaveTruckTrailerTareWeight(TruckTrailer Trailer);

        /// <summary>
        /// Gets bookings for the day summary for the given truck and date range. WHEN PASS null for truckNumber, returns all trucks data.
        /// </summary>
        List<Booking>           GetBookingListByTruck(string truckNumber, DateTime startDate, DateTime endDate);

        /// <summary>
        /// Gets bookings for a day.
        /// </summary>
        /// <param name="lastUpdated">May be null, in which case all data is returned.</param>
        List<Booking>           GetBookingList(DateTime startDate, DateTime endDate, DateTime? lastUpdated, OperationGroup servTypes, string startOffset, out string nextResult);
        Booking                 GetBooking(string id);
        List<RouteSummary>      GetRouteSummaryList(string truckNumber, DateTime startDate, DateTime endDate);

        /// <summary>
        /// Gets all display prices.
        /// </summary>
        List<BillingInfo>       GetPrices();

        /// <summary>
        /// Gets full list of waste inventory.
        /// </summary>
        List<WasteInventory>    GetWasteInventory();

        #region External driver/Induction APIs
        /// <summary>
        /// Gets all ExtDriver data.
        /// </summary>
        List<ExtDriver>         GetAllExtDrivers();
        /// <summary>
        /// Gets the ExtDriver for given ID.
        /// </summary>
        ExtDriver     GetExtDriver(int id);
        /// <summary>
        /// Searches the ExtDriver data by the given params.
        /// </summary>
        /// <param name="incInductions">set true, to also get the induction history.</param>
        List<ExtDriver>         FindExtDrivers(ExtDriverSearchParams param, bool incInductions = true);

        /// <summary>
        /// With latestOnly left at its default of true, only the most recent induction per driver
        /// is returned rather than the full history.
        /// </summary>
        List<ExtDriverInduction> GetExtDriverInductions(IEnumerable<int> driverIds, bool latestOnly = true);

        /// <summary>
        /// Associates one driver with a list of truck numbers in a single call.
        /// </summary>
        void                    LinkExtDriverWithTrucks(int driverId, List<string> truckNums);
        #endregion
    }
}
