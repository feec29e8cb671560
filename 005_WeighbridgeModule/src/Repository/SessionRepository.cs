/*
 * Keeps cached reference data, session values, bookings and route summaries in the local SQLite
 * store, and keeps the ticket counter in an encrypted XML file. Most lists are saved through
 * SaveItems, which upserts each item by primary key inside RunInTransactionThreadSafe. Waste
 * types, suburbs, branches and terms codes are emptied first so that the new list replaces the
 * table, while the other Save methods leave rows that are absent from the list. Vendors and route
 * summaries are enriched from stored disposal rates and service codes, so those must be saved
 * first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using WeighbridgeModule.Model;
using GenLib.Utils;
using SQLite;

namespace WeighbridgeModule.Repository
{
    static class SessionRepository
    {
        private static readonly string LogSource = "SessionRepository";

        public static void Clear()
        {
            Logger.Info(LogSource, "Clearing cache...");

            SQLiteDb.RunInTransactionThreadSafe(() =>
            {
                // TableMappings lists the tables this connection has mapped, so only those are
                // emptied; the ticket number file is not touched.
                foreach (var table in SQLiteDb.Conn.TableMappings)
                {
                    Logger.Info(LogSource, $"Deleting all obj in \"{table.TableName}\"...");
                    try
                    {
                        SQLiteDb.Conn.DeleteAll(table);
                    }
                    catch (SQLiteException ex)
                    {
                        Logger.Warn(LogSource, $"  Failed: {ex.Message}");
                    }
                }
            }, "Clear");

            Logger.Info(LogSource, "Cache cleared.");
        }

        /// <summary>
        /// A missing key or a value the type converter cannot parse gives default(T); only
        /// NotSupportedException and wrapped format errors are caught.
        /// </summary>
        public static T GetGenericInfo<T>(string key)
        {
            var item = SQLiteDb.Conn.Find<SessionInfo>(key);
            if (item == null)
                return default(T);

            var str = item.Value;
            // Parsing goes through the converter for T, so the stored text must be in a form that
            // converter reads; with T as int, "12" gives 12 and "abc" gives 0.
            var x = TypeDescriptor.GetConverter(typeof(T));
            try
            {
                return (T)x.ConvertFromString(str);
            }
            catch (NotSupportedException)
            {
                return default(T);
            }
            catch (Exception ex) when (ex.InnerException is FormatException)
            {
                return default(T);
            }
        }

        public static void SetGenericInfo(string key, object value)
        {
            // The value is stored as its ToString text and read back by GetGenericInfo through the
            // type converter, so a type round-trips only if its converter parses its own ToString
            // form; a null value stores a null Value.
            var item = new SessionInfo {
                Key = key,
                Value = (value == null ? null : value.ToString()),
            };

            SQLiteDb.Conn.InsertOrReplace(item);
        }

        private static void SaveItems<T>(List<T> items)
        {
            // Each item is upserted by primary key, and rows not in the list stay in the table
            // unless the caller empties it first.
            SQLiteDb.RunInTransactionThreadSafe(() =>
            {
                foreach (var item in items)
                {
                    SQLiteDb.Conn.InsertOrReplace(item);
                }
            }, "SaveItems");
        }

        private static List<T> GetAllItems<T>() where T : new()
        {
            return SQLiteDb.Conn.Table<T>().ToList();
        }

        public static List<User> GetLoggedInUsers()
        {
            return SQLiteDb.Conn.Table<User>().ToList();
        }

        public static void SaveLoggedInUser(User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            SQLiteDb.Conn.InsertOrReplace(user);
        }

        public static InvoiceSetting GetInvoiceSetting()
        {
            return SQLiteDb.Conn.Table<InvoiceSetting>().FirstOrDefault();
        }

        public static void SaveInvoiceSetting(InvoiceSetting data)
        {
            Logger.Info(LogSource, "Saving invoice setting.");
            SQLiteDb.Conn.InsertOrReplace(data);
        }

        public static List<Branch> GetBranches()
        {
            return SQLiteDb.Conn.Table<Branch>().ToList();
        }

        public static void SaveBranches(List<Branch> data)
        {
            Logger.Info(LogSource, "Saving branches.");
            // The table is emptied before the new rows go in, so the list fully replaces the
            // stored branches; InsertAll gets false for its transaction flag because the call is
            // already wrapped in RunInTransactionThreadSafe.
            SQLiteDb.Conn.Table<Branch>().Delete(x => true);
            SQLiteDb.RunInTransactionThreadSafe(() => SQLiteDb.Conn.InsertAll(data, false));
        }

        public static List<TermsCode> GetTermsCodes()
        {
            return SQLiteDb.Conn.Table<TermsCode>().ToList();
        }

        public static void SaveTermsCodes(List<TermsCode> data)
        {
            Logger.Info(LogSource, "Saving TermsCodes.");
            SQLiteDb.Conn.Table<TermsCode>().Delete(x => true);
            SQLiteDb.RunInTransactionThreadSafe(() => SQLiteDb.Conn.InsertAll(data, false));
        }

        private static string TicketNumberFileName
        {
            get
            {
                return Path.Combine(Program.AppDataPath, "TicketNum.dat");
            }
        }

        public static TicketNumber GetCurrentTicketNumber()
        {
            return XmlFileHelper.LoadFromXmlEncrypted<TicketNumber>(TicketNumberFileName);
        }

        public static TicketNumber GenerateNextTicketNumber()
        {
            var ticketNumber = GetCurrentTicketNumber();
            // The counter is advanced and saved only when a ticket number was loaded and
            // LocalSeqNum is below MaxLocalSeqNum. Otherwise the loaded value, possibly null, is
            // returned unchanged, so at the maximum the same number is handed out again until
            // ResetTicketNumber runs.
            if (ticketNumber != null && ticketNumber.LocalSeqNum < TicketNumber.MaxLocalSeqNum)
            {
                ticketNumber.LocalSeqNum++;
                XmlFileHelper.SaveToXmlEncrypted(TicketNumberFileName, ticketNumber);
            }

            Logger.Info(LogSource, $"Next Ticket Number is: {ticketNumber?.ToString() ?? "N/A"}");

            return ticketNumber;
        }

        public static TicketNumber ResetTicketNumber(int newUniqueSeqNum)
        {
            Logger.Info(LogSource, $"Resetting ticket number using USN: {newUniqueSeqNum}");
            var ticketNumber = GetCurrentTicketNumber();
            if (ticketNumber == null)
            {
                Logger.Info(LogSource, $"Current ticket number not found");
                // With no stored counter, a new TicketNumber is created, so a reset also works
                // when no file exists yet.
                ticketNumber = new TicketNumber();
            }
            ticketNumber.UniqueSeqNum = newUniqueSeqNum;
            // LocalSeqNum restarts at 0, so after a reset with USN 42 the next
            // GenerateNextTicketNumber call gives USN 42 with LocalSeqNum 1.
            ticketNumber.LocalSeqNum = 0;
            XmlFileHelper.SaveToXmlEncrypted(TicketNumberFileName, ticketNumber);

            Logger.Info(LogSource, $"After reset, current ticket number is: {GetCurrentTicketNumber()}");

            return ticketNumber;
        }

        public static void SaveWasteTypes(List<WasteType> items)
        {
            // Deleting first makes the saved list replace every stored waste type.
            SQLiteDb.Conn.DeleteAll<WasteType>();
            SaveItems(items);
        }

        public static List<WasteType> GetWasteTypes()
        {
            return SQLiteDb.Conn.Table<WasteType>().Select(item => item).ToList();
        }

        public static void SaveSuburbs(List<Suburb> items)
        {
            SQLiteDb.Conn.DeleteAll<Suburb>();
            SaveItems(items);
        }

        public static List<Suburb> GetSuburbs()
        {
            return SQLiteDb.Conn.Table<Suburb>().Select(item => item).ToList();
        }

        public static void SaveVendorDisposalRates(List<VendorDisposalRate> items)
        {
            SaveItems(items);
        }

        public static void SaveVendors(List<Vendor> vendors)
        {
            foreach (var item in vendors)
            {
                // Each stored disposal rate for the vendor appends a comma and its waste type, so
                // rates GW and SW turn an empty WasteTypes into ",GW,SW". Rates only count if they
                // were stored beforehand through SaveVendorDisposalRates.
                SQLiteDb.Conn.Table<VendorDisposalRate>().Where(e => e.VendorNumber == item.VendorNumber).ToList().ForEach(e =>
                {
                    item.WasteTypes += "," + e.WasteType;
                });
            }
            SaveItems(vendors);
        }

        public static List<Vendor> GetVendors()
        {
            return GetAllItems<Vendor>();
        }

        public static IList<WasteInventory> GetWasteInventory()
        {
            return GetAllItems<WasteInventory>();
        }

        public static IList<WasteInventory> GetWasteInventory(string wasteType, string subLocationId)
        {
            // Rows are limited to the installation's site, and a null or empty wasteType or
            // subLocationId drops that filter; for example, ("", "V1") returns every waste type
            // held at sub-location V1.
            return SQLiteDb.Conn.Table<WasteInventory>().Where(item => 
                item.SiteId == Program.InstallationSettings.SiteNumber 
                && (wasteType == null || wasteType == "" || item.WasteTypeCode == wasteType) 
                && (subLocationId == null || subLocationId == "" || item.SubLocationVendorId == subLocationId)
            ).ToList();
        }

        public static void SaveWasteInventory(List<WasteInventory> items)
        {
            SaveItems(items);
        }

        public static void SaveServiceCodes(List<ServiceCode> items)
        {
            SaveItems(items);
        }

        public static List<ServiceCode> GetServiceCodes()
        {
            return GetAllItems<ServiceCode>();
        }

        public static void SaveServiceTypes(List<ServiceType> items)
        {
            SaveItems(items);
        }

        public static List<ServiceType> GetServiceTypes()
        {
            return GetAllItems<ServiceType>();
        }

        public static void SaveNoteTypes(List<NoteType> items)
        {
            SaveItems(items);
        }

        public static List<NoteType> GetNoteTypes()
        {
            return GetAllItems<NoteType>();
        }

        public static void SaveContainerTypes(List<ContainerType> items)
        {
            SaveItems(items);
        }

        public static List<ContainerType> GetContainerTypes()
        {
            return GetAllItems<ContainerType>();
        }

        public static List<Booking> GetBookings(string keywords, string truckNum, DateTime startDate, DateTime endDate, int maxCount = 1000)
        {
            // TransDate is compared against DateTime.Ticks values, and BETWEEN includes both ends.
            long startTicks = startDate.Ticks;
            long endTicks = endDate.Ticks;
            var args = new List<object>();

            // "TRUE" makes the clause match every row when no truck number is given, which keeps
            // the SQL shape fixed.
            string truckNumberClause = "TRUE";
            if (!string.IsNullOrEmpty(truckNum))
            {
                truckNumberClause = "TruckNumber=?";
                // The truck argument is added before any keyword arguments because its placeholder
                // comes first in the final SQL, and arguments bind to ? marks by position.
                args.Add(truckNum);
            }

            string keywordsClause = "TRUE"; // search for all if no keywords is given
            if (!string.IsNullOrEmpty(keywords))
            {
                string likeKeywords = "%" + keywords + "%";

                // Firstly, search by booking id
                keywordsClause = "Id LIKE ?";
                // The Id pattern swaps '.' for '|', so "B.7" searches Id for "%B|7%" while the
                // other columns search for "%B.7%".
                args.Add("%" + keywords.Replace(".", "|") + "%");

                // Or keywords contains other fields
                keywordsClause += " OR TruckNumber LIKE ?";
                keywordsClause += " OR CustomerName LIKE ?";
                keywordsClause += " OR CustomerAddress LIKE ?";
                keywordsClause += " OR PurchaseOrderNum LIKE ?";
                keywordsClause += " OR TicketNum LIKE ?";
                keywordsClause += " OR ContainerType LIKE ?";
                keywordsClause += " OR WasteType LIKE ?";
                keywordsClause += " OR RemovedBinIDs LIKE ?";
                // Adds eight copies, one for each OR LIKE placeholder after the Id one; adding or
                // removing a searched column means changing this count to match.
                for (int i = 0; i < 8; i++)
                {
                    args.Add(likeKeywords);
                }
            }

            // Rows with TransStatus 'V' or 'I' are excluded. LIMIT is maxCount + 1, so a result
            // longer than maxCount shows the caller that more rows matched.
            string sql = $"SELECT * FROM Booking WHERE (TransDate BETWEEN {startTicks} AND {endTicks}) AND ({truckNumberClause}) AND ({keywordsClause}) AND (TransStatus NOT IN ('V', 'I')) LIMIT {maxCount + 1}";
            return SQLiteDb.Conn.Query<Booking>(sql, args.ToArray()).ToList();
        }

        public static Booking GetBooking(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            // Ids are stored with '|' in place of '.'
            string sql = "SELECT * FROM Booking WHERE Id=?";
            return SQLiteDb.Conn.Query<Booking>(sql, id.Replace(".", "|")).FirstOrDefault();
        }

        public static void SaveBookings(List<Booking> items)
        {
            SaveItems(items);
        }

        public static int GetBookingsCount()
        {
            return SQLiteDb.Conn.Table<Booking>().Count();
        }

        public static List<RouteSummary> GetRouteSummaries(string truckNumber, DateTime startDate, DateTime endDate)
        {
            return SQLiteDb.Conn.Table<RouteSummary>().Where(item => item.TruckNumber == truckNumber && item.RouteDate >= startDate && item.RouteDate <= endDate).ToList();
        }

        public static void SaveRouteSummaries(List<RouteSummary> items)
        {
            // Update OperationGroup
            foreach (var item in items)
            {
                if (item.OperationGroup == OperationGroup.Unknown && !string.IsNullOrEmpty(item.ServiceCode))
                {
                    // Service codes are reloaded from the store for each summary that needs one.
                    // Summaries that already have a group, or that have no service code, keep
                    // their group, and a code that is not found leaves the group as Unknown.
                    var serviceCode = GetServiceCodes().Find(x => x.Id == item.ServiceCode);
                    if (serviceCode != null)
                    {
                        item.OperationGroup = serviceCode.OperationGroup;
                    }
                }
            }

            SaveItems(items);
        }
    }
}
