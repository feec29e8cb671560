/*
 * Tests ticket numbering and the look-ups of a logged-in session against the TestSite server data.
 * Ticket numbers join a server base with a four-digit local sequence kept encrypted in
 * TicketNum.dat; customers, trucks and drivers are searched locally or on the server, and some
 * server results are kept in the local store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GenLib.Periphery.Scale;
using GenLib.Utils;
using Newtonsoft.Json.Linq;
using WeighbridgeModule.Model;
using WeighbridgeModule.Repository;
using Xunit;

namespace WeighbridgeModule.Tests
{
    /// <summary>
    /// Ticket numbers and the look-ups of a logged-in session: customers, trucks, trailers and drivers.
    /// </summary>
    public class LookupTests
    {
        [Fact]
        public async Task TicketNumbersAreTheServerBaseAndALocalSequenceRenewedAt9999()
        {
            using (var site = new TestSite())
            {
                Session session = await site.LoginAndDownloadAsync();
                Ticket first = session.CreateNewTicket("TRK001");
                // The base 400000001 followed by local sequence 0001 gives 4000000010001; truck
                // TRK001 brings customer 1001 onto the ticket.
                Assert.Equal("4000000010001", first.TicketNumber);
                Assert.Equal(1001m, first.CustomerNumber);
                SessionRepository.GenerateNextTicketNumber();
                Assert.Equal("4000000010002", session.CreateNewTicket("TRK001").TicketNumber);

                string file = Path.Combine(Program.AppDataPath, "TicketNum.dat");
                // With the local sequence at 9999, the next ticket takes a new base 400000002 and
                // restarts at 0001, giving 4000000020001.
                XmlFileHelper.SaveToXmlEncrypted(file, new TicketNumber { UniqueSeqNum = 400000001, LocalSeqNum = 9999 });
                Assert.Equal("4000000020001", session.CreateNewTicket("TRK001").TicketNumber);
                // The file is written by SaveToXmlEncrypted, so the new base does not appear in
                // its plain text.
                Assert.DoesNotContain("400000002", File.ReadAllText(file));

                site.MakeServerUnreachable();
                XmlFileHelper.SaveToXmlEncrypted(file, new TicketNumber { UniqueSeqNum = 400000002, LocalSeqNum = 9999 });
                // At 9999 with the server unreachable, no new base can be had and CreateNewTicket
                // throws ApplicationException.
                Assert.Throws<ApplicationException>(() => session.CreateNewTicket("TRK001"));
            }
        }

        [Fact]
        public async Task CustomersAreFoundLocallyAndOnTheServerWithTheirCredit()
        {
            using (var site = new TestSite())
            {
                Session session = await site.LoginAndDownloadAsync();
                // With the last argument false the search stays local; "acme" in the name position
                // finds 1001 regardless of case, and "fern" in the third position finds 1002.
                Assert.Equal(new[] { 1001m }, session.Customers.FindCustomers("", "acme", "", false).Select(c => c.CustomerNumber));
                Assert.Equal(new[] { 1002m }, session.Customers.FindCustomers("", "", "fern", false).Select(c => c.CustomerNumber));

                TestSite.EditJson(site.ServerFolder, "customer.customer.json", j => ((JArray)j).Add(new JObject { ["$id"] = "1005", ["cust_number"] = 1005, ["name"] = "New Builders", ["branch"] = "10", ["cut_off_swt"] = "L" }));
                // 1005 exists only on the server: the local search misses it and the server search
                // finds it, its cut_off_swt of "L" read as CustomerStatus.Legal.
                Assert.Empty(session.Customers.FindCustomers("1005", "", "", false));
                Customer found = session.Customers.FindCustomers("1005", "", "", true).Single();
                Assert.Equal(CustomerStatus.Legal, found.Status);
                // The list overload returns a dictionary keyed by customer number; 9999, unknown
                // everywhere, is left out.
                Dictionary<decimal, Customer> byNumber = await session.Customers.FindCustomers(new List<decimal> { 1001, 1005, 9999 });
                Assert.Equal(new[] { 1001m, 1005m }, byNumber.Keys.OrderBy(k => k));

                Customer acme = session.Customers.FindCustomer(1001, true);
                // Credit comes from the server: limit 5000 and outstanding 1200 plus 360 = 1560,
                // which is also written to the local Customer row.
                session.Service.GetCustomerCreditInfo(acme);
                Assert.Equal(5000m, acme.CreditLimit);
                Assert.Equal(1200m + 360m, acme.CreditOutstanding);
                Assert.Equal(1560m, SQLiteDb.Conn.Find<Customer>(1001m).CreditOutstanding);
            }
        }

        [Fact]
        public async Task TrucksAndTrailersAreFoundByNumberOrPlate()
        {
            using (var site = new TestSite())
            {
                Session session = await site.LoginAndDownloadAsync();
                // Local truck searches ignore case; the list search matches part of the number
                // ("trk1" finds TRK112) while the single look-up needs the whole number, so
                // "TRK00" finds nothing.
                Assert.Equal(new[] { "TRK112" }, session.Trucks.FindTrucksInLocalDatabase("trk1").Select(t => t.TruckNumber));
                Assert.Equal("ABC123", session.Trucks.FindTruckInLocalDatabase("trk001").PlateNumber);
                Assert.Null(session.Trucks.FindTruckInLocalDatabase("TRK00"));
                Assert.Equal(6000m, session.Trucks.FindTrailerInLocalDatabase("trl01").TareWeightInKg);
                // The server search on "xyz" finds TRK002, whose number does not contain it.
                Assert.Equal(new[] { "TRK002" }, session.Service.GetTrucks("xyz").Select(t => t.TruckNumber));
            }
        }

        [Fact]
        public async Task DriversAreFoundWithTheirInductionsAndOffenceLevels()
        {
            // Ann's id is above what a 16-bit number holds.
            using (var site = new TestSite(folder =>
            {
                // The third driver's id becomes 40003 and the fourth induction row is pointed at
                // it.
                TestSite.EditJson(folder, "landfill.external_driver.json", j => j[2]["$id"] = j[2]["driver_id"] = 40003);
                TestSite.EditJson(folder, "landfill.external_driver_induction.json", j => j[3]["driver_id"] = 40003);
            }))
            {
                Session session = await site.LoginAndDownloadAsync();
                ExtDriver jane = session.Drivers.Find(new ExtDriverSearchParams { FirstName = "jan" }).Single();
                Assert.Equal(ExtDriverStatus.Normal, jane.Status);
                Assert.Equal("I101", jane.LatestInduction.Id);
                Assert.Equal(new[] { 2, 1, 0 }, jane.LatestInduction.OffencesByLevel.Take(3));
                // The server search cached her: the local search finds her too.
                Assert.Equal(new[] { 101 }, session.Drivers.Find(new ExtDriverSearchParams { FirstName = "jan" }, false).Select(d => d.Id));
                Assert.Equal(ExtDriverStatus.Banned, session.Drivers.Find(new ExtDriverSearchParams { TruckNum = "TRK002" }).Single().Status);
                Assert.Equal(ExtDriverStatus.NoInduction, session.Service.GetExtDriver(40003).Status);
                Assert.Equal(site.ServerUrl + "induction/form.html?App=WB&Site=400.0&DriverID=101", session.Drivers.GetInductionUrlForDriver(jane.Id));

                Func<float, int> level = t => new ExtDriverOffence { Weight = new WeightData(t, UnitOfMessure.Tonne), MaxWeight = new WeightData(20f, UnitOfMessure.Tonne) }.GetOffenceLevel();
                // Against a 20 t maximum: exactly 20 t gives -1, 20.8 t (4% over) gives 0, 22 t
                // (10% over) gives 1 and 25 t (25% over) gives 2.
                Assert.Equal(new[] { -1, 0, 1, 2 }, new[] { 20f, 20.8f, 22f, 25f }.Select(level));
            }
        }
    }
}
