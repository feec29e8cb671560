/*
 * Stores weighbridge tickets in the local SQLite database through SQLiteDb.Conn, along with each
 * ticket's SyncInfo row, trailer weights, photos and log items. Reads load the ticket row, then
 * attach its SyncInfo with LoadSyncInfo and rebuild the trailer chain with LoadTrailerTickets;
 * detail loads also attach sub tickets, photos, logs and customer fields. Every path that writes a
 * ticket row calls SaveSyncInfo first, because that call sets the SyncInfoId and SyncStatus
 * columns the row carries. Downloaded tickets are merged per ticket, choosing either the local or
 * the server copy, and master totals are then summed from the downloaded sub tickets. Batch writes
 * run inside SQLiteDb.RunInTransactionThreadSafe.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GenLib.Periphery.Scale;
using GenLib.Utils;
using SQLite;
using WeighbridgeModule.Model;

namespace WeighbridgeModule.Repository {
    internal static class TicketRepository {
        /// <summary>
        /// Source tag passed to every Logger call in this class.
        /// </summary>
        private static readonly string LogSource = "TicketRepository";

        /// <summary>
        /// Reads every ticket row with no site filter; Max skips rows with no timestamp and gives
        /// null when no row has one.
        /// </summary>
        public static DateTime? GetMostRecentUpdatedTime() {
            return SQLiteDb.Conn.Table<Ticket>().Max(e => e.UpdateTimeStamp);
        }

        /// <summary>
        /// Filters on the SyncStatus column of the ticket row only; LoadSyncInfo is not called, so
        /// Sync and trailer tickets are not attached by this method.
        /// </summary>
        public static IEnumerable<Ticket> GetTicketsWithError() {
            return SQLiteDb.Conn.Table<Ticket>().Where(e => e.SyncStatus == SyncStatus.ErrorOccured);
        }

        /// <summary>
        /// GetModifiedTickets skips any ticket whose Sync is InProgress, so a flag left set would
        /// keep that ticket out of uploads until it is cleared here.
        /// </summary>
        public static void ResetUploadingTickets() {
            Logger.Info(LogSource, "Reseting the \"Uploading\" tickets status.");
            var allSyncInfo = SQLiteDb.Conn.Table<SyncInfo>().AsEnumerable();
            var save = new List<SyncInfo>();

            foreach (var info in allSyncInfo) {
                if (info.InProgress) {
                    info.EndSync();
                    save.Add(info);
                    Logger.Info(LogSource, string.Format(
                        "Sync #{0}: \"Uploading\" status has been reset.", info.Id));
                }
            }

            // The false argument stops UpdateAll from opening its own transaction, since this
            // already runs inside RunInTransactionThreadSafe; an empty list writes nothing.
            SQLiteDb.RunInTransactionThreadSafe(() => SQLiteDb.Conn.UpdateAll(save, false));
        }

        /// <summary>
        /// Must run before the ticket row is inserted or updated, because it copies the SyncInfo id
        /// and status onto the ticket; Sync.Id.Value throws InvalidOperationException if Id is
        /// still null after InsertOrReplace.
        /// </summary>
        private static void SaveSyncInfo(Ticket ticket) {
            SQLiteDb.Conn.InsertOrReplace(ticket.Sync);
            ticket.SyncInfoId = ticket.Sync.Id.Value;
            ticket.SyncStatus = ticket.Sync.Status;

            Logger.Info(LogSource, string.Format(
                "Ticket \"{0}\" SyncInfo saved: {1}", ticket.TicketNumber, ticket.Sync));
        }

        /// <summary>
        /// A ticket with no matching SyncInfo row gets a new empty SyncInfo, so callers can read
        /// ticket.Sync without a null check; the SyncStatus column value read from the row is
        /// replaced by the status of the loaded SyncInfo.
        /// </summary>
        private static void LoadSyncInfo(Ticket ticket) {
            int id = ticket.SyncInfoId;

            SyncInfo sync = SQLiteDb.Conn.Table<SyncInfo>().Where(item => item.Id == id)
                .FirstOrDefault();
            if (sync == null) {
                sync = new SyncInfo();
            }
            ticket.Sync = sync;
            ticket.SyncStatus = sync.Status;
        }

        /// <summary>
        /// Gets master tickets that are created or modified but have not been uploaded yet.
        /// </summary>
        public static List<Ticket> GetModifiedTickets() {
            // Master tickets are those whose MasterTicketNumber is null, empty or "0"; this first
            // pass tests the SyncStatus column, and the second pass below tests the loaded
            // SyncInfo, which can differ from it.
            List<Ticket> query = SQLiteDb.Conn.Table<Ticket>()
                .Where(item => (item.MasterTicketNumber == null || item.MasterTicketNumber == "" || item.MasterTicketNumber == "0")
                    && (item.SyncStatus == SyncStatus.LocalModified || item.SyncStatus == SyncStatus.ErrorOccured))
                .ToList();
            foreach (Ticket item in query) {
                LoadSyncInfo(item);
                LoadTrailerTickets(item);
            }

            // The query is lazy, so it is evaluated once by the foreach and again by ToList; both
            // runs read the same Sync objects, so they select the same tickets and the SubTickets
            // set in between stay on them.
            var wasteToUpload = query.Where(item =>
                (item.Sync.Status == SyncStatus.LocalModified ||
                item.Sync.Status == SyncStatus.ErrorOccured) && !item.Sync.DoNotRetry
                    && !(item.Sync.IsNewlyCreated && item.Status == TicketStatus.Void) // never been to server, so no need to do anything
                    && !item.Sync.InProgress
                );

            // update sub tickets too
            foreach (var item in wasteToUpload) {
                // DoNotRetry is applied to the master but not to its sub tickets; GetSubTickets
                // also loads each sub ticket's photos.
                var subTickets = GetSubTickets(item.TicketNumber).Where(sub =>
                    ((sub.Sync.Status == SyncStatus.LocalModified) ||
                    (sub.Sync.Status == SyncStatus.ErrorOccured)) &&
                        !(sub.Sync.IsNewlyCreated && sub.Status == TicketStatus.Void) // never been to server, so no need to do anything
                        && !sub.Sync.InProgress
                    );
                // Replaces, rather than extends, any sub tickets already attached to the master.
                item.SubTickets.Clear();
                item.SubTickets.AddRange(subTickets); // but exclude those that cannot be uploaded
            }

            return wasteToUpload.ToList();
        }

        /// <summary>
        /// SaveSyncInfo runs first so the inserted row carries the new SyncInfoId, and
        /// SaveTicketTrailerWeights flattens the trailer chain into the weight columns before the
        /// row is written.
        /// </summary>
        public static void AddTicket(Ticket ticket) {
            SaveSyncInfo(ticket);
            SaveTicketTrailerWeights(ticket);
            SaveTicketPhotos(ticket);
            SaveTicketLogs(ticket);
            SQLiteDb.Conn.Insert(ticket);

            Logger.Info(LogSource, string.Format("Ticket added: {0}", ticket));
        }

        /// <summary>
        /// Returns null when no row matches; attaches SyncInfo and trailer tickets only, while sub
        /// tickets, photos and logs are added by LoadTicketDetail.
        /// </summary>
        public static Ticket GetTicketWithSyncStatus(string ticketNum) {
            Logger.Info(LogSource, string.Format("Getting ticket with sync \"{0}\"", ticketNum));
            Ticket ticket = SQLiteDb.Conn.Table<Ticket>()
                .Where(item => item.TicketNumber == ticketNum)
                .FirstOrDefault();
            if (ticket == null) {
                Logger.Warn(LogSource, string.Format("Failed to load ticket \"{0}\".", ticketNum));
            } else {
                LoadSyncInfo(ticket);
                LoadTrailerTickets(ticket);
            }
            return ticket;
        }

        /// <summary>
        /// Finds rows whose MasterTicketNumber equals the given number and loads sync, trailers and
        /// photos for each, but not logs.
        /// </summary>
        public static List<Ticket> GetSubTickets(string masterTicketNum) {
            // find sub-tickets
            var subTickets = SQLiteDb.Conn.Table<Ticket>().Where(item => item.MasterTicketNumber == masterTicketNum).ToList();
            if (subTickets.Count > 0) {
                Logger.Info(LogSource, string.Format(
                        "Found {0} sub-tickets for \"{1}\"", subTickets.Count, masterTicketNum));
            }
            foreach (Ticket subTicket in subTickets) {
                LoadSyncInfo(subTicket);
                LoadTrailerTickets(subTicket);
                subTicket.Photos = PhotoRepository.GetByTicketNumber(subTicket.TicketNumber);
            }

            return subTickets;
        }

        /// <summary>
        /// Copies the trailer chain into the four numbered column pairs, in the ticket's billing
        /// unit. Example: truck -&gt; A (enabled, gross 20) -&gt; B (disabled) writes A's converted
        /// weights to Trailer1 and 0 to Trailer2, leaves Trailer3 and Trailer4 as they were, and
        /// would never store a fifth trailer.
        /// </summary>
        private static void SaveTicketTrailerWeights(Ticket ticket) {
            var billingUnit = ticket.GetBillingUnitForWeight();

            // for Disabled trucks, we don't need to save any weight-in & out records
            if (!ticket.Enabled) {
                // For a truck whose weight is disabled, weight in and out are discarded before
                // saving, while the trailer weights below are still copied.
                Logger.Info(LogSource, string.Format("Discarding weight in & out because truck's weight is disabled."));

                ticket.DiscardWeightIn();
                ticket.DiscardWeightOut();
            }

            // save trailer weights
            Ticket trailerTicket = ticket.TrailerTicket;
            if (trailerTicket != null) {
                // A disabled trailer stores 0 for both gross and tare instead of its weighed
                // values.
                ticket.WeightGrossTrailer1 = trailerTicket.Enabled ? trailerTicket.WeightGross.ConvertTo(billingUnit).Amount : 0;
                ticket.WeightTareTrailer1 = trailerTicket.Enabled ? trailerTicket.WeightTare.ConvertTo(billingUnit).Amount : 0;
                trailerTicket = trailerTicket.TrailerTicket;
            }

            if (trailerTicket != null) {
                ticket.WeightGrossTrailer2 = trailerTicket.Enabled ? trailerTicket.WeightGross.ConvertTo(billingUnit).Amount : 0;
                ticket.WeightTareTrailer2 = trailerTicket.Enabled ? trailerTicket.WeightTare.ConvertTo(billingUnit).Amount : 0;
                trailerTicket = trailerTicket.TrailerTicket;
            }

            if (trailerTicket != null) {
                ticket.WeightGrossTrailer3 = trailerTicket.Enabled ? trailerTicket.WeightGross.ConvertTo(billingUnit).Amount : 0;
                ticket.WeightTareTrailer3 = trailerTicket.Enabled ? trailerTicket.WeightTare.ConvertTo(billingUnit).Amount : 0;
                trailerTicket = trailerTicket.TrailerTicket;
            }

            if (trailerTicket != null) {
                ticket.WeightGrossTrailer4 = trailerTicket.Enabled ? trailerTicket.WeightGross.ConvertTo(billingUnit).Amount : 0;
                ticket.WeightTareTrailer4 = trailerTicket.Enabled ? trailerTicket.WeightTare.ConvertTo(billingUnit).Amount : 0;
                trailerTicket = trailerTicket.TrailerTicket;
            }
        }

        /// <summary>
        /// The created trailer tickets are tied together via their 'TrailerTicket' property.
        /// </summary>
        public static void LoadTrailerTickets(Ticket truckTicket) {
            // Rebuilds the chain from the four stored column pairs, each CreateTrailerTicket call
            // returning the ticket that the next call is made on; SaveTicketTrailerWeights
            // performs the reverse step.
            var billingUnit = truckTicket.GetBillingUnitForWeight();

            // Resets the truck to position 0 before the chain is rebuilt from it.
            truckTicket.TrailerIndex = 0;
            truckTicket
                .CreateTrailerTicket(truckTicket.WeightGrossTrailer1, truckTicket.WeightTareTrailer1, billingUnit)
                .CreateTrailerTicket(truckTicket.WeightGrossTrailer2, truckTicket.WeightTareTrailer2, billingUnit)
                .CreateTrailerTicket(truckTicket.WeightGrossTrailer3, truckTicket.WeightTareTrailer3, billingUnit)
                .CreateTrailerTicket(truckTicket.WeightGrossTrailer4, truckTicket.WeightTareTrailer4, billingUnit);
        }

        /// <summary>
        /// Returns null when the ticket is missing; otherwise adds sub tickets, photos, logs and
        /// current customer fields to what GetTicketWithSyncStatus loads.
        /// </summary>
        public static Ticket LoadTicketDetail(string num) {
            Logger.Info(LogSource, string.Format("Getting ticket details \"{0}\"", num));

            Ticket result = GetTicketWithSyncStatus(num);
            if (result == null) {
                Logger.Warn(LogSource, string.Format("Failed to load the details of ticket with id \"{0}\".", num));
                return result;
            }

            result.SubTickets.Clear();
            result.SubTickets.AddRange(GetSubTickets(result.TicketNumber));
            result.Photos = PhotoRepository.GetByTicketNumber(result.TicketNumber);

            var logEntries = SQLiteDb.Conn.Table<LogItem>().Where(item => item.TicketNumber == result.TicketNumber);
            result.Logs = logEntries.ToList();

            // Refresh transient properties
            if (result.CustomerNumber > 0) {
                // With FilterCustomersBySiteBranch on, only customers marked MyBranch can match;
                // with it off, any customer with the number matches. When none matches, the
                // customer fields stored on the ticket are kept.
                Customer customer = SQLiteDb.Conn.Table<Customer>()
                    .Where(item => item.CustomerNumber == result.CustomerNumber
                        && (item.MyBranch
                            || !Program.Settings.FilterCustomersBySiteBranch))
                    .FirstOrDefault();

                if (customer != null) {
                    result.CustomerClass = customer.Class;
                    result.CustomerName = customer.Name;
                    result.CustomerAddress = customer.GetFormatedAddress();
                } // else no customer data found. It should have been deleted.
            }

            Logger.Debug(LogSource, "Loaded ticket detail: id={0}, photo={1}, logs={2}. {3}",
                result.TicketNumber, result.Photos.Count, result.Logs.Count, result);

            return result;
        }

        /// <summary>
        /// Returns master tickets of this site whose timestamp is missing or later than
        /// LastUpdatedTime and whose status is included, plus any in error, narrowed by truck
        /// number or plate.
        /// </summary>
        public static List<Ticket> GetTickets(TicketSearchFilter filter) {
            var sw = new Stopwatch();
            sw.Start();

            List<Ticket> tickets = new List<Ticket>();
            string siteNum = Program.InstallationSettings.SiteNumber;

            var query = SQLiteDb.Conn.Table<Ticket>()
                .Where(item => item.SiteNumber == siteNum
                    && (item.UpdateTimeStamp == null || item.UpdateTimeStamp > filter.LastUpdatedTime)
                    && (item.MasterTicketNumber == null || item.MasterTicketNumber == "" || item.MasterTicketNumber == "0")
                    && (filter.IncludingStatus.Contains(item.Status) || item.SyncStatus == SyncStatus.ErrorOccured));
            // Upper-cased so the Contains branch can compare case-insensitively against
            // upper-cased columns.
            string truckNum = string.IsNullOrEmpty(filter.TruckNumber)
                ? string.Empty
                : filter.TruckNumber.ToUpper();
            // ExactMatch is applied even when TruckNumber is empty; truckNum is then "", so only
            // rows with an empty truck number or plate match.
            if (filter.ExactMatch) {
                query = query.Where(item => item.TruckNumber.Equals(truckNum, StringComparison.OrdinalIgnoreCase)
                    || item.TruckPlateNumber.Equals(truckNum, StringComparison.OrdinalIgnoreCase));
            } else if (!string.IsNullOrEmpty(filter.TruckNumber)) {
                // Reached only for non-exact searches with text; an empty filter in non-exact mode
                // adds no truck condition.
                query = query.Where(item => item.TruckNumber.ToUpper().Contains(truckNum)
                    || item.TruckPlateNumber.ToUpper().Contains(truckNum));
            }

            tickets = query.ToList();

            // Time for the query alone; the stopwatch is restarted so the next log line shows only
            // the per-ticket loading cost.
            Logger.Debug(LogSource, string.Format("query.ToList(): {0} items, took {1} ms", tickets.Count, sw.ElapsedMilliseconds));
            sw.Restart();

            foreach (Ticket item in tickets) {
                LoadSyncInfo(item);
                LoadTrailerTickets(item);
            }

            Logger.Debug(LogSource, string.Format("LoadSyncInfo(): took {0} ms", sw.ElapsedMilliseconds));
            return tickets;
        }

        /// <summary>
        /// All tickets are saved in one transaction, so a failure part way leaves none of the batch
        /// committed.
        /// </summary>
        public static void SaveTickets(IList<Ticket> tickets) {
            SQLiteDb.RunInTransactionThreadSafe(() => {
                foreach (var item in tickets) {
                    SaveTicket(item);
                }
            }, "SaveTickets");
        }

        /// <summary>
        /// Writes photos, logs and trailer columns, then updates or inserts the row; if the stored
        /// row has a higher RowVersion, the incoming ticket is merged with it first. Example:
        /// incoming RowVersion 3 against stored 5 merges, then updates; 5 against 5 overwrites
        /// directly.
        /// </summary>
        public static void SaveTicket(Ticket ticket) {
            var sw = new Stopwatch();
            sw.Start();
            Logger.Info(LogSource, string.Format("Saving ticket \"{0}\" (RowVersion={1})...",
                ticket.TicketNumber, ticket.RowVersion));

            // Set before the row is written, so both the update and the insert paths store the new
            // display time.
            ticket.UpdateTimeForDisplayUtc = DateTime.UtcNow;

            // Save sub tables
            SaveTicketTrailerWeights(ticket);
            SaveTicketPhotos(ticket);
            SaveTicketLogs(ticket);

            // Used only to check for an existing row and read its RowVersion and Sync; the
            // incoming ticket object itself is not reloaded.
            Ticket existing = GetTicketWithSyncStatus(ticket.TicketNumber);
            if (existing != null) {
                Logger.Info(LogSource, string.Format("Existing: {0}", existing));
                if (ticket.RowVersion < existing.RowVersion) {
                    Logger.Warn(LogSource, string.Format(
                        "Conflict! Existing RowVersion={0} > To be Saved RowVersion={1}",
                        existing.RowVersion, ticket.RowVersion));
                    Logger.Info(LogSource, string.Format(
                        "     Existing: {0}", existing));
                    Logger.Info(LogSource, string.Format(
                        "  To be saved: {0}", ticket));
                    // take all modified data from the existing one
                    ticket.Merge(existing);
                    // Sync is merged separately because the ticket merge does not cover it, and
                    // SaveSyncInfo below then writes the merged result.
                    ticket.Sync.Merge(existing.Sync);
                    Logger.Info(LogSource, string.Format(
                        "  After merge: {0}", ticket));
                }

                SaveSyncInfo(ticket);
                SQLiteDb.Conn.Update(ticket);
            } else {
                SaveSyncInfo(ticket);
                SQLiteDb.Conn.Insert(ticket);
            }

            Logger.Debug(LogSource, string.Format("Ticket \"{0}\" saved, took {1} ms.\n",
                ticket.TicketNumber, sw.ElapsedMilliseconds));
        }

        /// <summary>
        /// Records the result of an upload; trailer weights are not written on this path.
        /// </summary>
        public static void SaveUploadedTicket(IEnumerable<Ticket> tickets) {
            if (tickets == null) {
                throw new ArgumentNullException("tickets");
            }

            SQLiteDb.RunInTransactionThreadSafe(() => {
                foreach (Ticket ticket in tickets) {
                    Logger.Info(LogSource, string.Format("Saving uploaded ticket \"{0}\"...",
                        ticket.TicketNumber));

                    SaveTicketPhotos(ticket);
                    SaveTicketLogs(ticket);

                    Ticket existing = GetTicketWithSyncStatus(ticket.TicketNumber);
                    if (existing != null) {
                        Logger.Info(LogSource, string.Format("Uploaded ticket has an existing record: {0}", existing));

                        // Only the confirmation time and sync link are taken from the uploaded copy;
                        // the rest of the stored ticket row is left as it is.
                        existing.CompletedStatusConfirmedTimeUTC = ticket.CompletedStatusConfirmedTimeUTC;

                        // Compares the stored copy's local modification time with the uploaded
                        // copy's; a later stored time means the ticket was edited after the
                        // uploaded copy was taken. Example: stored 10:05 against uploaded 10:00
                        // keeps the stored sync, and if either time is missing the uploaded sync
                        // wins.
                        var time = existing.Sync.LocalModifiedTimeUTC;
                        var serverTime = ticket.Sync.LocalModifiedTimeUTC;
                        if (time.HasValue && serverTime.HasValue && time > serverTime) {
                            Logger.Info(LogSource, string.Format(
                                "Existing ticket's sync status is kept: \"{0}.", existing.Sync));
                        } else {
                            // update if no newer modified version saved
                            Logger.Info(LogSource, string.Format(
                                "Existing ticket's sync status is overwritten: \"{0}\" -> \"{1}\".",
                                existing.Sync, ticket.Sync));
                            // Writes the uploaded copy's SyncInfo but not its ticket row; the new
                            // SyncInfoId and SyncStatus are copied onto the stored row.
                            SaveSyncInfo(ticket);
                            existing.SyncInfoId = ticket.SyncInfoId;
                            existing.SyncStatus = ticket.SyncStatus;
                        }
                        // The stored row is always updated, at least for the confirmation time.
                        SQLiteDb.Conn.Update(existing);
                    } else {
                        Logger.Info(LogSource, string.Format(
                            "Uploaded ticket \"{0}\" is new.", ticket.TicketNumber));
                        SaveSyncInfo(ticket);
                        // InsertOrReplace rather than Insert, so a row that appeared in the
                        // meantime is replaced instead of failing the transaction.
                        SQLiteDb.Conn.InsertOrReplace(ticket);
                    }
                }
            }, "SaveUploadedTicket");
        }

        /// <summary>
        /// Skips the RowVersion and modification-time checks, so each row overwrites whatever is
        /// stored under the same key.
        /// </summary>
        public static void SaveTicketsWithoutChecking(IEnumerable<Ticket> tickets) {
            if (tickets == null) {
                throw new ArgumentNullException("tickets");
            }

            SQLiteDb.RunInTransactionThreadSafe(() => {
                foreach (Ticket ticket in tickets) {
                    Logger.Info(LogSource, string.Format(
                        "Saving ticket \"{0}\" without checking.", ticket.TicketNumber));
                    SaveSyncInfo(ticket);
                    SaveTicketTrailerWeights(ticket);
                    SaveTicketPhotos(ticket);
                    SaveTicketLogs(ticket);
                    SQLiteDb.Conn.InsertOrReplace(ticket);
                    GetTicketWithSyncStatus(ticket.TicketNumber);
                    Logger.Debug(LogSource, string.Format("After saving without checking: {0}", ticket));
                }
            }, "SaveTicketsWithoutChecking");
        }

        /// <summary>
        /// A photo whose last sync error is marked critical has that error reset before
        /// PhotoRepository.Save writes it.
        /// </summary>
        private static void SaveTicketPhotos(Ticket ticket) {
            Logger.Debug(LogSource, string.Format("Saving ticket photos ({0})", ticket.Photos.Count));
            foreach (Photo pic in ticket.Photos) {
                if (pic.Sync.LastErrorIsCritical) {
                    pic.Sync.ResetLastError();
                }
                PhotoRepository.Save(pic);
            }
        }

        /// <summary>
        /// InsertOrReplace lets the same log items be written again on every save instead of
        /// failing on keys that already exist.
        /// </summary>
        private static void SaveTicketLogs(Ticket ticket) {
            Logger.Debug(LogSource, string.Format("Saving ticket logs ({0})", ticket.Logs.Count));
            SQLiteDb.RunInTransactionThreadSafe(() => {
                foreach (LogItem log in ticket.Logs) {
                    SQLiteDb.Conn.InsertOrReplace(log);
                }
            }, "SaveTicketLogs");
        }

        /// <summary>
        /// The downloaded data will be overridden by the local data if
        /// the sync status of local data is 'LocalModified'.
        /// </summary>
        /// <returns>The values that are actually saved</returns>
        public static List<Ticket> SaveAndMergeDownloadedTickets(List<Ticket> downloaded) {
            // Per ticket: a local error without a server id takes the server ids and is kept; an
            // error marked DoNotRetry is skipped and left out of the result; any other error is
            // reset and kept; LocalModified is kept unchanged and not written; otherwise the
            // server copy replaces the local row; tickets not stored locally are inserted.
            var sw = new Stopwatch();
            sw.Start();

            if (downloaded == null) {
                throw new ArgumentNullException("downloaded");
            }

            // Maps a master ticket number to its downloaded sub tickets; only tickets that reach
            // the server-copy path are indexed, so kept local copies add nothing to master totals.
            var ticketNumberIndex = new Dictionary<string, List<Ticket>>();

            var result = new List<Ticket>();
            var toInsert = new List<Ticket>();// downloaded - local
            var toUpdate = new List<Ticket>();// downloaded intersect local

            foreach (Ticket serverTicket in downloaded) {
                // Each downloaded ticket is stamped with the current time before any of the merge
                // cases is chosen.
                serverTicket.Sync.DownloadTimeUTC = DateTime.UtcNow;

                // Sometimes downloaded data may not have sub location id.
                if (string.IsNullOrEmpty(serverTicket.SubLocationId)) {
                    // A missing sub location falls back to this installation's site number.
                    serverTicket.SubLocationId = Program.InstallationSettings.SiteNumber;
                }

                Ticket localTicket = GetTicketWithSyncStatus(serverTicket.TicketNumber);
                if (localTicket != null) {
                    if (localTicket.Sync.Status == SyncStatus.ErrorOccured) {
                        if (string.IsNullOrEmpty(localTicket.IdFromServer)) {
                            // fix the error
                            localTicket.IdFromServer = serverTicket.IdFromServer;
                            localTicket.RouteSumId = serverTicket.RouteSumId;
                            localTicket.BookingNum = serverTicket.BookingNum;
                            localTicket.Sync.DownloadTimeUTC = serverTicket.Sync.DownloadTimeUTC;
                            localTicket.Sync.ResetLastError();
                            localTicket.AppendLog(LogType.Info, string.Format(
                                "Got ID from server: \"{0}\"", serverTicket.IdFromServer));
                            toUpdate.Add(localTicket);
                            CrashReporter.TrackEvent("Fixed critical error");

                            // The local copy, not the server copy, goes into the result and is
                            // written in the transaction below.
                            result.Add(localTicket);
                            continue;

                        } else if (localTicket.Sync.DoNotRetry) {
                            // some critical error, cannot be fixed simply by uploading again
                            continue; 
                        }
                        // else proceed to update current ticket
                        localTicket.Sync.DownloadTimeUTC = serverTicket.Sync.DownloadTimeUTC;
                        // The local copy keeps its own data; only its download time and error
                        // state change before it is written back.
                        localTicket.Sync.ResetLastError();
                        toUpdate.Add(localTicket);

                        result.Add(localTicket);
                        continue;

                    } else if (localTicket.Sync.Status == SyncStatus.LocalModified) {
                        // do not override
                        Logger.Warn(LogSource, string.Format(
                            "Ticket #{0} has been modified locally. Ignoring the downloaded data.",
                            serverTicket.IdFromServer));
                        CrashReporter.TrackEvent("Discarded downloaded data due to local modified");

                        // Reported in the result but not added to toUpdate, so the stored row and
                        // its pending changes stay as they are.
                        result.Add(localTicket);
                        continue;
                    }

                    // else 'UploadedOnly' or 'InSync', we can safely update the ticket
                    serverTicket.Sync = localTicket.Sync;
                    serverTicket.Sync.DownloadTimeUTC = DateTime.UtcNow;

                    // NOTE PG-869 Mobile device customer name Is sometimes missing
                    if (serverTicket.CustomerNumber == localTicket.CustomerNumber) {
                        serverTicket.CustomerName = localTicket.CustomerName;
                        serverTicket.CustomerAddress = localTicket.CustomerAddress;
                    }

                    // NOTE PG-871 Weighbridge plate number
                    if (serverTicket.TruckNumber.Equals(localTicket.TruckNumber, StringComparison.OrdinalIgnoreCase)
                        && !string.IsNullOrEmpty(localTicket.TruckPlateNumber)) {
                        serverTicket.TruckPlateNumber = localTicket.TruckPlateNumber;
                    }

                    toUpdate.Add(serverTicket);
                } else {
                    // just insert
                    toInsert.Add(serverTicket);
                }
                result.Add(serverTicket);

                if (serverTicket.IsSubTicket) {
                    List<Ticket> subTickets;
                    if (!ticketNumberIndex.TryGetValue(serverTicket.MasterTicketNumber, out subTickets)) {
                        subTickets = new List<Ticket>();
                        ticketNumberIndex.Add(serverTicket.MasterTicketNumber, subTickets);
                    }
                    subTickets.Add(serverTicket);
                }
            }

            // Inserts and updates share one transaction; SaveSyncInfo runs before each row write.
            // Only updated tickets have their logs saved here, and no photos or trailer weights
            // are written.
            SQLiteDb.RunInTransactionThreadSafe(() => {
                foreach (Ticket item in toInsert) {
                    SaveSyncInfo(item);
                    SQLiteDb.Conn.Insert(item);
                }

                foreach (Ticket item in toUpdate) {
                    SaveSyncInfo(item);
                    SaveTicketLogs(item);
                    SQLiteDb.Conn.Update(item);
                }
            }, "SaveAndMergeDownloadedTickets");

            Logger.Info(LogSource, string.Format("Save {0} downloaded tickets to db took {1} ms",
                result.Count, sw.ElapsedMilliseconds));
            sw.Restart();

            var modified = new List<Ticket>();
            foreach (var item in ticketNumberIndex) {
                // The master is looked up among the saved tickets; one skipped above, or absent
                // from this download, is reported and left without new totals.
                Ticket masterTicket = result.Find(x => x.TicketNumber == item.Key);
                if (masterTicket == null) {
                    Logger.Warn(LogSource, string.Format(
                        "Failed to update master ticket's ({0}) grand total charge: not found in download list.",
                        item.Key));
                    continue;
                }

                Logger.Info(LogSource, string.Format("Updating master ticket's grand total charge: {0}",
                    masterTicket.TicketNumber));

                // Totals are rebuilt from zero using only sub tickets in this download, so earlier
                // downloaded sub tickets not sent again are not counted.
                masterTicket.SubTicketsTax = 0;
                masterTicket.SubTicketsTotalChargeExcTax = 0;
                foreach (Ticket item2 in item.Value) {
                    masterTicket.SubTicketsTax += item2.Tax;
                    masterTicket.SubTicketsTotalChargeExcTax += item2.TotalChargeExcTax;

                    Logger.Info(
                        LogSource,
                        string.Format(
                            "      Sub ticket {0}: TotalChargeExcTax={1:c}, Tax={2:c}",
                            item2.TicketNumber,
                            item2.TotalChargeExcTax,
                            item2.Tax));
                }

                // Rounded to 4 decimals after summing. Example: taxes 1.5 and 2.25 give
                // SubTicketsTax 3.75.
                masterTicket.SubTicketsTax = BillingInfo.RoundMoney(
                    masterTicket.SubTicketsTax, 4);
                masterTicket.SubTicketsTotalChargeExcTax = BillingInfo.RoundMoney(
                    masterTicket.SubTicketsTotalChargeExcTax, 4);

                modified.Add(masterTicket);
                Logger.Info(
                    LogSource,
                    string.Format(
                        "      Master ticket {0}: SubTicketsTotalChargeExcTax={1:c}, SubTicketsTax={2:c}",
                        masterTicket.TicketNumber,
                        masterTicket.SubTicketsTotalChargeExcTax,
                        masterTicket.SubTicketsTax));
            }

            SQLiteDb.RunInTransactionThreadSafe(() => {
                // Writes the master objects that were actually saved; a master that was kept locally
                // above is written as the local copy plus new totals.
                SQLiteDb.Conn.UpdateAll(modified, true);
            }, "SaveAndMergeDownloadedTickets");

            Logger.Info(LogSource, string.Format("Save {0} master tickets to db took {1} ms",
                modified.Count, sw.ElapsedMilliseconds));
            sw.Reset();

            return result;
        }

        /// <summary>
        /// Rows with a null UpdateTimeStamp do not satisfy the SQL comparison and are kept; each
        /// removed ticket's SyncInfo row is deleted by id before the ticket, while photos and log
        /// items are not touched here.
        /// </summary>
        public static void RemoveOldTickets(DateTime updatedBefore) {
            Logger.Info(LogSource, string.Format(
                "Removing old tickets from local db that's updated before: {0:s}", updatedBefore));

            try {
                int total = 0;
                // The query is lazy and is read inside the transaction, so the rows counted and
                // deleted are the ones present when the transaction runs.
                var items = SQLiteDb.Conn.Table<Ticket>().Where(
                    item => item.UpdateTimeStamp < updatedBefore);
                SQLiteDb.RunInTransactionThreadSafe(() => {
                    foreach (var item in items) {
                        total++;
                        Logger.Debug(LogSource, string.Format(
                            "Removing ticket #{0} from local db, updated time: {1:s}",
                            item.IdFromServer, item.UpdateTimeStamp));
                        SQLiteDb.Conn.Delete<SyncInfo>(item.SyncInfoId);
                        SQLiteDb.Conn.Delete(item);
                    }
                    Logger.Info(LogSource, string.Format("{0} old tickets have been removed from local db.", total));
                }, "RemoveOldTickets");

            } catch (SQLiteException e) {
                // Callers get the innermost exception of the SQLite failure instead of the
                // SQLiteException itself.
                throw Shared.FindInnerMostException(e);
            }
        }
    }
}
