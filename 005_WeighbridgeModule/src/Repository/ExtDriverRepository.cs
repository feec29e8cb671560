/*
 * Persists external drivers to the local SQLite database and searches them, filling in each found
 * driver's inductions and last-seen time. UpdateDriverLastSeenTime merges induction dates with
 * ticket generation times so that the newest one wins.
 */
using GenLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using WeighbridgeModule.Model;

namespace WeighbridgeModule.Repository
{
    internal class ExtDriverRepository
    {
        static readonly string LogSource = "ExtDriverRepository";

        /// <summary>
        /// The driver row and its inductions are written in one thread-safe transaction.
        /// </summary>
        public static void SaveExtDriver(ExtDriver item)
        {
            if (item == null) return;

            SQLiteDb.RunInTransactionThreadSafe(() => {
                SQLiteDb.Conn.InsertOrReplace(item);
                SQLiteDb.Conn.InsertAll(item.Inductions, true);
            }, nameof(SaveExtDriver));
        }

        /// <summary>
        /// Writes only the driver rows, not their inductions, unlike SaveExtDriver.
        /// </summary>
        public static void SaveExtDrivers(List<ExtDriver> items)
        {
            if (items == null || items.Count == 0) return;
            SQLiteDb.RunInTransactionThreadSafe(() => {
                foreach (var item in items)
                    SQLiteDb.Conn.InsertOrReplace(item);
            }, nameof(SaveExtDrivers));

            Logger.Info(LogSource, $"{items.Count} ExtDrivers are saved to local db.");
        }

        /// <summary>
        /// Uses only FirstName, matched as a substring against the Id, company, names and mobile
        /// run together, with nulls counted as empty. So "smi" finds a driver named Smith. An empty
        /// term returns an empty list.
        /// </summary>
        public static List<ExtDriver> FindDrivers(ExtDriverSearchParams param)
        {
            var name = param.FirstName;
            if (string.IsNullOrEmpty(name)) return new List<ExtDriver>();
            var cmd = new SQLite.SQLiteCommand(SQLiteDb.Conn)
            {
                CommandText = $"SELECT * FROM {nameof(ExtDriver)} WHERE " +
                    "(Id || IFNULL(Company, '') || IFNULL(FirstName, '') || IFNULL(MidName, '') || IFNULL(LastName, '') || IFNULL(Mobile, '')) LIKE ?"
            };
            cmd.Bind($"%{name}%");
            var items = cmd.ExecuteQuery<ExtDriver>().ToList();
            Logger.Info(LogSource, string.Format("{0} drivers found.", items.Count));
            // Inductions are reloaded from their own table for each found driver, replacing
            // whatever the list held.
            foreach (var item in items)
            {
                item.Inductions.Clear();
                item.Inductions.AddRange(GetDriverInduction(item.Id));
            }
            UpdateDriverLastSeenTime(items);

            return items;
        }

        public static List<ExtDriverInduction> GetDriverInduction(int driverId)
        {
            return SQLiteDb.Conn.Table<ExtDriverInduction>().Where(item => item.DriverId == driverId).ToList();
        }

        public static ExtDriver FindById(int id)
        {
            return SQLiteDb.Conn.Table<ExtDriver>().Where(item => item.Id == id)
                .FirstOrDefault();
        }

        /// <summary>
        /// replace the latest driver induction time with local sale time as the latest driver/truck association
        /// </summary>
        public static void UpdateDriverLastSeenTime(List<ExtDriver> drivers)
        {
            // drivers must not be null. Times use the sortable "s" format, yyyy-MM-ddTHH:mm:ss, so
            // comparing the strings orders them by time.
            if (drivers.Count == 0) return;
            foreach (var d in drivers)
            {
                if (d.LatestInduction != null)
                    d.LastSeenTime = d.LatestInduction.InductionDate.ToString("s");
            }

            // Every stored ticket with a driver id is scanned. A null LastSeenTime compares below
            // any time, so the first matching ticket fills it in.
            foreach (var ticket in SQLiteDb.Conn.Table<Ticket>().Where(item => item.ExtDriverId != 0))
            {
                var driver = drivers.Find(x => x.Id == ticket.ExtDriverId);
                if (driver != null && ticket.GenerationTime != null)
                {
                    string time = ((DateTime)ticket.GenerationTime).ToString("s");
                    if (string.Compare(driver.LastSeenTime, time) < 0)
                        driver.LastSeenTime = time;
                }
            }
        }
    }
}
