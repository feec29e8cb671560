using System;
using System.Collections.Generic;
using WeighbridgeModule.Model;
using WeighbridgeModule.Helper;
using GenLib.Utils;
using System.Linq;

namespace WeighbridgeModule.Repository
{
    /// <summary>
    /// Stores the price rows and picks the best price for a weighing ticket.
    /// </summary>
    class BillingRepository
    {
        private static readonly string LogSource = "BillingRepository";
        private static object _billingInfoLocker = new object();

        public static void SaveBillingInfoList(List<BillingInfo> info, bool deleteOldData = true)
        {
            // The lock keeps two saves from interleaving on this table within the process, so a
            // delete-all cannot land between another caller's inserts.
            lock (_billingInfoLocker)
            {
                SQLiteDb.RunInTransactionThreadSafe(() =>
                {
                    // With deleteOldData the table is rebuilt from the list alone, so rows absent
                    // from the list disappear; without it, existing rows with other keys are kept.
                    if (deleteOldData)
                    {
                        var deleteItems = SQLiteDb.Conn.DeleteAll<BillingInfo>();
                        Logger.Info(LogSource, $"{deleteItems} rows deleted");
                    }

                    foreach (var item in info)
                    {
                        SQLiteDb.Conn.InsertOrReplace(item);
                    }
                    Logger.Info(LogSource, $"{info.Count} rows inserted / updated.");
                }, "SaveBillingInfoList");
            }
        }

        public static List<BillingInfo> GetAllBillingInfo()
        {
            return SQLiteDb.Conn.Table<BillingInfo>().ToList();
        }

        /// <summary>
        /// Empty container type, empty site number or hauler number 0 on either side acts as a
        /// wildcard; waste type and service function must match exactly. The ticket's
        /// GenerationTime must have a value, or reading .Value throws.
        /// </summary>
        internal static bool PriceSuitsTicket(Ticket ticket, BillingInfo price)
        {
            return price.WasteType == ticket.WasteType
                && (string.IsNullOrEmpty(price.ContainerType) || string.IsNullOrEmpty(ticket.ContainerType) || price.ContainerType == ticket.ContainerType)
                && price.ServiceFunction == ticket.ServiceFunction
                && (SiteNumHelper.IsSame(price.SiteNumber, ticket.SiteNumber) || SiteNumHelper.IsEmpty(price.SiteNumber) || SiteNumHelper.IsEmpty(ticket.SiteNumber))
                && (price.HaulerNumber == ticket.HaulerNumber || price.HaulerNumber == 0 || ticket.HaulerNumber == 0)
                && price.IsWithinDateRange(ticket.GenerationTime.Value);
        }

        /// <summary>
        /// Return the billing info associated which have the highest priority.
        /// </summary>
        /// <param name="ticket">the ticket to bill</param>
        /// <param name="type">Billing Info source type</param>
        /// <returns>billing info if found with the rate, or null if not found</returns>
        public static BillingInfo GetBillingInfo(Ticket ticket, BillingInfoSource type)
        {
            var info = GetAllBillingInfo();
            BillingInfo result = null;

            // Every call reloads the whole price table and filters it in memory; a ticket with no
            // matching row of this source type gets null.
            var list = info.FindAll(x => x.Source == type);
            foreach (var item in list)
            {
                // filter according to source type
                if (type == BillingInfoSource.Customer && item.CustomerNumber != ticket.CustomerNumber)
                {
                    continue;
                }
                else if (type == BillingInfoSource.CustomerClass && item.CustomerClass != "*" && item.CustomerClass != ticket.CustomerClass)
                {
                    continue;
                }
                else if (!PriceSuitsTicket(ticket, item))
                {
                    continue;
                }

                // Account rates are skipped for COD customers and COD rates for account customers;
                // other job types pass through to ranking.
                if (item.JobType == BillingInfoJobType.Account && Customer.IsCODCustomer(ticket.CustomerNumber))
                {
                    continue;
                }
                else if (item.JobType == BillingInfoJobType.Cod && !Customer.IsCODCustomer(ticket.CustomerNumber))
                {
                    continue;
                }


                // Rank by following the priorities defined in requirements:
                // No. 2 - Site Number

                // No. 3 - Customer Number
                
                // No. 4 - Container & Material

                // No. 5 - Hauler Number
                
                // No. 6 - Contract number exists
                // --- Ignore Contract records

                // No. 7 - Start Date

                // No. 8 - Job Type
                //  if both Account and COD rates are present then Account rates to be considered

                // No. 9 - Qty Pc

                // Compare with current result to check if this item has higher priority

                if (!string.IsNullOrEmpty(item.ContractNumber))
                {
                    continue;
                }

                // Each test replaces the current best on its own, so any one field that is larger
                // wins even if an earlier-priority field is smaller; the order of the terms does
                // not make a strict lexicographic ranking.
                if (result == null
                    || string.Compare(result.SiteNumber, item.SiteNumber) < 0
                    || result.CustomerNumber < item.CustomerNumber
                    || string.Compare(result.ContainerType, item.ContainerType) < 0
                    || result.HaulerNumber < item.HaulerNumber
                    || string.Compare(result.StartDate, item.StartDate) < 0
                    || result.QuantityDeliveredPercent > item.QuantityDeliveredPercent
                    || (result.JobType == BillingInfoJobType.Cod && item.JobType != BillingInfoJobType.Cod)
                )
                {
                    result = item;
                }
            }

            return result;
        }
    }
}
