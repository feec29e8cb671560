/*
 * Writes customers to the local SQLite store, one at a time or in bulk, and counts the stored
 * rows. Both save paths use InsertOrReplace, so a customer whose primary key already exists is
 * overwritten rather than duplicated.
 */
using GenLib.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using WeighbridgeModule.Model;

namespace WeighbridgeModule.Repository
{
    class CustomerRepository
    {
        private static readonly string LogSource = "CustomerRepository";

        public static void SaveCustomer(Customer item)
        {
            // A null customer is ignored rather than rejected.
            if (item == null)
            {
                return;
            }

            SQLiteDb.Conn.InsertOrReplace(item);
        }

        public static void SaveCustomers(List<Customer> items)
        {
            if (items == null || items.Count == 0)
            {
                return;
            }

            // Timing starts before the bulk write, so the logged milliseconds cover the whole
            // batch run through RunInTransactionThreadSafe.
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            Logger.Info(LogSource, $"Saving {items.Count} customers...");

            SQLiteDb.RunInTransactionThreadSafe(() =>
            {
                foreach (var item in items)
                {
                    SQLiteDb.Conn.InsertOrReplace(item);
                }
            }, "SaveCustomers");

            Logger.Info(LogSource, $"Saved {items.Count} customers, took {sw.ElapsedMilliseconds} ms.");
        }

        public static int GetCustomersCount()
        {
            return SQLiteDb.Conn.Table<Customer>().Count();
        }
    }
}
