/*
 * Looks up customers for a session, optionally fetching them from the session's service first, and
 * takes every result from the local SQLite table. Server results are saved through
 * CustomerRepository before the local query runs. Each lookup applies the
 * FilterCustomersBySiteBranch setting and keeps only MyBranch rows when it is on.
 */
using GenLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WeighbridgeModule.Model;
using WeighbridgeModule.Repository;

namespace WeighbridgeModule.Model
{
    class CustomerManager
    {
        static readonly string LogSource = "CustomerManager";

        public Session Session { get; private set; }

        public CustomerManager(Session session)
        {
            this.Session = session;
        }

        /// <summary>
        /// An unparsable or zero custNum means there is no number criterion. With no name and no
        /// address as well, an empty list comes back without touching the server or the database.
        /// Server errors are logged and rethrown, so no local search runs after a failed download.
        /// </summary>
        public List<Customer> FindCustomers(string custNum, string name, string addr, bool onServer)
        {
            Logger.Info(LogSource, $"Finding customers: custNum={custNum}, name=\"{name}\", addr=\"{addr}\", onServer={onServer}");
    
            var result = new List<Customer>();
            decimal _custumerNumber;
            if (!decimal.TryParse(custNum, out _custumerNumber)) _custumerNumber = 0;
            if (string.IsNullOrWhiteSpace(name)) name = string.Empty;
            if (string.IsNullOrWhiteSpace(addr)) addr = string.Empty;

            if (_custumerNumber == 0 && string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(addr))
                return result;

            if (onServer)
            {
                try
                {
                    var downloaded = Session.Service.FindCustomers(_custumerNumber, name, addr);
                    CustomerRepository.SaveCustomers(downloaded);
                }
                catch (Exception ex)
                {
                    Logger.Warn(LogSource, string.Format("Error occured when FindCustomers: {0}", ex.Message));
                    throw;
                }
            }
            // Criteria are joined with AND. Name and address are passed as bound parameters
            // wrapped in % for substring matches, while the parsed number is written straight into
            // the SQL text.
            var cmd = new SQLite.SQLiteCommand(SQLiteDb.Conn);
            var condList = new List<string>();
            if (_custumerNumber != 0) condList.Add($"CustomerNumber={_custumerNumber}");
            if (!string.IsNullOrEmpty(name))
            {
                condList.Add("Name LIKE ?");
                cmd.Bind($"%{name}%");
            }
            if (!string.IsNullOrEmpty(addr))
            {
                // Null address parts count as empty, so a customer missing one can still match.
                condList.Add("(IFNULL(AddressLine1, '') || IFNULL(AddressLine2, '') || IFNULL(Suburb, '') || IFNULL(City, '') || IFNULL(State, '') || IFNULL(PostalCode, '')) LIKE ?");
                cmd.Bind($"%{addr}%");
            }
            if (Program.Settings.FilterCustomersBySiteBranch) condList.Add($"MyBranch=True");
            cmd.CommandText = $"SELECT * FROM {nameof(Customer)} WHERE {string.Join(" AND ", condList)}";
            result = cmd.ExecuteQuery<Customer>().ToList();
            Logger.Info(LogSource, $"{result.Count} customers found.");

            return result;
        }

        /// <summary>
        /// Non-positive numbers are dropped before the lookup. The service call runs on a worker
        /// thread, and a failure is only logged, so the cached rows are still returned when the
        /// server cannot be reached.
        /// </summary>
        public async Task<Dictionary<decimal, Customer>> FindCustomers(List<decimal> custNumbers)
        {
            var result = new Dictionary<decimal, Customer>();
            if (custNumbers == null || custNumbers.Count == 0)
                return result;
            custNumbers = custNumbers.FindAll(e => e > 0);
            Logger.Info(LogSource, $"Finding customers by id: {string.Join(",", custNumbers)}");

            try
            {
                List<Customer> downloaded = null;
                await Task.Run(() => downloaded = Session.Service.FindCustomers(custNumbers));

                CustomerRepository.SaveCustomers(downloaded);
            }
            catch (Exception ex)
            {
                Logger.Warn(LogSource, string.Format("Error occured when FindCustomers: {0}", ex.Message));
            }

            return FindCustomersLocally(custNumbers);
        }

        /// <summary>
        /// CustomerNumber is the primary key, so the dictionary never meets a duplicate key.
        /// Numbers with no cached row, or rows excluded by the branch filter, are simply absent.
        /// </summary>
        public Dictionary<decimal, Customer> FindCustomersLocally(IList<decimal> custNumbers)
        {
            var set = new HashSet<decimal>(custNumbers);
            var result = SQLiteDb.Conn.Table<Customer>()
                .Where(item => set.Contains(item.CustomerNumber) 
                    && (item.MyBranch || !Program.Settings.FilterCustomersBySiteBranch))
                .ToDictionary(x => x.CustomerNumber, x => x);
            Logger.Info(LogSource, $"Found {result.Count} customers.");
            return result;
        }

        /// <summary>
        /// Text that does not parse as a decimal returns null without any server call.
        /// </summary>
        public Customer FindCustomer(string custNumber, bool onServer)
        {
            decimal detNum;
            if (!decimal.TryParse(custNumber, out detNum)) return null;
            return FindCustomer(detNum, onServer);
        }

        /// <summary>
        /// The server fetch is not wrapped in a try block, so its exceptions reach the caller. The
        /// result is null when the number has no local row or when the branch filter excludes the
        /// row.
        /// </summary>
        public Customer FindCustomer(decimal custNumber, bool onServer)
        {
            if (onServer)
            {
                CustomerRepository.SaveCustomer(Session.Service.GetCustomer(custNumber));
            }

            var customer = SQLiteDb.Conn.Find<Customer>(custNumber);
            if (customer != null && (customer.MyBranch || !Program.Settings.FilterCustomersBySiteBranch))
                return customer;
            else
                return null;
        }
    }
}
