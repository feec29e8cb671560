/*
 * Tests the downloads a logged-in session runs into the local SQLite store, each against a
 * TestSite whose server data sits in JSON files that the constructor's callback, and later
 * TestSite.EditJson on ServerFolder, can change. Each test logs in, waits on the named download
 * items, and reads the stored rows back through SQLiteDb.Conn. Together they cover paging,
 * change-only booking downloads, branch filtering, failure before and after data is cached,
 * cancellation at log-off and clearing the cache.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WeighbridgeModule.Model;
using WeighbridgeModule.Repository;
using Xunit;

namespace WeighbridgeModule.Tests
{
    /// <summary>
    /// The reference datasets a started session downloads into the local store (Session.Start → DatasetDownloadManager).
    /// </summary>
    public class DownloadTests
    {
        /// <summary>
        /// Row count of the local table for T; sqlite-net's Table&lt;T&gt; needs a parameterless
        /// constructor, hence the constraint.
        /// </summary>
        private static int Count<T>() where T : new() => SQLiteDb.Conn.Table<T>().Count();

        [Fact]
        public async Task EachDatasetFillsTheLocalStorePageByPage()
        {
            // Pages of two rows, so bookings, trucks, trailers and customers take several pages each.
            using (var site = new TestSite(folder => TestSite.EditJson(folder, "server.json", j => j["maxPageSize"] = 2)))
            {
                Session session = await site.LoginAndDownloadAsync();

                // Every download item must end as Completed, and with that the critical ones
                // report ready.
                Assert.All(session.DownloadManager.Items, t => Assert.Equal(DownloadStatus.Completed, t.Status));
                Assert.True(session.DownloadManager.AllCriticalAreReady);
                // The table holds four container types but the session's list only three; the
                // fourth, WHEELIE, is stored and flagged not valid.
                Assert.Equal(4, Count<ContainerType>());
                Assert.Equal(new[] { "HOOK", "SKIP", "TRUCK" }, session.ContainerTypes.Select(c => c.Code).OrderBy(c => c));
                Assert.False(SQLiteDb.Conn.Find<ContainerType>("WHEELIE").IsValid);
                Assert.Equal(4, Count<WasteType>());
                Assert.Equal(7, Count<Vendor>());
                // Sub-locations are compared in order, not sorted, with the site's own name first.
                Assert.Equal(new[] { "Northside Landfill", "Cell A", "Green waste pad" }, session.SubLocations.Select(v => v.Name));
                Assert.Equal(",MSW,ASB", SQLiteDb.Conn.Find<Vendor>("400.001").WasteTypes);
                Assert.Equal(new[] { "P1", "P2", "P3", "P4" }, SQLiteDb.Conn.Table<BillingInfo>().ToList().Select(b => b.IdFromServer).OrderBy(i => i));
                // Bookings are checked once the service codes are known (next test): at login their download
                // runs beside the one that loads the codes.
                Assert.Equal(4, Count<Truck>());
                Assert.Equal(2, Count<TruckTrailer>());
                // Without FilterCustomersBySiteBranch set by the test, all four customers arrive;
                // the filtered test below leaves 1002 out.
                Assert.Equal(new[] { 1001m, 1002m, 1003m, 1004m }, SQLiteDb.Conn.Table<Customer>().ToList().Select(c => c.CustomerNumber).OrderBy(n => n));
                Assert.Equal(3, Count<WasteInventory>());
                Assert.Equal(3, Count<Suburb>());
            }
        }

        [Fact]
        public async Task BookingsOfTheBulkServicesArePagedAndThenDownloadedOnlyWhenChanged()
        {
            using (var site = new TestSite(folder => TestSite.EditJson(folder, "server.json", j => j["maxPageSize"] = 2)))
            {
                // A first download once the service codes are known (at login the bookings download runs beside theirs).
                Session session = await site.LoginAndDownloadAsync();
                var bookings = TestSite.Task(session, "Bookings");
                // With the interval at zero, the StartDownload calls that follow run even though
                // the last download has just ended.
                bookings.DownloadMinInterval = 0;
                // Emptying the table and resetting the latest updated time makes the next download
                // fetch every booking again instead of only those changed since the login's
                // download.
                SQLiteDb.Conn.DeleteAll<Booking>();
                session.DownloadManager.BookingDownloader.ResetLatestUpdatedTime();
                bookings.StartDownload();
                TestSite.WaitForDownloads(session, "Bookings");
                // Ids are trans_no and trans_seq_no joined by '|'; only these three of the
                // server's bookings are stored.
                Assert.Equal(new[] { "5001|1", "5003|1", "5003|2" }, SQLiteDb.Conn.Table<Booking>().ToList().Select(b => b.Id).OrderBy(i => i));

                string now = DateTime.Now.ToString("s");
                TestSite.EditJson(site.ServerFolder, "booking.booking.json", j =>
                {
                    // 5003|1 gets status V and a fresh timestamp, 5001|1 is edited but keeps its
                    // old timestamp, and a new open booking 5007|1 is added with the fresh one.
                    j.Single(b => (string)b["$id"] == "5003|1")["status"] = "V";
                    j.Single(b => (string)b["$id"] == "5003|1")["update_timestamp"] = now;
                    j.Single(b => (string)b["$id"] == "5001|1")["serv_name"] = "Changed without a new timestamp";
                    ((JArray)j).Add(new JObject { ["$id"] = "5007|1", ["trans_no"] = 5007, ["trans_seq_no"] = 1, ["status"] = "O", ["open_flag"] = true, ["trans_date"] = DateTime.Today.ToString("yyyy-MM-dd"), ["truck_no"] = "TRK112", ["serv_code"] = "TIP", ["customer"] = 1002, ["update_timestamp"] = now });
                });
                bookings.StartDownload();
                TestSite.WaitForDownloads(session, "Bookings");

                // Only the re-stamped row is taken up again: 5003|1 now holds V while 5001|1 still
                // shows its downloaded customer name.
                Assert.Equal("V", SQLiteDb.Conn.Find<Booking>("5003|1").TransStatus);
                Assert.Equal("Acme Haulage Pty Ltd", SQLiteDb.Conn.Find<Booking>("5001|1").CustomerName);
                // Open bookings of the last seven days: 5003|1 drops out with status V and the new
                // 5007|1 joins.
                var open = session.FindBookings(null, DateTime.Today.AddDays(-7), DateTime.Today, false);
                Assert.Equal(new[] { "5001|1", "5003|2", "5007|1" }, open.Select(b => b.Id).OrderBy(i => i));
            }
        }

        [Fact]
        public async Task CustomersOfOtherBranchesAreLeftOutWhenFiltered()
        {
            using (var site = new TestSite())
            {
                // With this setting on, the download leaves out customer 1002, which the
                // unfiltered test above stores.
                Program.Settings.FilterCustomersBySiteBranch = true;
                await site.LoginAndDownloadAsync();
                Assert.Equal(new[] { 1001m, 1003m, 1004m }, SQLiteDb.Conn.Table<Customer>().ToList().Select(c => c.CustomerNumber).OrderBy(n => n));
            }
        }

        [Fact]
        public async Task AFailedDownloadIsAnErrorFirstAndAWarningOnceDataIsCached()
        {
            string containers = null;
            // The container file is read, to be restored later, and deleted in the setup callback,
            // so the first container download fails.
            using (var site = new TestSite(folder => { containers = File.ReadAllText(Path.Combine(folder, "container.container.json")); File.Delete(Path.Combine(folder, "container.container.json")); }))
            {
                Session session = await site.LoginAndDownloadAsync();
                var task = TestSite.Task(session, "ContainerTypes");
                // With nothing cached, the failure is an ErrorOccured status whose message names
                // the request path, and the critical downloads are not ready while the waste types
                // still complete.
                Assert.Equal(DownloadStatus.ErrorOccured, task.Status);
                Assert.Contains("container/container", task.LastError);
                Assert.False(session.DownloadManager.AllCriticalAreReady);
                Assert.Equal(DownloadStatus.Completed, TestSite.Task(session, "WasteTypes").Status);

                // A zero interval lets StartDownload run again at once; with the file back the
                // download completes and caches the four rows.
                task.DownloadMinInterval = 0;
                File.WriteAllText(Path.Combine(site.ServerFolder, "container.container.json"), containers);
                task.StartDownload();
                TestSite.WaitForDownloads(session, "ContainerTypes");
                Assert.Equal(DownloadStatus.Completed, task.Status);

                // Failing again once rows are cached is only a Warning, and the cached rows stay.
                File.Delete(Path.Combine(site.ServerFolder, "container.container.json"));
                task.StartDownload();
                TestSite.WaitForDownloads(session, "ContainerTypes");
                Assert.Equal(DownloadStatus.Warning, task.Status);
                Assert.Equal(4, Count<ContainerType>());
            }
        }

        [Fact]
        public async Task LogOffCancelsTheDownloads()
        {
            // 300 customers served one per page: the download takes far longer than the log-off.
            using (var site = new TestSite(folder =>
            {
                TestSite.EditJson(folder, "server.json", j => j["maxPageSize"] = 1);
                TestSite.EditJson(folder, "customer.customer.json", j =>
                {
                    for (int n = 2000; n < 2300; n++) ((JArray)j).Add(new JObject { ["$id"] = n.ToString(), ["cust_number"] = n, ["name"] = "Customer " + n, ["update_timestamp"] = "today-1" });
                });
            }))
            {
                // Unlike LoginAndDownloadAsync, LoginAsync is followed straight by the log-off,
                // while the customer pages are still coming.
                var login = await site.LoginAsync();
                site.LogOff(login.SessionViewModel);
                // A cancelled download is no completion.
                var customers = TestSite.Task(login.SessionViewModel.Session, "Customers");
                Assert.NotEqual(DownloadStatus.Completed, customers.Status);
                Assert.Equal(DateTime.MinValue, customers.LastCompletedTime);
                // Some rows may already be stored, but not the 304 a full download would give; 1.5
                // s later the count has not moved, so nothing is written after log-off.
                int count = Count<Customer>();
                Assert.InRange(count, 0, 299);
                System.Threading.Thread.Sleep(1500);
                Assert.Equal(count, Count<Customer>());
            }
        }

        [Fact]
        public async Task ClearingTheCacheEmptiesTheTablesAndAttachments()
        {
            using (var site = new TestSite())
            {
                await site.LoginAndDownloadAsync();
                // An attachment file is placed in the attachment folder so the test can see
                // ClearCache delete it along with the rows of users, sessions and reference data.
                Directory.CreateDirectory(SessionManager.GetAttachmentFileFolder());
                string attachment = Path.Combine(SessionManager.GetAttachmentFileFolder(), "photo.jpg");
                File.WriteAllText(attachment, "jpeg");

                Session.ClearCache();

                Assert.Equal(0, Count<Customer>() + Count<Truck>() + Count<Booking>() + Count<Vendor>() + Count<User>() + Count<SessionInfo>());
                Assert.False(File.Exists(attachment));
            }
        }
    }
}
